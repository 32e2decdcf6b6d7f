/*
 * Records the deferred drawing of every AdvancedLight into command buffers attached to registered
 * cameras. Cameras live in two static parallel lists, each camera with an AfterLighting and a
 * BeforeForwardAlpha buffer. Registration, culling events and shadow deletion set the static
 * Modified flag. LateUpdate then clears all buffers and records shader globals plus a sphere draw
 * for every active light and each camera that sees it. The buffers stay attached and replay until
 * the next rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AdvancedLightRenderer : MonoBehaviour
{
	public static bool NoShadows = false;
	public static int DownscaleShadows = 1;
	/// <summary>
	/// Starts true so the first LateUpdate builds the buffers; any component can set it to force a
	/// rebuild.
	/// </summary>
	public static bool Modified = true;

	const string CommandBufferAfterLightingName = "Deferred Advanced Lights";
	const string CommandBufferBeforeAlphaName = "Draw Advanced Light shapes";

	const string ShaderParamShadowTexture = "_ShadowMapTextureCustom";
	const string ShaderParamLightShadowData = "_LightShadowDataCustom";
	const string ShaderParam_AdvancedLightSpecularMul = "_AdvancedLightSpecularMul";
	const string ShaderParam_CustomLightShadowBias = "_CustomLightShadowBias";

	static int ShaderParamShadowTextureID;
	static int ShaderParamLightShadowDataID;


	public Shader m_LightShader;
	Material m_LightMaterial;
	public Shader m_SpotlightShader;
	Material m_SpotlightMaterial;
	public Mesh m_SphereMesh;
	public static Mesh GlobalSphereMesh;

	static List<Camera> m_Cameras = new List<Camera>(4);
	static List<AdvancedLightCameraData> m_CameraData = new List<AdvancedLightCameraData>(4);

	public List<AdvancedLight> m_Lights = new List<AdvancedLight>();
	public List<AdvancedSpotlight> m_Spotlights = new List<AdvancedSpotlight>();
	public int maxLightCount = 100;

	Vector4 param = Vector4.zero;
	Vector4 shadowParam = Vector4.zero;

	int propParams;
	int propColor;

	Vector3 vec3Cache = new Vector3();
	Matrix4x4 trs = Matrix4x4.identity;

	bool cleanedup;
	
	private static AdvancedLightRenderer _instance;
	/// <summary>
	/// Looked up lazily and cached; Unity's null check on a destroyed instance makes the next
	/// access search the scene again.
	/// </summary>
	public static AdvancedLightRenderer Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = GameObject.FindObjectOfType<AdvancedLightRenderer>();
			}
			return _instance;
		}
	}


	void Awake()
	{
		GlobalSphereMesh = m_SphereMesh;

		AdvancedLight.QualityAllowDynamicShadows = true;
	}

	void OnEnable()
	{
		GlobalSphereMesh = m_SphereMesh;
		
		propParams = Shader.PropertyToID ("_CustomLightParams");
		propColor = Shader.PropertyToID ("_CustomLightColor");

		ShaderParamShadowTextureID = Shader.PropertyToID(ShaderParamShadowTexture);
		ShaderParamLightShadowDataID = Shader.PropertyToID(ShaderParamLightShadowData);

		// Quality 0 keeps full-size shadows; any other level sets the factor to 2.
		int shadowQuality = GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows);
		if(shadowQuality == 0)
		{
			DownscaleShadows = 1;
		}
		else
		{
			DownscaleShadows = 2;
		}

		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);

		// Cleanup took the buffers off the cameras, which stay registered: put them back and
		// rebuild them, and let the next disable clean up again.
		if(cleanedup)
		{
			cleanedup = false;
			for(int i=0;i<m_Cameras.Count;i++)
			{
				if(m_Cameras[i])
				{
					m_Cameras[i].AddCommandBuffer(CameraEvent.AfterLighting, m_CameraData[i].m_AfterLighting);
					m_Cameras[i].AddCommandBuffer(CameraEvent.BeforeForwardAlpha, m_CameraData[i].m_BeforeAlpha);
				}
			}
			Modified = true;
		}
	}

	public void OnDisable()
	{
		Cleanup();
	}
	public void OnDestroy()
	{
		Cleanup();
	}

	// cleanup
	void Cleanup()
	{
		// Runs once per enable: OnDisable and OnDestroy both call here, and OnEnable clears the
		// flag. The materials destroyed here are recreated by LateUpdate on the next rebuild.
		if(!cleanedup)
		{
			cleanedup = true;
			
			GraphicsManager.UnregisterResolutionChangedCallback(ResolutionChanged);

			int numCameras = m_Cameras.Count;
			for(int i=0;i<numCameras;i++)
			{
				AdvancedLightCameraData acd = m_CameraData[i];
				if(m_Cameras[i])
				{
					m_Cameras[i].RemoveCommandBuffer(CameraEvent.AfterLighting, acd.m_AfterLighting);
					m_Cameras[i].RemoveCommandBuffer(CameraEvent.BeforeForwardAlpha, acd.m_BeforeAlpha);
				}
			}
			if(m_LightMaterial)
			{
				DestroyImmediate(m_LightMaterial);
			}
			if(m_SpotlightMaterial)
			{
				DestroyImmediate(m_SpotlightMaterial);
			}
		}
	}


	public void ResolutionChanged(int width, int height)
	{
		ReInitialiseShadows();
	}


	public void ReInitialiseShadows()
	{
		DeleteShadows();
	}

	System.Collections.IEnumerator ReInitialiseShadowsRoutine()
	{
		// Waits one frame, then re-initialises each light that is still present and enabled.
		yield return null;
		
		int numLights = m_Lights.Count;
		for(int lI=0;lI<numLights;lI++)
		{
			AdvancedLight aLight = m_Lights[lI];
			if(aLight && aLight.enabled)
			{
				aLight.ReInitialise();
			}
		}
	}

	public void DeleteShadows()
	{
		int numLights = m_Lights.Count;
		for(int lI=0;lI<numLights;lI++)
		{
			AdvancedLight aLight = m_Lights[lI];
			if(aLight)
			{
				aLight.DeleteShadowMaps();
			}
		}
		Modified = true;
	}

	public void AddLight(AdvancedLight o)
	{
		if(!m_Lights.Contains(o))
		{
			m_Lights.Add(o);
			Modified = true;
		}
	}
	public void RemoveLight(AdvancedLight o)
	{
		if(m_Lights.Contains(o))
		{
			m_Lights.Remove(o);
			Modified = true;
		}
	}

	public void SetLightVisibility(int lightIndex, bool isVisible)
	{
		// lightIndex is a position in m_Lights, the same index the camera culling spheres use.
		m_Lights[lightIndex].Culled = !isVisible;
	}




	public void AddSpotlight(AdvancedSpotlight o)
	{
		if(!m_Spotlights.Contains(o))
		{
			m_Spotlights.Add(o);
			Modified = true;
		}
	}
	public void RemoveSpotlight(AdvancedSpotlight o)
	{
		if(m_Spotlights.Contains(o))
		{
			m_Spotlights.Remove(o);
			Modified = true;
		}
	}
	public void SetSpotlightVisibility(int lightIndex, bool isVisible)
	{
		m_Spotlights[lightIndex].Culled = !isVisible;
	}

	public static void AddAdvancedLightCamera(Camera camera, AdvancedLightCamera advancedLightCamera = null)
	{
		if(!m_Cameras.Contains(camera))
		{
			AdvancedLightCameraData acd = new AdvancedLightCameraData();
			// Without an AdvancedLightCamera the camera draws every light; otherwise dontCull is
			// false and per-light visibility comes from that component.
			acd.dontCull = advancedLightCamera == null;
			acd.advancedLightCamera = advancedLightCamera;
			acd.m_AfterLighting = new CommandBuffer();
			acd.m_AfterLighting.name = CommandBufferAfterLightingName;
			acd.m_BeforeAlpha = new CommandBuffer();
			acd.m_BeforeAlpha.name = CommandBufferBeforeAlphaName;
			// Both lists are appended together so index i always refers to the same camera in
			// each; every removal below removes at the same index from both.
			m_Cameras.Add(camera);
			m_CameraData.Add(acd);
			camera.AddCommandBuffer(CameraEvent.AfterLighting, acd.m_AfterLighting);
			camera.AddCommandBuffer(CameraEvent.BeforeForwardAlpha, acd.m_BeforeAlpha);
			Modified = true;
		}
	}
	public static void RemoveAdvancedLightCamera(Camera camera)
	{
		int index = m_Cameras.IndexOf(camera);
		if(index >= 0)
		{
			AdvancedLightCameraData acd = m_CameraData[index];
			camera.RemoveCommandBuffer(CameraEvent.AfterLighting, acd.m_AfterLighting);
			camera.RemoveCommandBuffer(CameraEvent.BeforeForwardAlpha, acd.m_BeforeAlpha);
			m_Cameras.RemoveAt(index);
			m_CameraData.RemoveAt(index);
			Modified = true;
		}
	}
	
	void LateUpdate()
	{
		if(Modified)
		{
			// Make sure we have shaders & materials loaded
			if( !m_LightMaterial )
			{
				m_LightMaterial = new Material( m_LightShader );
				m_LightMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			if( !m_SpotlightMaterial )
			{
				m_SpotlightMaterial = new Material( m_SpotlightShader );
				m_SpotlightMaterial.hideFlags = HideFlags.HideAndDontSave;
			}

			int numCameras = m_CameraData.Count;
			int numLights = m_Lights.Count;
			for(int i=0;i<numCameras;i++)
			{
				// Destroyed cameras compare equal to null and are dropped from both lists;
				// stepping i back keeps the next entry from being skipped.
				if(m_Cameras[i] == null)
				{
					m_Cameras.RemoveAt(i);
					m_CameraData.RemoveAt(i);
					i--;
					numCameras--;
					continue;
				}

				AdvancedLightCameraData acd = m_CameraData[i];

				acd.m_AfterLighting.Clear();
				acd.m_BeforeAlpha.Clear();
			}

			for(int i=0; i<numLights; ++i)
			{
				AdvancedLight aLight = m_Lights[i];
				// Same removal pattern for lights; afterwards i is the light's current index in
				// m_Lights, which IsLightVisible checks against the culling spheres.
				if(aLight == null)
				{
					m_Lights.RemoveAt(i);
					i--;
					numLights--;
					continue;
				}

				// Culled follows whichever camera's culling event came last, so each camera culls
				// for itself below.
				if(!aLight.isActiveAndEnabled)
				{
					continue;
				}

				// Packed into _CustomLightParams: x is rangeInv, y m_Size, z rangeSqrInv, and w is
				// set to 0.
				param.x = aLight.rangeInv;
				param.y = aLight.m_Size;
				param.z = aLight.rangeSqrInv;
				param.w = 0.0f;

				Color color = aLight.colorLinear;

				// A shadow map is used only when shadowRT exists and the light has a baked or
				// dynamic map; NoShadows overrides both.
				bool hasShadow = aLight.shadowRT != null && (aLight.useBakedShadowMap || aLight.useDynamicShadowMap);
				if(!NoShadows && hasShadow)
				{
					// The dynamic map is chosen only when the light enables it, dynamic shadows
					// are allowed and either the renderer-driven or the specific dynamic mode is
					// allowed; otherwise the baked shadowRT is bound.
					bool useDynamicMap = hasShadow && (aLight.useDynamicShadowMap && AdvancedLight.QualityAllowDynamicShadows && (AdvancedLight.QualityAllowDynamicRenderersShadows || AdvancedLight.QualityAllowDynamicSpecificShadows));
					var shadowID = hasShadow ? (useDynamicMap ? new RenderTargetIdentifier(aLight.dynamicShadowRT) : new RenderTargetIdentifier(aLight.shadowRT)) : new RenderTargetIdentifier();
					// Stored inverted: a shadow strength of 0.8 gives 0.2.
					shadowParam.x = hasShadow ? 1.0f - aLight.m_ShadowStrength : 0;

					float sc = aLight.rangeDouble;
					vec3Cache.x = sc;
					vec3Cache.y = sc;
					vec3Cache.z = sc;
					// The sphere is placed at the light, turned with it and scaled uniformly by
					// rangeDouble.
					trs = Matrix4x4.TRS(aLight.transform.position, aLight.transform.rotation, vec3Cache);

					float sharedBiasMod = 0f;
					for(int a=0;a<numCameras;a++)
					{
						AdvancedLightCameraData acd = m_CameraData[a];
						// Each camera decides visibility for itself, so one light may be drawn for
						// one camera and skipped for another.
						if(acd.dontCull || acd.advancedLightCamera.IsLightVisible(i))
						{
							// Globals are set in the buffer right before each draw, so every
							// DrawMesh reads the values of its own light; pass 0 is used for
							// lights with shadows.
							acd.m_AfterLighting.SetGlobalFloat(ShaderParam_CustomLightShadowBias, aLight.shadowBias + (sharedBiasMod));
							acd.m_AfterLighting.SetGlobalFloat(ShaderParam_AdvancedLightSpecularMul, 1f - aLight.specularStrength);
							acd.m_AfterLighting.SetGlobalVector( propParams, param );
							acd.m_AfterLighting.SetGlobalColor( propColor, color );
							acd.m_AfterLighting.SetGlobalTexture(ShaderParamShadowTextureID, shadowID);
							acd.m_AfterLighting.SetGlobalVector(ShaderParamLightShadowDataID, shadowParam);
							acd.m_AfterLighting.DrawMesh(m_SphereMesh, trs, m_LightMaterial, 0, 0);
						}
					}
				}
				else
				{
					float sc = aLight.rangeDouble;
					vec3Cache.x = sc;
					vec3Cache.y = sc;
					vec3Cache.z = sc;
					trs = Matrix4x4.TRS(aLight.transform.position, aLight.transform.rotation, vec3Cache);
					for(int a=0;a<numCameras;a++)
					{
						AdvancedLightCameraData acd = m_CameraData[a];
						if(acd.dontCull || acd.advancedLightCamera.IsLightVisible(i))
						{
							acd.m_AfterLighting.SetGlobalFloat(ShaderParam_AdvancedLightSpecularMul, 1f - aLight.specularStrength);
							acd.m_AfterLighting.SetGlobalVector( propParams, param );
							acd.m_AfterLighting.SetGlobalColor( propColor, color );
							// Pass 1 for lights without shadows; no shadow texture, shadow data or
							// bias globals are set.
							acd.m_AfterLighting.DrawMesh(m_SphereMesh, trs, m_LightMaterial, 0, 1);
						}
					}
				}

			}

			// Until something sets Modified again the recorded buffers replay unchanged each
			// frame, so a light's moved transform or new colour shows only after a rebuild.
			Modified = false;
		}
	}

	[ContextMenu("Render All ShadowMaps")]
	public void RenderAllShadowMaps() 
	{
		foreach(var l in m_Lights)
		{
			l.RenderShadowMap();
		}
	}

	/// <summary>
	/// Per-camera entry kept at the same index as its camera in m_Cameras.
	/// </summary>
	class AdvancedLightCameraData
	{
		public bool dontCull = false;
		public AdvancedLightCamera advancedLightCamera = null;
		public CommandBuffer m_AfterLighting = null;
		public CommandBuffer m_BeforeAlpha = null;
	}
}
