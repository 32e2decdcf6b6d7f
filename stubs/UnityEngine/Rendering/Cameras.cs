// Stand-in for the Unity engine: Camera (draws nothing), Graphics (pixel copies, recorded calls), GL and Gizmos.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        Matrix4x4? customProjection;
        Matrix4x4? customWorldToCamera;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool hdr { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool useOcclusionCulling { get; set; } = true;

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f; } }

        public Matrix4x4 projectionMatrix
        {
            get { return customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { customProjection = value; }
        }

        /// <summary>World to view space: the camera's placement without scale, looking down -z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera.HasValue) return customWorldToCamera.Value;
                Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
            set { customWorldToCamera = value; }
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.TryGetValue(evt, out List<CommandBuffer> list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (commandBuffers.TryGetValue(evt, out List<CommandBuffer> list)) list.RemoveAll(b => b == buffer);
        }
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return commandBuffers.TryGetValue(evt, out List<CommandBuffer> list) ? list.ToArray() : new CommandBuffer[0];
        }

        /// <summary>
        /// This does nothing here, so the camera keeps its own shaders; in Unity, rendering with
        /// this camera then uses the replacement shader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }

        /// <summary>Draws nothing: the chosen faces (bit i is CubemapFace i) are cleared to the background colour when the camera clears to a colour.</summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask)
        {
            if (cubemap == null) return false;
            if (clearFlags == CameraClearFlags.SolidColor)
                for (int f = 0; f < cubemap.FaceCount; f++)
                    if ((faceMask & (1 << f)) != 0) cubemap.FillLayer(f, backgroundColor);
            return true;
        }

        /// <summary>A ray from the near plane through a screen point (pixels, origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
            float ny = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
            Vector3 local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    public static class Graphics
    {
        /// <summary>Every Blit and SetRenderTarget call, and the commands of every executed command buffer (after an "ExecuteCommandBuffer" entry naming it), in order.</summary>
        public static readonly List<CommandBuffer.Command> Commands = new List<CommandBuffer.Command>();
        internal static int activeFace;

        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null, -1); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }
        /// <summary>Copies the pixels (the material is recorded, not applied); dest becomes the active render texture.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            Commands.Add(new CommandBuffer.Command("Blit", source, dest, mat, pass));
            if (source != null && dest != null) Texture.CopyPixels(source, dest);
            RenderTexture.active = dest;
        }

        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face)
        {
            Commands.Add(new CommandBuffer.Command("SetRenderTarget", rt, mipLevel, face));
            RenderTexture.active = rt;
            activeFace = face == CubemapFace.Unknown ? 0 : (int)face;
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            Commands.Add(new CommandBuffer.Command("ExecuteCommandBuffer", buffer.name));
            Commands.AddRange(buffer.Commands);
        }

        static void ResetStatics() { Commands.Clear(); activeFace = 0; }
    }

    public static class GL
    {
        static readonly Stack<KeyValuePair<Matrix4x4, Matrix4x4>> stack = new Stack<KeyValuePair<Matrix4x4, Matrix4x4>>();

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        static Matrix4x4 projection = Matrix4x4.identity;

        public static void PushMatrix() { stack.Push(new KeyValuePair<Matrix4x4, Matrix4x4>(modelview, projection)); }
        public static void PopMatrix()
        {
            if (stack.Count == 0) return;
            KeyValuePair<Matrix4x4, Matrix4x4> top = stack.Pop();
            modelview = top.Key;
            projection = top.Value;
        }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { projection = mat; }
        /// <summary>The stand-in's graphics API is OpenGL-like, which takes projection matrices as they are.</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }

        /// <summary>Clears the active render texture (the face chosen by SetRenderTarget) to the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = RenderTexture.active;
            // The clearDepth argument is ignored here, while Unity also clears the depth buffer
            // when it is set.
            if (clearColor && rt != null) rt.FillLayer(Math.Min(Graphics.activeFace, rt.FaceCount - 1), backgroundColor);
        }

        static void ResetStatics()
        {
            stack.Clear();
            modelview = Matrix4x4.identity;
            projection = Matrix4x4.identity;
        }
    }

    /// <summary>Editor drawing aids: the colour and matrix are kept, drawing does nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        static void ResetStatics() { color = Color.white; matrix = Matrix4x4.identity; }
    }
}
