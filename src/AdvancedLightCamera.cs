/*
 * Attaches light culling to one camera. On enable it registers the camera with
 * AdvancedLightRenderer. When cullLights is set, it also builds a CullingGroup with one bounding
 * sphere per possible light. Each Update copies every registered light's position and range into
 * the sphere at the same index. Culling events then write visibility back to the renderer and mark
 * its command buffers for a rebuild, and the renderer asks IsLightVisible per light index while
 * recording draws.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class AdvancedLightCamera : MonoBehaviour
{
	public bool cullLights = true;

	// culling
	private CullingGroup cullingGroup;
	private const int DefaultNumBoundingSpheres = 100;
	/// <summary>
	/// Sized from maxLightCount when Init runs; Update keeps sphere i matching m_Lights[i], which
	/// is why culling event indices go straight to SetLightVisibility.
	/// </summary>
	private BoundingSphere[] boundingSpheres;

	// cleanup
	bool cleanedUp = false;

	private void OnEnable()
	{
		Init();
	}

	void Init()
	{
		cleanedUp=false;
		
		AdvancedLightRenderer.AddAdvancedLightCamera(GetComponent<Camera>(), this);

		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);

		if(cullLights)
		{
			cullingGroup = new CullingGroup();
			var sphereCount = AdvancedLightRenderer.Instance.maxLightCount;
			boundingSpheres = new BoundingSphere[sphereCount];
			for(int i=0;i<sphereCount;i++)
			{
				boundingSpheres[i] = new BoundingSphere();
			}
			cullingGroup.SetBoundingSpheres(boundingSpheres);
			// Starts at one sphere; Update sets the real count, so with three lights only spheres
			// 0 to 2 are tested.
			cullingGroup.SetBoundingSphereCount(1);
			cullingGroup.SetDistanceReferencePoint(transform);
			cullingGroup.targetCamera = GetComponent<Camera>();
			cullingGroup.onStateChanged = CullingGroupStateChanged;
		}
	}

	private void OnDisable()
	{
		Cleanup();
	}
	private void OnDestroy()
	{
		Cleanup();
	}

	void Cleanup()
	{
		// Guard lets OnDisable followed by OnDestroy unregister only once; Init clears it again.
		if(!cleanedUp)
		{
			cleanedUp = true;

			GraphicsManager.UnregisterResolutionChangedCallback(ResolutionChanged);

			AdvancedLightRenderer.RemoveAdvancedLightCamera(GetComponent<Camera>());
			
			if(cullingGroup != null)
			{
				cullingGroup.Dispose();
				cullingGroup = null;
			}
		}
	}

	public void ResolutionChanged(int width, int height)
	{
	}

	void Update()
	{
		if(AdvancedLightRenderer.Instance && cullLights)
		{
			// Culling switched on after Init: set up again as a fresh enable would.
			if(cullingGroup == null)
			{
				Cleanup();
				Init();
			}
			int count = AdvancedLightRenderer.Instance.m_Lights.Count;
			for(int i=0;i<count;i++)
			{
				AdvancedLight aLight = AdvancedLightRenderer.Instance.m_Lights[i];
				boundingSpheres[i].position = aLight.transform.position;
				boundingSpheres[i].radius = aLight.m_Range;
			}
			cullingGroup.SetBoundingSphereCount(count);
		}
	}

	public void CullingGroupStateChanged(CullingGroupEvent sphere) 
	{
		AdvancedLightRenderer.Instance.SetLightVisibility(sphere.index, sphere.isVisible);
		AdvancedLightRenderer.Modified = true;
	}

	public bool IsLightVisible(int lightIndex)
	{
		if(!cullLights)
			return true;
		return cullingGroup.IsVisible(lightIndex);
	}
}
