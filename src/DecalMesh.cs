using System;
using UnityEngine;

public class DecalMesh : MonoBehaviour {
	const int FaceNX = 0;
	const int FacePX = 1;
	const int FaceNY = 2;
	const int FacePY = 3;
	const int FaceNZ = 4;
	const int FacePZ = 5;
	const int FaceNone = 6;

	const int MaxVertices = 64000;

	public MeshFilter[] testMeshFilters;

	public float allowedNormalAngle = 90f;

	bool atCapacity;

	// Start with 1000 vertices per array.
	int currentVertexArrayLength = 1000;

	// These arrays will be grown by 1000s.
	Vector3[] vertices = new Vector3[1000];
	Vector3[] normals = new Vector3[1000];
	Vector4[] tangents = new Vector4[1000];

	// Triangle indices are usually 3 * vertices.
	int[] triangles = new int[3000];

	int vertexCount;
	int triangleCount;

	public bool doubleBuffer = true;
	Mesh currentMesh;
	Mesh meshA;
	Mesh meshB;
	MeshFilter thisMeshFilter;

	void OnEnable () {
		thisMeshFilter = this.GetComponent<MeshFilter> ();
		// The meshes of an earlier enable that the filter does not show are released.
		if (meshA != null && meshA != thisMeshFilter.sharedMesh)
			Destroy (meshA);
		if (meshB != null && meshB != thisMeshFilter.sharedMesh)
			Destroy (meshB);
		// Reuses a mesh already on the filter, emptied, instead of allocating a new one; meshB is
		// always created here.
		meshA = thisMeshFilter.sharedMesh;
		if (meshA == null) {
			meshA = new Mesh ();
			meshA.name = "TestDecalMesh";
		} else {
			meshA.Clear ();
		}
		meshB = new Mesh ();
		currentMesh = meshA;
	}

	void Update () {
	}

	/// <summary>
	/// Adds room for 1000 vertices and 3000 indices per call, up to MaxVertices: from 63000 the
	/// step to 64000 is allowed, and from 64000 it fails. Once it fails, atCapacity stays set and
	/// every later CreateDecal returns at once, until Clear Decal.
	/// </summary>
	bool GrowArrays () {
		int newVertexCapacity = currentVertexArrayLength + 1000;
		if (newVertexCapacity > MaxVertices) {
			atCapacity = true;
			return false;
		}

		int newTriCapacity = triangles.Length + (1000 * 3);
		Array.Resize(ref vertices, newVertexCapacity);
		Array.Resize(ref normals, newVertexCapacity);
		Array.Resize(ref tangents, newVertexCapacity);
		Array.Resize(ref triangles, newTriCapacity);
		currentVertexArrayLength = newVertexCapacity;
		return true;
	}

	[ContextMenu("Clear Decal")]
	void ClearMesh () {
		vertexCount = 0;
		triangleCount = 0;
		// Start with 1000 vertices per array.
		currentVertexArrayLength = 1000;

		// These arrays will be grown by 1000s.
		vertices = new Vector3[1000];
		normals = new Vector3[1000];
		tangents = new Vector4[1000];

		// Triangle indices are usually 3 * vertices.
		triangles = new int[3000];
		atCapacity = false;
		meshA.Clear ();
		meshB.Clear ();
	}

	[ContextMenu("Create Decal")]
	void CreateDecal () {
		for (int j = 0; j < testMeshFilters.Length; ++j) {
			CreateDecal (testMeshFilters [j].transform, this.transform.position, this.transform.rotation, this.transform.localScale);
		}
	}

