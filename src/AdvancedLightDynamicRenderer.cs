/*
 * Gives a point light dynamic shadow updates driven by physics triggers. Child objects each carry
 * a trigger frustum covering one cube face of the light. When a collider enters or leaves a face's
 * frustum, its mesh filters are added to or removed from that face's list and the face is flagged.
 * The global Modified flag is also set. PostShadowRender resets the flags, so a face stays flagged
 * only while its list is non-empty.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AdvancedLight))]
public class AdvancedLightDynamicRenderer : MonoBehaviour
{
	/// <summary>
	/// Square root of three, the length of (1,1,1): scaling normalized TopRight by this times d
	/// gives (d, d, d), a corner on the plane z = d.
	/// </summary>
	private const float AngleSinCornerInv = 1.7320509f;

	public int triggerLayer;
	[BitMask(typeof(AdvancedLight.ShadowCubemapFace))]
	public AdvancedLight.ShadowCubemapFace checkFaces = (AdvancedLight.ShadowCubemapFace.PositiveX | AdvancedLight.ShadowCubemapFace.NegativeX |
		AdvancedLight.ShadowCubemapFace.PositiveY | AdvancedLight.ShadowCubemapFace.NegativeY |
		AdvancedLight.ShadowCubemapFace.PositiveZ | AdvancedLight.ShadowCubemapFace.NegativeZ);
	public bool drawRendersInNeighbouringFaces = true;
	public bool overrideLightsDynamicFaceList = true;
	public bool checkRenderersShadowCastSetting = true;

	[System.NonSerialized]
	public List<MeshFilter>[] renderersInDirections;

	[System.NonSerialized]
	public bool[] requiresRender;

	AdvancedLight parentLight;

	Mesh frustumMesh;

	AdvancedLightDynamicTrigger[] childTriggers;

	private static Vector3 Vec3Zero = new Vector3();

	static Vector3 TopLeft = new Vector3(-1, 1, 1).normalized;
	static Vector3 TopRight = new Vector3(1, 1, 1).normalized;
	static Vector3 BottomLeft = new Vector3(-1, -1, 1).normalized;
	static Vector3 BottomRight = new Vector3(1, -1, 1).normalized;

	/// <summary>
	/// Index i is the face tested by bit 1 &lt;&lt; i of checkFaces; each rotation turns local
	/// forward onto one axis, so the frustum built along +Z covers that face.
	/// </summary>
	static Quaternion[] FaceRotations = new Quaternion[]
	{
		Quaternion.LookRotation(Vector3.right, Vector3.up),
		Quaternion.LookRotation(Vector3.left, Vector3.up),
		Quaternion.LookRotation(Vector3.up, Vector3.back),
		Quaternion.LookRotation(Vector3.down, Vector3.forward),
		Quaternion.LookRotation(Vector3.forward, Vector3.up),
		Quaternion.LookRotation(Vector3.back, Vector3.up)
	};

	void OnEnable()
	{
		if(AdvancedLight.QualityAllowDynamicRenderersShadows)
		{
			parentLight = GetComponent<AdvancedLight>();
			parentLight.dynamicShadowRenderer = this;
			childTriggers = new AdvancedLightDynamicTrigger[6];
			renderersInDirections = new List<MeshFilter>[6];
			requiresRender = new bool[6];
			for(int i=0;i<6;i++)
			{
				renderersInDirections[i] = new List<MeshFilter>();
			}
			CreateFrustumMesh();
		}
		else
		{
			enabled = false;
		}
	}

	void OnDisable()
	{
		if(frustumMesh != null)
		{
			DestroyImmediate(frustumMesh);
		}
		// OnEnable makes new trigger children, so the old ones go with the mesh.
		if(childTriggers != null)
		{
			for(int i=0;i<6;i++)
			{
				if(childTriggers[i] != null)
				{
					Destroy(childTriggers[i].gameObject);
				}
			}
		}
	}

	public void CreateFrustumMesh()
	{
		// Places the near corners at ShadowNearClip and the far corners at m_Range along +Z; for
		// m_Range 10 the far corners are (±10, ±10, 10), a 90 degree pyramid per face.
		float nearDistance = AngleSinCornerInv * AdvancedLight.ShadowNearClip;
		float farDistance = parentLight.m_Range * AngleSinCornerInv;

		var newVertices = new Vector3[8] {
			TopLeft * nearDistance, TopRight * nearDistance, BottomRight * nearDistance, BottomLeft * nearDistance,
			TopLeft * farDistance, TopRight * farDistance, BottomRight * farDistance, BottomLeft * farDistance };

		var newTriangles = new int[6 * 6] {
			0,1,2,0,2,3, //front
            4,6,5,4,7,6, //back
            4,0,3,4,3,7, //left
            1,5,6,1,6,2, //right
            0,4,5,0,5,1, //top
            2,6,7,2,7,3}; //bottom
		
		if(frustumMesh == null)
		{
			frustumMesh = new Mesh();
		}
		else
		{
			frustumMesh.Clear();
		}
		frustumMesh.vertices = newVertices;
		frustumMesh.triangles = newTriangles;

		newVertices = null;
		newTriangles = null;

		AssignTriggers();
	}
		
	public void AssignTriggers()
	{
		for(int i=0;i<6;i++)
		{
			int v = 1 << i;
			// Creates a trigger only for faces whose bit is set, and only once; later calls just
			// hand over the rebuilt mesh.
			if((checkFaces & (AdvancedLight.ShadowCubemapFace)v) == (AdvancedLight.ShadowCubemapFace)v)
			{
				if(childTriggers[i] == null)
				{
					childTriggers[i] = CreateTriggerChild(i, FaceRotations[i], true);
				}
				childTriggers[i].AssignMesh(frustumMesh);
			}
		}
	}

	public void ObjectEnteredFrustum(int triggerIndex, Collider collider)
	{
		MeshFilter[] meshfilters = collider.GetComponentsInChildren<MeshFilter>();
		List<MeshFilter> list = renderersInDirections[triggerIndex];
		for(int i=0,count=meshfilters.Length;i<count;i++)
		{
			MeshFilter mf = meshfilters[i];
			// With the check on, filters without an enabled MeshRenderer that casts shadows are
			// never listed.
			if(checkRenderersShadowCastSetting)
			{
				Renderer mfr = mf.GetComponent<MeshRenderer>();
				if(mfr == null || !mfr.enabled || mfr.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)
				{
					continue;
				}
			}
			if(!list.Contains(mf)) 
			{
				list.Add(mf);
			}
		}
		requiresRender[triggerIndex] = true;
		AdvancedLightRenderer.Modified = true;
	}

	public void ObjectExitedFrustum(int triggerIndex, Collider collider)
	{
		MeshFilter[] meshfilters = collider.GetComponentsInChildren<MeshFilter>();
		List<MeshFilter> list = renderersInDirections[triggerIndex];
		for(int i=0,count=meshfilters.Length;i<count;i++)
		{
			MeshFilter mf = meshfilters[i];
			// Removal ignores the shadow-cast check, so filters skipped on entry are simply not
			// found.
			if(list.Contains(mf)) 
			{
				list.Remove(mf);
			}
		}
		// Flagged so the face is drawn once more without the object that left.
		requiresRender[triggerIndex] = true;
		AdvancedLightRenderer.Modified = true;
	}

	private AdvancedLightDynamicTrigger CreateTriggerChild(int triggerIndex, Quaternion rotation, bool forceRotation = true)
	{
		GameObject go = new GameObject();
		Transform trans = go.transform;
		trans.parent = transform;
		trans.localPosition = Vec3Zero;
		trans.rotation = rotation;
		AdvancedLightDynamicTrigger trigger = go.AddComponent<AdvancedLightDynamicTrigger>();
		trigger.parentRenderer = this;
		trigger.triggerIndex = triggerIndex;
		trigger.forceRotation = forceRotation;
		trigger.forcedRotation = rotation;
		trigger.gameObject.layer = triggerLayer;
		// Forced rotation keeps the child's world rotation fixed in LateUpdate even when the light
		// turns; a disabled component would skip that LateUpdate.
		trigger.enabled = forceRotation;
		return trigger;
	}

	public void PostShadowRender()
	{
		for(int i=0;i<6;i++)
		{
			// Faces that emptied stop re-rendering; a face holding any renderer stays flagged
			// after every call.
			requiresRender[i] = renderersInDirections[i].Count > 0;	
		}
	}

	public bool RequiresRender()
	{
		for(int i=0;i<6;i++)
		{
			if(requiresRender[i])	return true;
		}
		return false;
	}

	public bool FaceRequiresRender(int faceIndex)
	{
		if(drawRendersInNeighbouringFaces)
		{
			if(requiresRender[faceIndex])
			{
				return true;
			}

			// A face also counts as flagged when any of its four neighbours in NeighbouringFaces
			// is; if only face 0 is flagged, those four faces return true too.
			for(int i=0;i<4;i++)
			{
				if(requiresRender[AdvancedLight.NeighbouringFaces[faceIndex][i]])  
				{
					return true;
				}
			}
			return false;
		}

		return requiresRender[faceIndex];
	}

	public bool HasRenderers
	{
		get
		{
			for(int i=0;i<6;i++)
			{
				if(renderersInDirections[i].Count > 0)	return true;
			}
			return false;
		}
	}


	static bool IsNull(Renderer r)
	{
		return r == null;
	}

}
