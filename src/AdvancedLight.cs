/*
 * Keeps a point light registered with AdvancedLightRenderer.Instance and maintains two float
 * cubemaps for its shadows. The baked map is drawn once through a temporary Camera from the static
 * layers. The dynamic map is redrawn face by face with a CommandBuffer, from listed renderers and
 * from an optional AdvancedLightDynamicRenderer. OnEnable registers the light and derives cached
 * range and colour values; LateUpdate recreates missing maps and, when a tracked setting or the
 * transform changes, SetVariables refreshes those caches and sets AdvancedLightRenderer.Modified.
 * A coroutine started from Start redraws the dynamic map every dynamicShadowUpdateFrequency
 * seconds, using either the whole face mask or one face per pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AdvancedLight : MonoBehaviour {
	
	public Color m_Color = Color.white;
	public float m_Intensity = 1.0f;
	public float m_Range = 10.0f;
	public float m_Size = 0.5f;
	public bool renderLightObject = true;

	/// <summary>
	/// The Prev fields hold the values last applied by SetVariables; LateUpdate compares against
	/// them to decide whether the cached values need rebuilding.
	/// </summary>
	private Vector3 positionPrev = Vector3.zero;
	/// <summary>
	/// default(Quaternion) is all zeros, which no unit rotation equals, so the first LateUpdate
	/// after enabling always finds a difference and calls SetVariables.
	/// </summary>
	private Quaternion rotationPrev = default(Quaternion);
	private Color m_ColorPrev = Color.white;
	private float m_IntensityPrev = 1.0f;
	private float m_RangePrev = 10.0f;
	private float m_SizePrev = 0.5f;
	private float m_ShadowStrengthPrev = 1.0f;
	private float specularStrengthPrev = 1.0f;
	private bool renderLightObjectPrev = true;

	[Range(0.0f,50.0f)]
	public float lightProbeContribution;

	[Range(-1.0f,2.0f)]
	public float specularStrength = 1.0f;

	/// <summary>
	/// Cached values derived from m_Range and m_Color; with a range of 10 they are 0.1, 100, 0.01
	/// and 20, matching these defaults.
	/// </summary>
	[System.NonSerialized]
	public float rangeInv = 0.1f;
	[System.NonSerialized]
	public float rangeSqr = 100.0f;
	[System.NonSerialized]
	public float rangeSqrInv = 0.01f;
	[System.NonSerialized]
	public float rangeDouble = 20.0f;
	[System.NonSerialized]
	public Color colorLinear;

	private Vector3 vec3Cache = Vector3.zero;
	private Vector4 vec4Cache;


	/// <summary>
	/// A 90 degree square frustum covers exactly one cube face; OnEnable and SetVariables rebuild
	/// it with m_Range as the far plane.
	/// </summary>
	private Matrix4x4 projectionMatrix = Matrix4x4.Perspective(90,1,ShadowNearClip,30);

	public const float ShadowNearClip = 0.01f;


	public bool useBakedShadowMap = true;
	public bool useDynamicShadowMap = false;

	/// <summary>
	/// Each bit equals 1 &lt;&lt; n, where n is the index of the matching UnityEngine.CubemapFace,
	/// so 63 selects all six faces.
	/// </summary>
	[System.Flags]
	public enum ShadowCubemapFace {
		None = 0,
		PositiveX = 1,
		NegativeX = 2,
		PositiveY = 4,
		NegativeY = 8,
		PositiveZ = 16,
		NegativeZ = 32,
	};
	/// <summary>
	/// Each value is the cubemap edge length in pixels, read directly as the resolution before any
	/// downscale.
	/// </summary>
	public enum ShadowTextureSize {
		Map16x16 = 16,
		Map32x32 = 32,
		Map64x64 = 64,
		Map128x128 = 128,
		Map256x256 = 256,
		Map512x512 = 512,
		Map1024x1024 = 1024,
		Map2048x2048 = 2048,
		Map4096x4096 = 4096,
	}
	public ShadowTextureSize bakedShadowMapSize = ShadowTextureSize.Map512x512;
	[BitMask(typeof(ShadowCubemapFace))]
	public ShadowCubemapFace bakedMapFaces = 
		ShadowCubemapFace.PositiveX |
		ShadowCubemapFace.NegativeX |
		ShadowCubemapFace.PositiveY |
		ShadowCubemapFace.NegativeY |
		ShadowCubemapFace.PositiveZ |
		ShadowCubemapFace.NegativeZ;
	public RenderTexture shadowRT;
	public LayerMask staticRenderMask = 0;

	public ShadowTextureSize dynamicShadowMapSize = ShadowTextureSize.Map512x512;
	[BitMask(typeof(ShadowCubemapFace))]
	public ShadowCubemapFace dynamicMapFaces = 
		ShadowCubemapFace.PositiveX |
		ShadowCubemapFace.NegativeX |
		ShadowCubemapFace.PositiveY |
		ShadowCubemapFace.NegativeY |
		ShadowCubemapFace.PositiveZ |
		ShadowCubemapFace.NegativeZ;
	public bool autoRenderDynamicShadows = true;
	private const string ShaderParam_CustomLightPositionRange = "_CustomLightPositionRange";
	private const string ShaderParam_CustomLightShadowBias = "_CustomLightShadowBias";
	private const string ShaderParam_AdvLightBakedShadowMap = "_AdvLightBakedShadowMap";
	/// <summary>
	/// Indexed in CubemapFace order (PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ,
	/// NegativeZ), so FaceRotations[face] orients the view for the face rendered with that index.
	/// </summary>
	private static Quaternion[] FaceRotations = new Quaternion[]{
		Quaternion.LookRotation(Vector3.right,Vector3.up),			//Right
		Quaternion.LookRotation(Vector3.left,Vector3.up),
		Quaternion.LookRotation(Vector3.up,Vector3.back),
		Quaternion.LookRotation(Vector3.down,Vector3.forward),		//Down
		Quaternion.LookRotation(Vector3.forward,Vector3.up),		//Forward
		Quaternion.LookRotation(Vector3.back,Vector3.up)			//Back
	};
	/// <summary>
	/// For each face, lists the four faces that share an edge with it, leaving out the face itself
	/// and its opposite; the Right face (0) lists Up, Down, Forward and Back (2 to 5).
	/// </summary>
	public static int[][] NeighbouringFaces = new int[][]
	{
		new int[]{2,3,4,5},			// Right
		new int[]{2,3,4,5},			// Left
		new int[]{0,1,4,5},			// Up
		new int[]{0,1,4,5},			// Down
		new int[]{0,1,2,3},			// Forward
		new int[]{0,1,2,3}			// Back
	};
	private const string ShadowMapLocation = "Resources/AdvancedLighting/ShadowMaps/";
	public bool renderShadowsOnStartup = true;

	/// <summary>
	/// Shared by all lights; each flag is true only while RenderShadowMap or RenderDynamicShadowMap
	/// is drawing and is reset before the method returns.
	/// </summary>
	public static bool IsRenderingShadowMap = false;
	public static bool IsRenderingDynamicShadowMap = false;
	public static bool IsRenderingBakedShadowMap = false;

	private static Matrix4x4 ViewCorrectionMatrix = Matrix4x4.TRS(Vector3.zero,Quaternion.identity,new Vector3(1.0f,1.0f,-1.0f));
	private static Vector3 Vec3One = new Vector3(1.0f,1.0f,1.0f);
	private static Quaternion QuaternionIdentity = Quaternion.identity;

	/// <summary>
	/// Set from outside this class; while true, LateUpdate does nothing and the dynamic update
	/// coroutine waits frame by frame.
	/// </summary>
	private bool culled;
	public bool Culled {
		get { return culled; }
		set { culled = value; }
	}

	public RenderTexture dynamicShadowRT;
	public float dynamicShadowUpdateFrequency;

	[System.NonSerialized]
	public AdvancedLightDynamicRenderer dynamicShadowRenderer;
	public bool cycleDynamicFaceRendering;

	/// <summary>
	/// Static switches shared by every light, checked at the top of RenderDynamicShadowMap and
	/// while choosing what to draw.
	/// </summary>
	public static bool QualityAllowDynamicShadows = true;
	public static bool QualityAllowDynamicSpecificShadows = true;
	public static bool QualityAllowDynamicRenderersShadows = false;
	public static bool QualityPerformChangeChecksOnSpecifics = true;

	public Renderer[] drawSpecificRenderers;
	public LayerMask dynamicRenderMask = 0;

	public float m_ShadowStrength = 1.0f;

	public float shadowBias = 0.05f;
	/// <summary>
	/// Seven floats per entry of drawSpecificRenderers: position x, y, z, then rotation x, y, z, w,
	/// as recorded at the last render that found a change.
	/// </summary>
	private float[] drawSpecificRenderersPosRot;
	/// <summary>
	/// Set by Cleanup and DeleteShadowMaps so that the next LateUpdate redraws the dynamic map on
	/// all six faces.
	/// </summary>
	private bool forceDynamicRenderNextFrame;

	private Material dynDepthMat;
	private Material copyStaticDepthMat;

	/// <summary>
	/// Cleanup destroys both materials, and a destroyed Unity object compares equal to null, so a
	/// re-enabled light recreates them in the null check below.
	/// </summary>
	public void OnEnable () {

		if (AdvancedLightRenderer.Instance) {
			AdvancedLightRenderer.Instance.AddLight(this);
		}

		ConfigureSpecificRenderers();

		// Fills the caches directly; the Prev fields are left alone, so the first LateUpdate still
		// runs SetVariables.
		colorLinear = GetLinearColor();
		rangeInv = 1.0f / m_Range;
		rangeSqr = m_Range * m_Range;
		rangeSqrInv = 1.0f / rangeSqr;
		rangeDouble = m_Range * 2.0f;
		projectionMatrix = Matrix4x4.Perspective(90,1,ShadowNearClip,m_Range);

		dynamicShadowsCBuffer = new CommandBuffer();

		// Made even while dynamic shadows are off, as SetupLights can turn them on later.
		if (dynDepthMat == null) {
			dynDepthMat = new Material(Shader.Find("Hidden/AdvancedPointLightDepthCombine"));
			copyStaticDepthMat = new Material(Shader.Find("Hidden/AdvancedPointLightCopyStaticDepth"));

			dynDepthMat.hideFlags = HideFlags.HideAndDontSave;
			copyStaticDepthMat.hideFlags = HideFlags.HideAndDontSave;
		}

		SetupProbeLight(true);

		// Start has run, so a re-enabled light restarts the updates that Cleanup stopped.
		if (dynamicShadowsRoutine != null) {
			dynamicShadowsRoutine = StartCoroutine(UpdateDynamicShadowMap());
		}
	}

	/// <summary>
	/// Resizes the change-tracking array to seven floats per listed renderer and resets every slot;
	/// with no renderers the array becomes null.
	/// </summary>
	public void ConfigureSpecificRenderers () {
		if (drawSpecificRenderers == null || drawSpecificRenderers.Length == 0) {
			drawSpecificRenderersPosRot = null;
		} else {
			int arrayLength = drawSpecificRenderers.Length;
			int arrayLengthV = 7 * arrayLength;
			if (drawSpecificRenderersPosRot == null || drawSpecificRenderersPosRot.Length!=arrayLengthV) {
				drawSpecificRenderersPosRot = new float[arrayLengthV];
			}

			for (int i = 0; i < arrayLength; i ++) {
				int f = i*7;

				// The first change check in RenderDynamicShadowMap compares against these fixed
				// values, so a renderer counts as moved unless its transform matches them exactly.
				drawSpecificRenderersPosRot[f+0] = -10000.0f + 0.012f;
				drawSpecificRenderersPosRot[f+1] = -10500.0f + 0.012f;
				drawSpecificRenderersPosRot[f+2] = -10600.0f + 0.012f;
				drawSpecificRenderersPosRot[f+3] = -10500.0f + 0.012f;
				drawSpecificRenderersPosRot[f+4] = -10400.0f + 0.012f;
				drawSpecificRenderersPosRot[f+5] = -10300.0f + 0.012f;
				drawSpecificRenderersPosRot[f+6] = -10200.0f + 0.012f;
			}
		}
	}

	/// <summary>
	/// Finds the helper Light by intensity 1 and colour alpha 0, or adds one, and uses it to pass
	/// lightProbeContribution as bounceIntensity; canDestroy false disables the helper instead of
	/// destroying it.
	/// </summary>
	public void SetupProbeLight (bool canDestroy) {
		Light[] lights = GetComponents<Light>();
		int lightCount = lights.Length;
		if (lightProbeContribution > 0.0f) {
			Light l = null;
			for (int i = 0; i < lightCount; i ++) {
				// The first Light on this object with intensity 1 and alpha 0 is reused, so
				// repeated calls do not stack up extra components.
				if (lights[i].intensity == 1.0f) {
					if (lights[i].color.a == 0.0f) {
						l = lights[i];
						break;
					}
				}
			}

			if (l == null) {
				l = gameObject.AddComponent<Light>();
			}

			Color pColor = new Color(m_Color.r,m_Color.g,m_Color.b,0.0f);
			l.enabled = true;
			l.renderMode = LightRenderMode.ForceVertex;
			l.color = pColor;
			l.intensity = 1.0f;
			l.bounceIntensity = lightProbeContribution;
			l.range = m_Range;
			// A culling mask of 0 leaves the helper lighting no renderers directly; only its
			// range, colour and bounceIntensity are set for use.
			l.cullingMask = 0;
			l.type = LightType.Point;
		} else {
			// A negative contribution is clamped to 0 here, and the helper must also be
			// ForceVertex before it is removed, so other Lights with intensity 1 and alpha 0 stay
			// untouched.
			lightProbeContribution = 0.0f;
			for (int i = 0; i < lightCount; i ++) {
				if (lights[i].intensity == 1.0f) {
					if (lights[i].color.a == 0.0f && lights[i].renderMode == LightRenderMode.ForceVertex) {
						if (canDestroy) {
							DestroyImmediate(lights[i]);
						} else {
							lights[i].enabled = false;
						}
						break;		
					}
				}
			}
		}
	}
	private CommandBuffer dynamicShadowsCBuffer;
	private Coroutine dynamicShadowsRoutine;
	/// <summary>
	/// Waits one frame, then draws both maps if requested and starts the update coroutine; OnEnable
	/// later restarts that coroutine only if this has set the handle.
	/// </summary>
	private IEnumerator Start () {
		yield return null;

		if (renderShadowsOnStartup) {
			RenderShadowMap();
			// 63 selects all six faces and forceFullRender draws every listed renderer regardless
			// of movement.
			RenderDynamicShadowMap(63, true);
		}

		if (autoRenderDynamicShadows) {
			dynamicShadowsRoutine = StartCoroutine(UpdateDynamicShadowMap());
		}
	}

	public void OnDisable () {
		Cleanup();
	}

	public void OnDestroy () {
		Cleanup();
	}

	/// <summary>
	/// Unregisters the light and frees its materials and both cubemaps; it runs on both disable and
	/// destroy.
	/// </summary>
	private void Cleanup () {
		if (AdvancedLightRenderer.Instance) {
			AdvancedLightRenderer.Instance.RemoveLight(this);
		}

		if (dynDepthMat != null) {
			DestroyImmediate(dynDepthMat);
		}
		if (copyStaticDepthMat != null) {
			DestroyImmediate(copyStaticDepthMat);
		}

		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;

		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
		dynamicShadowRT = null;

		if (dynamicShadowsRoutine != null) {
			StopCoroutine(dynamicShadowsRoutine);
		}
		// The dynamic map is gone, so a re-enabled light renders it in full again.
		forceDynamicRenderNextFrame = true;
	}

	/// <summary>
	/// Frees both cubemaps without touching the materials; LateUpdate redraws the baked map on the
	/// next frame it is not culled, and the dynamic map fully through forceDynamicRenderNextFrame.
	/// </summary>
	public void DeleteShadowMaps () {
		if (shadowRT != null) {
			DestroyImmediate(shadowRT);
		}
		shadowRT = null;

		if (dynamicShadowRT != null) {
			DestroyImmediate(dynamicShadowRT);
		}
		dynamicShadowRT = null;
		forceDynamicRenderNextFrame = true;
	}
	

	/// <summary>
	/// Runs when inspector values change: registers again with the renderer, flags it as modified
	/// and refreshes the probe helper without destroying components.
	/// </summary>
	private void OnValidate () {
		if (AdvancedLightRenderer.Instance) {
			AdvancedLightRenderer.Instance.AddLight(this);
		}

		UpdateLightSettings();
		SetupProbeLight(false);
	}

	public void UpdateLightSettings () {
		AdvancedLightRenderer.Modified = true;
	}

	/// <summary>
	/// Rebuilds maps that are missing and then checks each tracked setting and the transform one by
	/// one against its Prev copy; any single difference triggers SetVariables.
	/// </summary>
	private void LateUpdate () {

		if (!culled) {
			if (useBakedShadowMap) {
				// shadowRT is null after Cleanup, DeleteShadowMaps or ReInitialiseRoutine, so this
				// lazily redraws the baked map.
				if (shadowRT == null) {
					RenderShadowMap();
				}
			}

			if (useDynamicShadowMap) {
				if (forceDynamicRenderNextFrame) {
					RenderDynamicShadowMap(63,true);
					forceDynamicRenderNextFrame = false;
				}
			}

			Vector3 position = transform.position;
			Quaternion rotation = transform.rotation;

			if (m_IntensityPrev != m_Intensity || 
				m_RangePrev != m_Range || 
				m_SizePrev != m_Size || 
				m_ShadowStrengthPrev != m_ShadowStrength || 
				renderLightObjectPrev != renderLightObject || 
				specularStrengthPrev != specularStrength || 
				positionPrev.x != position.x || 
				positionPrev.y != position.y || 
				positionPrev.z != position.z || 
				rotationPrev.x != rotation.x || 
				rotationPrev.y != rotation.y || 
				rotationPrev.z != rotation.z ||
				rotationPrev.w != rotation.w ||
				m_ColorPrev != m_Color
			) {
				SetVariables();
			}
		}
	}

	/// <summary>
	/// Redraws the dynamic map, then waits dynamicShadowUpdateFrequency seconds plus any frames
	/// spent culled, and stops once the component is inactive or disabled.
	/// </summary>
	IEnumerator UpdateDynamicShadowMap () {
		if (dynamicShadowUpdateFrequency != 0) {
			// With a nonzero frequency the first update is delayed by a random 0 to 2 seconds.
			yield return new WaitForSeconds(Random.Range(0.0f,2.0f));
		}
		float previousDynamicShadowUpdateFrequency = dynamicShadowUpdateFrequency;
		// The WaitForSeconds is reused between passes and rebuilt only when the frequency changes.
		WaitForSeconds wfs = new WaitForSeconds(dynamicShadowUpdateFrequency);

		// In cycle mode drawFace holds a single face bit starting at 1; otherwise it holds the
		// whole dynamicMapFaces mask.
		int drawFace = cycleDynamicFaceRendering ? 1 : (int) dynamicMapFaces;
		while (isActiveAndEnabled) {
			if (useDynamicShadowMap) {
				// An empty mask still renders when the dynamic renderer reports that it needs a
				// render.
				if (drawFace != 0 || (dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender())) {
					RenderDynamicShadowMap(drawFace);
				}
			}
			yield return wfs;
			// Culled lights skip rendering by waiting here each frame until they are visible
			// again.
			while (culled) {
				yield return null;
			}

			if (previousDynamicShadowUpdateFrequency != dynamicShadowUpdateFrequency) {
				wfs = new WaitForSeconds(dynamicShadowUpdateFrequency);
			}
			previousDynamicShadowUpdateFrequency = dynamicShadowUpdateFrequency;

			if (cycleDynamicFaceRendering) {
				int dMap = (int) dynamicMapFaces;
				if (dMap == 0) {
					drawFace = 0;
				} else {
					// Steps to the next face bit set in dynamicMapFaces, wrapping after 32
					// (NegativeZ), or from 0 after an empty mask, back to 1. Example: faces 17
					// (PositiveX|PositiveZ) cycles 1, 16, 1, 16.
					while (true) {
						drawFace <<= 1;
						if (drawFace > 32 || drawFace == 0) {
							drawFace = 1;
						}
						if ((dMap & drawFace) != 0) break;
					}
				}
			} else {
				drawFace = (int) dynamicMapFaces;
			}
		}
	}
	
	/// <summary>
	/// Scales each channel by m_Intensity before converting from gamma to linear space; alpha is
	/// always 1.
	/// </summary>
	private Color GetLinearColor () {
		return new Color(Mathf.GammaToLinearSpace(m_Color.r * m_Intensity),Mathf.GammaToLinearSpace(m_Color.g * m_Intensity),Mathf.GammaToLinearSpace(m_Color.b * m_Intensity),1.0f);
	}
	
	/// <summary>
	/// Copies current values into the Prev fields, rebuilds the range and colour caches and
	/// projection, and marks the renderer modified.
	/// </summary>
	private void SetVariables () {
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		m_IntensityPrev = m_Intensity;
		// Only a range change rebuilds the frustum mesh of an enabled
		// AdvancedLightDynamicRenderer, and only when dynamic renderer shadows are allowed.
		if (m_RangePrev != m_Range) {
			m_RangePrev = m_Range;
			if (QualityAllowDynamicRenderersShadows) {
				AdvancedLightDynamicRenderer ald = GetComponent<AdvancedLightDynamicRenderer>();
				if (ald != null && ald.enabled) {
					ald.CreateFrustumMesh();
				}
			}
		}
		m_SizePrev = m_Size;
		m_ShadowStrengthPrev = m_ShadowStrength;
		renderLightObjectPrev = renderLightObject;
		specularStrengthPrev = specularStrength;
		positionPrev.Set(position.x,position.y,position.z);
		rotationPrev.Set(rotation.x,rotation.y,rotation.z,rotation.w);
		m_ColorPrev = m_Color;
		colorLinear = GetLinearColor();
		rangeInv = 1.0f / m_Range;
		rangeSqr = m_Range * m_Range;
		rangeSqrInv = 1.0f / rangeSqr;
		rangeDouble = m_Range * 2.0f;
		projectionMatrix = Matrix4x4.Perspective(90,1,ShadowNearClip,m_Range);

		AdvancedLightRenderer.Modified = true;
	}
	
	//Reset light info (eg. when switching a light in the inspector from Deferred to something else)
	public void ReInitialise () {
		Debug.Log("ALight.ReInitialise A");
		SetVariables();
		RenderBothShadowMaps();
		Debug.Log("ALight.ReInitialise B");
	}

	private int ReInitialiseCount;

	/// <summary>
	/// Each call bumps ReInitialiseCount and only the latest one renders after the one-frame wait;
	/// with two calls in one frame the first holds 1, the second 2, and only the second passes the
	/// check.
	/// </summary>
	private IEnumerator ReInitialiseRoutine () {
		ReInitialiseCount++;
		int rCount = ReInitialiseCount;
		SetVariables();
		if (shadowRT!=null) {
			DestroyImmediate(shadowRT);
		}
		if (dynamicShadowRT!=null) {
			DestroyImmediate(dynamicShadowRT);
		}
		shadowRT = null;
		dynamicShadowRT = null;
		yield return null;
		if (ReInitialiseCount == rCount) {
			RenderBothShadowMaps();
		}
	}

	[ContextMenu("Render Shadowmaps")]
	public void RenderBothShadowMaps () {
		if (useBakedShadowMap) {
			RenderShadowMap();
		}
		if (useDynamicShadowMap) {
			RenderDynamicShadowMap(63,true);
		}
	}

	[ContextMenu("Render Baked Shadowmap")]
	public void RenderShadowMap () {
		// Both early returns leave shadowRT as it was; LateUpdate retries each frame while it
		// stays null.
		if (AdvancedLightRenderer.NoShadows) return;
		if (!useBakedShadowMap) return;	

		Shader shadowMapShader = Shader.Find("Hidden/AdvancedPointLightDepth");
		
		int shadowMapResolution = (int) bakedShadowMapSize;
		// The resolution is divided as an integer; a 512 map with DownscaleShadows 2 becomes 256.
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			shadowMapResolution = shadowMapResolution / AdvancedLightRenderer.DownscaleShadows;
		}

		// The cubemap is reallocated only when missing or when the resolution changed.
		if (shadowRT == null || shadowRT.width != shadowMapResolution) {
			if (shadowRT != null) {
				DestroyImmediate(shadowRT);
			}
			shadowRT = new RenderTexture(shadowMapResolution,shadowMapResolution,0,RenderTextureFormat.RFloat);
			shadowRT.isCubemap = true;
			shadowRT.isPowerOfTwo = true;
			shadowRT.filterMode = FilterMode.Point;
			shadowRT.useMipMap = false;
			shadowRT.generateMips = false;
			shadowRT.hideFlags = HideFlags.HideAndDontSave;
			shadowRT.depth = 16;
			shadowRT.wrapMode = TextureWrapMode.Clamp;
			shadowRT.Create();
		}

		// A Camera on this object is reused or added, and it is destroyed again once the cubemap
		// is drawn.
		Camera camComponent = GetComponent<Camera>();
		if (!camComponent) {
			camComponent = gameObject.AddComponent<Camera>();
		}
		
		camComponent.farClipPlane = m_Range;
		camComponent.nearClipPlane = ShadowNearClip;
		camComponent.clearFlags = CameraClearFlags.SolidColor;
		camComponent.backgroundColor = new Color(0,0,0,0);
		camComponent.SetReplacementShader(shadowMapShader,string.Empty);
		camComponent.hdr = true;
		camComponent.renderingPath = RenderingPath.VertexLit;
		camComponent.useOcclusionCulling = (false);
		// The camera stays disabled so it renders only through the explicit RenderToCubemap call
		// below.
		camComponent.enabled = (false);
		camComponent.cullingMask = (int) staticRenderMask;
		
		vec4Cache.x = transform.position.x;
		vec4Cache.y = transform.position.y;
		vec4Cache.z = transform.position.z;
		// The shaders receive the light position and reciprocal range; a range of 10 gives w =
		// 0.1.
		vec4Cache.w = 1.0f/m_Range;
		Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange,vec4Cache);
		Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);
		IsRenderingShadowMap = true;
		IsRenderingBakedShadowMap = true;
		// Only faces whose bits are set in bakedMapFaces are drawn; the others keep their previous
		// contents.
		camComponent.RenderToCubemap(shadowRT,(int)bakedMapFaces);
		IsRenderingBakedShadowMap = false;
		IsRenderingShadowMap = false;

		if (camComponent) {
			DestroyImmediate(camComponent);
		}

		camComponent = null;

		UpdateLightSettings();
	}
	

	[ContextMenu("Render Dynamic Shadowmap")]
	public void RenderDynamicShadowMap (int renderFaces,bool forceFullRender = false) {
		if (AdvancedLightRenderer.NoShadows) return;
		if (!useDynamicShadowMap) return;

		if (!QualityAllowDynamicShadows) return;

		// Returns when neither listed renderers nor the dynamic renderer may cast dynamic shadows,
		// or when only listed renderers are allowed and the list is present but empty.
		if (!QualityAllowDynamicSpecificShadows && !QualityAllowDynamicRenderersShadows) return;
		if (!QualityAllowDynamicRenderersShadows && drawSpecificRenderers!=null) {
			if (drawSpecificRenderers.Length == 0) {
				return;
			}
		}

		int dynamicShadowMapResolution = (int) dynamicShadowMapSize;
		if (AdvancedLightRenderer.DownscaleShadows > 1) {
			dynamicShadowMapResolution = dynamicShadowMapResolution / AdvancedLightRenderer.DownscaleShadows;
		}
		if (dynamicShadowRT == null||dynamicShadowRT.width!=dynamicShadowMapResolution) {
			if (dynamicShadowRT != null) {
				DestroyImmediate(dynamicShadowRT);
			}
			dynamicShadowRT = new RenderTexture(dynamicShadowMapResolution,dynamicShadowMapResolution,0,RenderTextureFormat.RFloat);
			dynamicShadowRT.isCubemap = true;
			dynamicShadowRT.isPowerOfTwo = true;
			dynamicShadowRT.filterMode = FilterMode.Point;
			dynamicShadowRT.useMipMap = false;
			dynamicShadowRT.generateMips = false;
			dynamicShadowRT.hideFlags = HideFlags.HideAndDontSave;
			dynamicShadowRT.wrapMode = TextureWrapMode.Clamp;
			dynamicShadowRT.depth = 16;
			dynamicShadowRT.Create();
		}

		vec4Cache.x = transform.position.x;
		vec4Cache.y = transform.position.y;
		vec4Cache.z = transform.position.z;
		// Unlike the baked map, w here uses the range plus 0.45; a range of 10 gives about 0.0957.
		vec4Cache.w = 1.0f/(m_Range + 0.45f);
		Shader.SetGlobalVector(ShaderParam_CustomLightPositionRange,vec4Cache);
		Shader.SetGlobalFloat(ShaderParam_CustomLightShadowBias, shadowBias);
		// The baked cubemap is published as a global texture before copyStaticDepthMat is drawn
		// into each face.
		Shader.SetGlobalTexture(ShaderParam_AdvLightBakedShadowMap,shadowRT);
		IsRenderingShadowMap = true;
		IsRenderingDynamicShadowMap = true;






		// auto is true only when dynamic renderer shadows are allowed and the attached renderer
		// asks for a render.
		bool auto = QualityAllowDynamicRenderersShadows && dynamicShadowRenderer && dynamicShadowRenderer.RequiresRender();

		bool hasSpecifics = (drawSpecificRenderers != null && drawSpecificRenderers.Length > 0);

		if (forceFullRender || auto || hasSpecifics) {

			int drawCount = drawSpecificRenderers==null ? 0 : drawSpecificRenderers.Length;
			bool needsRender = forceFullRender || auto;

			// Without forcing or auto, and with change checks on, a render happens only if a
			// listed renderer moved or rotated since the last recorded values; with change checks
			// off it always renders.
			if (!forceFullRender && QualityPerformChangeChecksOnSpecifics) {
				if (!needsRender) {
					for (int i = 0; i < drawCount; i ++) {
						if (drawSpecificRenderers[i]) {
							Transform t = drawSpecificRenderers[i].transform;
							Vector3 pos = t.position;
							Quaternion rot = t.rotation;
							int f = i*7;
							// A difference in any of the seven stored floats marks a render and
							// records the new transform, so an unmoved renderer does not trigger
							// the next pass.
							if (drawSpecificRenderersPosRot[f+0] != pos.x || 
								drawSpecificRenderersPosRot[f+1] != pos.y || 
								drawSpecificRenderersPosRot[f+2] != pos.z || 
								drawSpecificRenderersPosRot[f+3] != rot.x || 
								drawSpecificRenderersPosRot[f+4] != rot.y || 
								drawSpecificRenderersPosRot[f+5] != rot.z || 
								drawSpecificRenderersPosRot[f+6] != rot.w
							) {
								needsRender = true;
								drawSpecificRenderersPosRot[f+0] = pos.x;
								drawSpecificRenderersPosRot[f+1] = pos.y;
								drawSpecificRenderersPosRot[f+2] = pos.z;
								drawSpecificRenderersPosRot[f+3] = rot.x;
								drawSpecificRenderersPosRot[f+4] = rot.y;
								drawSpecificRenderersPosRot[f+5] = rot.z;
								drawSpecificRenderersPosRot[f+6] = rot.w;
							}
						}
					}
				} else {
					needsRender = true;
				}
			} else {
				needsRender = true;
			}
			



			if (needsRender) {
				if (dynamicShadowsCBuffer == null) {
					dynamicShadowsCBuffer = new CommandBuffer();
				}
				Mesh mesh = AdvancedLightRenderer.GlobalSphereMesh;
				RenderTexture prevActive = RenderTexture.active;
				// The projection is converted for the GPU with renderIntoTexture true and restored
				// by PopMatrix once all faces are done.
				GL.PushMatrix();
				GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(projectionMatrix,true));
				for (int face = 0; face < 6; face ++) {
					int faceValue = 1 << face;
					// Bit face of renderFaces selects face; for example renderFaces 5 draws faces
					// 0 and 2.
					bool rendersThisFace = (renderFaces & faceValue) == faceValue;
					// A face outside the mask is still drawn when the dynamic renderer overrides
					// the face list and reports that this face needs rendering.
					if (rendersThisFace || (auto && dynamicShadowRenderer.overrideLightsDynamicFaceList && dynamicShadowRenderer.FaceRequiresRender(face)) ) {
						dynamicShadowsCBuffer.Clear();
						// The buffer is cleared and refilled for each face because its draws
						// target the face chosen here.
						Graphics.SetRenderTarget(dynamicShadowRT,0,(CubemapFace) face);
						// Clears only depth; the colour of the face is left for the draws below to
						// write.
						GL.Clear(true,false,Color.black);
						// The view is the inverse of the light placed with this face's rotation,
						// with Z flipped by ViewCorrectionMatrix.
						GL.modelview = ViewCorrectionMatrix * Matrix4x4.TRS(transform.position,FaceRotations[face],Vec3One).inverse;
						// The scaled sphere around the light is drawn with copyStaticDepthMat
						// before any dynamic meshes for this face.
						if (mesh) {
							vec3Cache.x = m_Range * 1.9f;	//1.9f is because the sphere mesh is a unit sphere
							vec3Cache.y = vec3Cache.x;
							vec3Cache.z = vec3Cache.x;
							dynamicShadowsCBuffer.DrawMesh(mesh,Matrix4x4.TRS(transform.position,QuaternionIdentity,vec3Cache),copyStaticDepthMat);
						}

						// Listed renderers are drawn only through their MeshFilter sharedMesh;
						// renderers without one are skipped.
						if (forceFullRender || (QualityAllowDynamicSpecificShadows && rendersThisFace) ) {
							//just draw the entire render, render it to the correct face
							for (int i = 0; i < drawCount; i ++) {
								if (drawSpecificRenderers[i]) {
									MeshFilter mf = drawSpecificRenderers[i].GetComponent<MeshFilter>();
									if (mf) {
										Mesh m = mf.sharedMesh;
										if (m) {
											dynamicShadowsCBuffer.DrawMesh(m,drawSpecificRenderers[i].transform.localToWorldMatrix,dynDepthMat);
										}
									}
								}
							}
						}

						//draw the single dynamic renderer now
						if (!forceFullRender  && auto) {
							if (rendersThisFace || dynamicShadowRenderer.overrideLightsDynamicFaceList) {	//It could be in another direction, but the render times say it should be in this one
								List<MeshFilter> mList = dynamicShadowRenderer.renderersInDirections[face];
								int count = mList.Count;
								for (int i = 0; i < count; i ++) {
									MeshFilter mf = mList[i];
									// Destroyed entries are removed from the list in place, with i
									// and count stepped back so the next entry is not skipped.
									if (mf == null) {
										mList.RemoveAt(i);
										i--;
										count--;
									} else {
										Mesh m = mf.sharedMesh;
										if (m) {
											dynamicShadowsCBuffer.DrawMesh(m,mf.transform.localToWorldMatrix,dynDepthMat);
										}
									}
								}

								// Meshes listed for the four edge-adjacent faces are also drawn
								// into this face, using NeighbouringFaces.
								if (dynamicShadowRenderer.drawRendersInNeighbouringFaces) {
									for (int j = 0; j < 4; j ++) {
										mList = dynamicShadowRenderer.renderersInDirections[NeighbouringFaces[face][j]];
										count = mList.Count;
										for (int i = 0; i < count; i ++) {
											MeshFilter mf = mList[i];
											if (mf == null) {
												mList.RemoveAt(i);
												i--;
												count--;
											} else {
												Mesh m = mf.sharedMesh;
												if (m) {
													dynamicShadowsCBuffer.DrawMesh(m,mf.transform.localToWorldMatrix,dynDepthMat);
												}
											}
										}
									}
								}
							}
						}

						// Runs the filled buffer immediately while this face is still the active
						// render target.
						Graphics.ExecuteCommandBuffer(dynamicShadowsCBuffer);
					}
				}
				// Restores whichever render target was active before, so the calling camera's
				// target is unchanged.
				RenderTexture.active = prevActive;
				GL.PopMatrix();
				UpdateLightSettings();
			}

			// auto implies needsRender, so PostShadowRender runs after the faces have been drawn.
			if (auto) {
				dynamicShadowRenderer.PostShadowRender();
			}
			
		}
		// These flags are reset on every path that got past the early returns, including when no
		// render was needed.
		IsRenderingDynamicShadowMap = false;
		IsRenderingShadowMap = false;
	}

	/// <summary>
	/// Returns a disabled Camera set up with the combine shader, skybox clear and the dynamic mask
	/// plus the bit for layer 4.
	/// </summary>
	private Camera SetupDynamicShadowCamera () {
		Shader dynamicShadowMapShader = Shader.Find("Hidden/AdvancedPointLightDepthCombine");

		Camera camComponent = GetComponent<Camera>();
		if (!camComponent) {
			camComponent = gameObject.AddComponent<Camera>();
		}
		
		camComponent.farClipPlane = m_Range;
		camComponent.nearClipPlane = ShadowNearClip;
		camComponent.clearFlags = CameraClearFlags.Skybox;
		camComponent.backgroundColor = new Color(1,1,1,1);
		camComponent.SetReplacementShader(dynamicShadowMapShader,string.Empty);
		camComponent.hdr = true;
		camComponent.renderingPath = RenderingPath.VertexLit;
		camComponent.useOcclusionCulling = (false);
		camComponent.enabled = (false);
		camComponent.cullingMask = ((int) dynamicRenderMask) | 16;

		return camComponent;
	}

	/// <summary>
	/// Draws two wire spheres in the light colour: the light size and its range.
	/// </summary>
	public void OnDrawGizmosSelected () {
		Gizmos.color = m_Color;
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawWireSphere(transform.position,m_Size);
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawWireSphere(transform.position,m_Range);
	}
}
