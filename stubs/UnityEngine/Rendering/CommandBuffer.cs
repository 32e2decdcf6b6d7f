// Stand-in for the Unity engine: UnityEngine.Rendering command buffers, which record their commands and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum CameraEvent { AfterLighting, BeforeForwardAlpha }

    public struct RenderTargetIdentifier
    {
        readonly Texture texture;

        /// <summary>
        /// A target can be named only by a texture, and only through this constructor; Unity's
        /// identifier also converts implicitly from a Texture, a built-in target type or a property
        /// id.
        /// </summary>
        public RenderTargetIdentifier(Texture tex) { texture = tex; }

        public override string ToString() { return texture != null ? "RenderTarget(" + texture.name + ")" : "RenderTarget(none)"; }
    }

    public class CommandBuffer : IDisposable
    {
        /// <summary>One recorded command: its name and the arguments it was given.</summary>
        public sealed class Command
        {
            public readonly string Name;
            public readonly object[] Arguments;

            public Command(string name, params object[] arguments)
            {
                Name = name;
                Arguments = arguments ?? new object[0];
            }

            public override string ToString() { return Name + "(" + string.Join(", ", Arguments.Select(a => a == null ? "null" : a.ToString())) + ")"; }
        }

        /// <summary>The commands recorded since the last Clear, in order.</summary>
        public readonly List<Command> Commands = new List<Command>();

        public string name { get; set; } = "";

        void Record(string command, params object[] arguments) { Commands.Add(new Command(command, arguments)); }

        public void Clear() { Commands.Clear(); }
        public void Dispose() { Commands.Clear(); }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { DrawMesh(mesh, matrix, material, 0, -1); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { DrawMesh(mesh, matrix, material, submeshIndex, -1); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass)
        {
            Record("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass);
        }

        public void SetGlobalFloat(string name, float value) { Record("SetGlobalFloat", Shader.PropertyToID(name), value); }
        public void SetGlobalFloat(int nameID, float value) { Record("SetGlobalFloat", nameID, value); }
        public void SetGlobalVector(string name, Vector4 value) { Record("SetGlobalVector", Shader.PropertyToID(name), value); }
        public void SetGlobalVector(int nameID, Vector4 value) { Record("SetGlobalVector", nameID, value); }
        public void SetGlobalColor(string name, Color value) { Record("SetGlobalColor", Shader.PropertyToID(name), value); }
        public void SetGlobalColor(int nameID, Color value) { Record("SetGlobalColor", nameID, value); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Record("SetGlobalTexture", Shader.PropertyToID(name), value); }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { Record("SetGlobalTexture", nameID, value); }
    }
}
