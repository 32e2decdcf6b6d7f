// Stand-in for the Unity engine: Mesh, MeshFilter and the renderers (kept data; nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0];
        Vector3[] normalsValue = new Vector3[0];
        Vector4[] tangentsValue = new Vector4[0];
        Vector2[] uvValue = new Vector2[0];
        Color[] colorsValue = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds boundsValue;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return Copy(verticesValue); } set { verticesValue = Copy(value); } }
        public Vector3[] normals { get { return Copy(normalsValue); } set { normalsValue = Copy(value); } }
        public Vector4[] tangents { get { return Copy(tangentsValue); } set { tangentsValue = Copy(value); } }
        public Vector2[] uv { get { return Copy(uvValue); } set { uvValue = Copy(value); } }
        public Color[] colors { get { return Copy(colorsValue); } set { colorsValue = Copy(value); } }
        public int vertexCount { get { return verticesValue.Length; } }
        public Bounds bounds { get { return boundsValue; } set { boundsValue = value; } }

        /// <summary>Every sub-mesh's indices, one after another; setting makes a single sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                subMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            // A negative index throws here and an index past the end grows the list with empty
            // sub-meshes, whereas Unity logs an error for either and leaves the mesh unchanged.
            if (submesh < 0) throw new IndexOutOfRangeException("Invalid sub-mesh index");
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = Copy(triangles);
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh)
        {
            // An index out of range throws here, whereas Unity logs an error and returns an empty
            // array.
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Invalid sub-mesh index");
            return Copy(subMeshes[submesh]);
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0) { boundsValue = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verticesValue[0], Vector3.zero);
            foreach (Vector3 v in verticesValue) b.Encapsulate(v);
            boundsValue = b;
        }

        /// <summary>Each vertex gets the normalized sum of the face normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verticesValue.Length];
            foreach (int[] tris in subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 face = Vector3.Cross(verticesValue[b] - verticesValue[a], verticesValue[c] - verticesValue[a]).normalized;
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normalsValue = n;
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored: this stub keeps no vertex layout, only the arrays, and they
        /// are emptied either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verticesValue = new Vector3[0];
            normalsValue = new Vector3[0];
            tangentsValue = new Vector4[0];
            uvValue = new Vector2[0];
            colorsValue = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
            boundsValue = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Does nothing here; in Unity it only hints that the mesh will change often, so there is
        /// no kept data to change.
        /// </summary>
        public void MarkDynamic() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh ownMesh;

        public Mesh sharedMesh { get; set; }

        /// <summary>Like the engine, the first read gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (ownMesh == null || !ReferenceEquals(ownMesh, sharedMesh))
                {
                    ownMesh = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh();
                    if (sharedMesh != null) ownMesh.name = sharedMesh.name + " Instance";
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
            set { sharedMesh = value; ownMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] materialsValue = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Always true here, as nothing is drawn, whereas Unity reports true only while some
        /// camera, the scene view included, renders the object.
        /// </summary>
        public bool isVisible { get { return true; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materialsValue.Length > 0 ? materialsValue[0] : null; }
            set
            {
                if (materialsValue.Length == 0) materialsValue = new Material[1];
                materialsValue[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materialsValue.Clone(); }
            set { materialsValue = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>Like the engine, the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (materialsValue.Length == 0 || materialsValue[0] == null) return null;
                materialsValue[0] = OwnCopy(materialsValue[0]);
                return materialsValue[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materialsValue.Length; i++)
                    if (materialsValue[i] != null) materialsValue[i] = OwnCopy(materialsValue[i]);
                return (Material[])materialsValue.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material OwnCopy(Material m)
        {
            if (ReferenceEquals(m.instanceOwner, this)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            copy.instanceOwner = this;
            return copy;
        }

        /// <summary>The world box of the MeshFilter's mesh bounds, or a unit box at the transform when there is no mesh.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh m = filter != null ? filter.sharedMesh : null;
                if (m == null) return new Bounds(transform.position, Vector3.one);
                Bounds local = m.bounds;
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                Vector3 lo = local.min, hi = local.max;
                var world = new Bounds(toWorld.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(toWorld.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
