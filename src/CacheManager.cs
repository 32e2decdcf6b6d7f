/*
 * Runs in a scene's Awake and fills two static lookups that other code queries afterwards: arrays
 * copied once from each listed mesh, and a set of colliders marked as static level geometry.
 * ClearCache runs first, so each new Awake replaces the earlier scene's entries instead of adding
 * to them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CacheManager : MonoBehaviour
{
	public class MeshData
	{
		public Vector3[] vertices;
		public Vector3[] normals;
		public int[] triangles;

		/// <summary>
		/// Each read of these Mesh properties returns a new array, so storing them once spares
		/// repeated copies later.
		/// </summary>
		public MeshData(Mesh mesh)
		{
			vertices = mesh.vertices;
			normals = mesh.normals;
			triangles = mesh.triangles;
		}
	}

	public Mesh[] meshes;
	public Collider[] staticLevelColliders;
	public static Dictionary<Mesh, MeshData> CachedMeshData = new Dictionary<Mesh, MeshData>(32);
	public static HashSet<Collider> StaticLevelColliders = new HashSet<Collider>();


	void Awake()
	{
		ClearCache();

		for (int i = 0, iLen = meshes.Length; i < iLen; i++)
		{
			// A mesh listed twice overwrites its own entry, and a repeated collider is ignored by
			// the set.
			CachedMeshData[meshes[i]] = new MeshData(meshes[i]);
		}

		for (int i = 0, iLen = staticLevelColliders.Length; i < iLen; i++)
		{
			StaticLevelColliders.Add(staticLevelColliders[i]);
		}
	}

	
	public static MeshData GetCachedMeshData(Mesh mesh)
	{
		MeshData meshData = null;
		// A mesh that was not cached leaves meshData null, and null is returned.
		CachedMeshData.TryGetValue(mesh, out meshData);
		return meshData;
	}


	public static bool IsStaticLevelCollider(Collider collider)
	{
		return StaticLevelColliders.Contains(collider);
	}


	public static void ClearCache()
	{
		StaticLevelColliders.Clear();
		CachedMeshData.Clear();
	}
}