	public void CreateDecal(Transform otherObject, Vector3 position, Quaternion rotation, Vector3 size) {
		if (atCapacity) {
			return;
		}
		// The otherObject passed in is used only after this check, so an empty testMeshFilters
		// disables decals for any caller.
		if (testMeshFilters == null || testMeshFilters.Length == 0) {
			return;
		}

		// Construct to world matrix for the decal box.
		Matrix4x4 decalToWorld = Matrix4x4.TRS (position, rotation, size);
		// And the inverse - World to this decal space.
		Matrix4x4 worldToDecal = decalToWorld.inverse;

		// Construct world to local matrix for the decal.
		Matrix4x4 worldToLocal = this.transform.worldToLocalMatrix;

		// Construct local to decal (formed from the above two)
		Matrix4x4 localToDecal = worldToLocal * decalToWorld;

		// Take the vector pointing back from the decal. Used for dot product as we define normals as pointing out of the object.
		Vector3 decalDirectionRay = -Vector3.forward;
		float allowedNormalAngleRadians = allowedNormalAngle * Mathf.Deg2Rad;

		// Get the mesh we're going to do decals for, and the transform.
		Mesh thisMesh = null;
		MeshFilter thisFilter = otherObject.GetComponent<MeshFilter> ();
		if (thisFilter != null)
			thisMesh = thisFilter.sharedMesh;
		// Falls back to a MeshCollider's mesh when there is no MeshFilter or it has no mesh.
		if (thisMesh == null) {
			MeshCollider thisMeshCollider = otherObject.GetComponent<MeshCollider> ();
			if (thisMeshCollider != null)
				thisMesh = thisMeshCollider.sharedMesh;
		}
		if (thisMesh == null) {
			return;
		}

		Vector3[] thisVertices = thisMesh.vertices;
		Vector3[] thisNormals = thisMesh.normals;
		Vector4[] thisTangents = thisMesh.tangents;
		int[] thisTriangles = thisMesh.triangles;
		int thisMeshTriangleCount = thisTriangles.Length;
		Matrix4x4 localToWorld = otherObject.localToWorldMatrix;

		for (int i = 0; i < thisMeshTriangleCount; i += 3) {
			// Check for over estimating vertex allocations.
			if (vertexCount + 4 >= currentVertexArrayLength) {
				// Each triangle could generate an additional vertex
				if (!GrowArrays ())
					break;
			}

			Vector3 vA = thisVertices[thisTriangles[i]];
			Vector3 vB = thisVertices[thisTriangles[i + 1]];
			Vector3 vC = thisVertices[thisTriangles[i + 2]];

			// Store normal in decal space.
			Vector3 normalOriginal = worldToDecal.MultiplyVector (localToWorld.MultiplyVector(thisNormals[thisTriangles[i]])).normalized;

			// Angle culling means we shrink the size of the box to include partial faces as a result of the test normals against decal box orientation.
			if (Mathf.Acos (Vector3.Dot (normalOriginal, decalDirectionRay)) > allowedNormalAngleRadians) {
				continue;
			}

			// Details of decal dependent upon that of original triangle.
			Vector3 normal = localToDecal.MultiplyVector (normalOriginal);

			// Only xyz is transformed; w is kept, since it holds the handedness of the tangent
			// frame.
			Vector4 tangentOriginal = thisTangents.Length > 0 ? thisTangents[thisTriangles[i]] : Vector4.zero;
			tangentXYZ.x = tangentOriginal.x;
			tangentXYZ.y = tangentOriginal.y;
			tangentXYZ.z = tangentOriginal.z;

			// Store our new tangent with the original w.
			tangentXYZ = worldToLocal.MultiplyVector (localToWorld.MultiplyVector (tangentXYZ));
			tangentOriginal.x = tangentXYZ.x;
			tangentOriginal.y = tangentXYZ.y;
			tangentOriginal.z = tangentXYZ.z;

			Vector4 tangent = tangentOriginal;

			// Positions in world space.
			vA = localToWorld.MultiplyPoint (vA);
			vB = localToWorld.MultiplyPoint (vB);
			vC = localToWorld.MultiplyPoint (vC);

			// Store these points in decal local space.
			vLs[0] = worldToDecal.MultiplyPoint (vA);
			vLs[1] = worldToDecal.MultiplyPoint (vB);
			vLs[2] = worldToDecal.MultiplyPoint (vC);
			// The decal box in its own space spans -0.5..0.5 in x and y but 0..1 in z, so it
			// starts at the decal origin and extends forward.
			bool v0Inside = vLs [0].x >= -0.5f && vLs [0].x <= 0.5f && vLs [0].y >= -0.5f && vLs [0].y <= 0.5f && vLs [0].z >= 0f && vLs [0].z <= 1f;
			bool v1Inside = vLs [1].x >= -0.5f && vLs [1].x <= 0.5f && vLs [1].y >= -0.5f && vLs [1].y <= 0.5f && vLs [1].z >= 0f && vLs [1].z <= 1f;
			bool v2Inside = vLs [2].x >= -0.5f && vLs [2].x <= 0.5f && vLs [2].y >= -0.5f && vLs [2].y <= 0.5f && vLs [2].z >= 0f && vLs [2].z <= 1f;
			if (v0Inside == false && v1Inside == false && v2Inside == false) {
				// This triangle lies entirely outside the decal, so skip it.
				continue;
			} else if (v0Inside == true && v1Inside == true && v2Inside == true) {
				// We can add the vertices as is.
				vertices[vertexCount] = localToDecal.MultiplyPoint (vLs[0]);
				vertices[vertexCount + 1] = localToDecal.MultiplyPoint (vLs[1]);
				vertices[vertexCount + 2] = localToDecal.MultiplyPoint (vLs[2]);

				normals[vertexCount] = normal;
				normals[vertexCount + 1] = normal;
				normals[vertexCount + 2] = normal;

				tangents[vertexCount] = tangent;
				tangents[vertexCount + 1] = tangent;
				tangents[vertexCount + 2] = tangent;

				triangles[triangleCount] = vertexCount;
				triangles[triangleCount + 1] = vertexCount + 1;
				triangles[triangleCount + 2] = vertexCount + 2;
				triangleCount += 3;
				vertexCount += 3;
			} else {
				// Three possibilities now, 1 or 2 of the points lay outside the box.
				int insidePointCount = (v0Inside == true ? 1 : 0) + (v1Inside == true ? 1 : 0) + (v2Inside == true ? 1 : 0);
				if (insidePointCount == 1) {
					// Find the internal point.
					int insideIndex = v0Inside == true ? 0 : (v1Inside ? 1 : 2);
					int[] otherIndices = new int[2] {1, 2};
					if (v0Inside) {
						otherIndices [0] = 1;
						otherIndices [1] = 2;
					} else if (v1Inside) {
						otherIndices [0] = 0;
						otherIndices [1] = 2;
					} else if (v2Inside) {
						otherIndices [0] = 0;
						otherIndices [1] = 1;
					}
					// The two edges leaving the inside point are normalized so the ray hit
					// distance is a length along the edge, and the outside points are pulled back
					// onto the box surface.
					Vector3 vDash = (vLs [otherIndices [0]] - vLs [insideIndex]);
					float vDashDst = vDash.magnitude;
					float dashMul = 1f / vDashDst;
					vDash *= dashMul;

					Vector3 wDash = (vLs [otherIndices [1]] - vLs [insideIndex]);
					float wDashDst = wDash.magnitude;
					float wDashMul = 1f / wDashDst;
					wDash *= wDashMul;

					int faceHitV = FaceNone;
					float vIntersect = IntersectRayKnown (vLs [insideIndex], vDash, out faceHitV);

					int faceHitW = FaceNone;
					float wIntersect = IntersectRayKnown (vLs [insideIndex], wDash, out faceHitW);

					vLs [otherIndices [0]] = vLs [insideIndex] + vDash * vIntersect;
					vLs [otherIndices [1]] = vLs [insideIndex] + wDash * wIntersect;

					vertices[vertexCount] = localToDecal.MultiplyPoint(vLs[0]);
					vertices[vertexCount + 1] = localToDecal.MultiplyPoint(vLs[1]);
					vertices[vertexCount + 2] = localToDecal.MultiplyPoint(vLs[2]);

					normals[vertexCount] = normal;
					normals[vertexCount + 1] = normal;
					normals[vertexCount + 2] = normal;

					tangents[vertexCount] = tangent;
					tangents[vertexCount + 1] = tangent;
					tangents[vertexCount + 2] = tangent;

					triangles[triangleCount] = vertexCount;
					triangles[triangleCount + 1] = vertexCount + 1;
					triangles[triangleCount + 2] = vertexCount + 2;
					triangleCount += 3;

					// When the two edges leave through different faces, the clipped triangle
					// misses the region between them, so a fourth vertex built from both points'
					// face coordinates closes that gap.
					if (faceHitV != faceHitW) {
						// Need an extra triangle due to gap being two axes
						v3.x = faceHitV == FacePX || faceHitV == FaceNX ? vLs [otherIndices [0]].x : (faceHitW == FacePX || faceHitW == FaceNX ? vLs [otherIndices [1]].x : vLs [otherIndices [0]].x * 0.5f + vLs [otherIndices [1]].x * 0.5f);
						v3.y = faceHitV == FacePY || faceHitV == FaceNY ? vLs [otherIndices [0]].y : (faceHitW == FacePY || faceHitW == FaceNY ? vLs [otherIndices [1]].y : vLs [otherIndices [0]].y * 0.5f + vLs [otherIndices [1]].y * 0.5f);
						v3.z = faceHitV == FacePZ || faceHitV == FaceNZ ? vLs [otherIndices [0]].z : (faceHitW == FacePZ || faceHitW == FaceNZ ? vLs [otherIndices [1]].z : vLs [otherIndices [0]].z * 0.5f + vLs [otherIndices [1]].z * 0.5f);
						vertices [vertexCount + 3] = localToDecal.MultiplyPoint (v3);
						normals [vertexCount + 3] = normal;
						tangents [vertexCount + 3] = tangent;

						// The winding of the extra triangle depends on which point is inside so it
						// faces the same way as the clipped triangle.
						if (!v1Inside) {
							triangles [triangleCount] = vertexCount + otherIndices [0];
							triangles [triangleCount + 1] = vertexCount + 3;
							triangles [triangleCount + 2] = vertexCount + otherIndices [1];
						} else {
							triangles [triangleCount] = vertexCount + 3;
							triangles [triangleCount + 1] = vertexCount + otherIndices [0];
							triangles [triangleCount + 2] = vertexCount + otherIndices [1];
						}
						triangleCount += 3;

						// Accounts for the extra vertex at vertexCount + 3; the three clipped
						// vertices are counted below.
						vertexCount++;
					}

					vertexCount += 3;
				} else if (insidePointCount == 2) {
					// Find the external point.
					int outsideIndex = v1Inside == true && v2Inside == true ? 0 : (v0Inside == true && v2Inside == true ? 1 : 2);
					int[] otherIndices = new int[2] {1, 2};
					int writeIndex = 0;
					if (v0Inside) {
						otherIndices [writeIndex] = 0;
						++writeIndex;
					}
					if (v1Inside) {
						otherIndices [writeIndex] = 1;
						++writeIndex;
					}
					if (v2Inside) {
						otherIndices [writeIndex] = 2;
					}
					// Directions run from each inside point toward the outside one, so each hit
					// lands where that edge leaves the box.
					Vector3 vDash = (vLs [outsideIndex] - vLs [otherIndices [0]]);
					float vDashDst = vDash.magnitude;
					float dashMul = 1f / vDashDst;
					vDash *= dashMul;

					Vector3 wDash = (vLs [outsideIndex] - vLs [otherIndices [1]]);
					float wDashDst = wDash.magnitude;
					float wDashMul = 1f / wDashDst;
					wDash *= wDashMul;

					int faceHitV = FaceNone;
					float vIntersect = IntersectRayKnown (vLs [otherIndices [0]], vDash, out faceHitV);
					int faceHitW = FaceNone;
					float wIntersect = IntersectRayKnown (vLs [otherIndices [1]], wDash, out faceHitW);

					Vector3 vBar = vLs[otherIndices[0]] + vDash * vIntersect;
					Vector3 wBar = vLs[otherIndices[1]] + wDash * wIntersect;

					vertices [vertexCount] = localToDecal.MultiplyPoint (vLs [otherIndices [0]]);
					vertices [vertexCount + 1] = localToDecal.MultiplyPoint (vBar);
					vertices [vertexCount + 2] = localToDecal.MultiplyPoint (wBar);
					vertices [vertexCount + 3] = localToDecal.MultiplyPoint (vLs [otherIndices [1]]);

					normals [vertexCount] = normal;
					normals [vertexCount + 1] = normal;
					normals [vertexCount + 2] = normal;
					normals [vertexCount + 3] = normal;

					tangents [vertexCount] = tangent;
					tangents [vertexCount + 1] = tangent;
					tangents [vertexCount + 2] = tangent;
					tangents [vertexCount + 3] = tangent;

					// When the outside point is v0 or v2, otherIndices are the two inside points
					// in ascending order; the index order is chosen per case to keep the original
					// triangle's facing.
					if ((v0Inside && v1Inside) || (v1Inside && v2Inside)) {
						triangles [triangleCount] = vertexCount;
						triangles [triangleCount + 1] = vertexCount + 3;
						triangles [triangleCount + 2] = vertexCount + 1;
						triangles [triangleCount + 3] = vertexCount + 3;
						triangles [triangleCount + 4] = vertexCount + 2;
						triangles [triangleCount + 5] = vertexCount + 1;
					} else {
						triangles [triangleCount] = vertexCount;
						triangles [triangleCount + 1] = vertexCount + 1;
						triangles [triangleCount + 2] = vertexCount + 3;
						triangles [triangleCount + 3] = vertexCount + 3;
						triangles [triangleCount + 4] = vertexCount + 1;
						triangles [triangleCount + 5] = vertexCount + 2;
					}
					triangleCount += 6;

					vertexCount += 4;
				}
			}
		}

		// The whole arrays are assigned, including slots past vertexCount and triangleCount that
		// were never written in this call.
		currentMesh.Clear ();
		currentMesh.vertices = vertices;
		currentMesh.normals = normals;
		currentMesh.tangents = tangents;	
		currentMesh.triangles = triangles;
		thisMeshFilter.sharedMesh = currentMesh;	

		// After filling, the next call writes into the other mesh, so the mesh just handed to the
		// filter is not cleared while it is shown.
		if (doubleBuffer) {
			if (currentMesh == meshA) {
				currentMesh = meshB;
			} else {
				currentMesh = meshA;
			}
		}	
	}

	/// <summary>
	/// Scratch storage shared by all calls, so CreateDecal and IntersectRayKnown must not run
	/// concurrently on one instance.
	/// </summary>
	Vector3 v3;
	Vector3 tangentXYZ;
	Vector3[] vLs = new Vector3[3];
	float[] times = new float[6];
	/// <summary>
	/// Casts a ray from a point against the decal box (x and y in -0.5..0.5, z in 0..1) and returns
	/// the distance to the nearest face with a positive hit time, reporting that face in faceHit.
	/// Returns 0 with FaceNone when no face lies ahead.
	/// </summary>
	float IntersectRayKnown (Vector3 rayOrigin, Vector3 rayDirection, out int faceHit) {
		Array.Clear (times, 0, times.Length);
		if (rayDirection.x != 0f) {
			float invDir = 1f / rayDirection.x;
			times [FaceNX] = (-0.5f - rayOrigin.x) * invDir;
			times [FacePX] = (0.5f - rayOrigin.x) * invDir;
		}
		if (rayDirection.y != 0f) {
			float invDir = 1f / rayDirection.y;
			times [FaceNY] = (-0.5f - rayOrigin.y) * invDir;
			times [FacePY] = (0.5f - rayOrigin.y) * invDir;
		}
		if (rayDirection.z != 0f) {
			float invDir = 1f / rayDirection.z;
			times [FaceNZ] = (0f - rayOrigin.z) * invDir;
			times [FacePZ] = (1f - rayOrigin.z) * invDir;
		}

		faceHit = FaceNone;
		float finalTime = 0f;
		// Keeps the smallest positive time; 0 doubles as "nothing found yet", so a hit at exactly
		// 0 is never chosen.
		for (int i = 0; i < 6; ++i) {
			if (times [i] > 0f) {
				if (times [i] < finalTime || finalTime == 0f) {
					faceHit = i;
					finalTime = times [i];
				}
			}
		}

		if (faceHit > FacePZ) {
			return 0f;
		}

		return times [faceHit];
	}
}
