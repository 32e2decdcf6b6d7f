/*
 * Editor tool run from the context menu. It clears layer 4 from every Light's culling mask, then
 * applies the selected settings to every AdvancedLight. For each AdvancedLight, it chooses which
 * cube shadow faces need dynamic rendering from the colliders in range on
 * drawSpecificObjectLayerMask, and renders a baked shadow map for lights that use one.
 */
using UnityEngine;

public class SetupLights : MonoBehaviour
{
	public bool setDynamicUpdateFrequency;
	public bool setLightProbeContribution;
	public bool setShadowBias;

	public LayerMask dynamicLayerMask;
	public LayerMask drawSpecificObjectLayerMask;

	public float dynamicUpdateFrequency = .02f;
	public float lightProbeContribution = 1.0f;
	public float shadowBias = 0.054f;

	/// <summary>
	/// Order matters: index i becomes face bit 1 &lt;&lt; i, so right is bit 0 and back is bit 5.
	/// </summary>
	private static Vector3[] FaceDirections = new Vector3[]{Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back};

	void OnEnable()
	{
		
	}

	[ContextMenu("Do Setup")]
	void DoSetup()
	{
		Light[] sceneLights = FindObjectsOfType<Light>();
		for(int iLight = 0; iLight < sceneLights.Length; ++iLight)
		{
			// Clears layer 4, so running the setup again leaves the masks as they are.
			sceneLights[iLight].cullingMask &= ~(1 << 4);
		}

		AdvancedLight[] lights = FindObjectsOfType<AdvancedLight>();

		for(int i = 0; i < lights.Length; ++i)
		{
			AdvancedLight advLight = lights[i];

			if(setDynamicUpdateFrequency)
			{
				advLight.dynamicShadowUpdateFrequency = dynamicUpdateFrequency;
			}

			if(setShadowBias)
			{
				advLight.shadowBias = shadowBias;
			}

			// The dynamic render mask is applied whatever the flags are set to.
			advLight.dynamicRenderMask = dynamicLayerMask;

			if(setLightProbeContribution)
			{
				advLight.lightProbeContribution = lightProbeContribution;
				advLight.SetupProbeLight(true);
			}

			SetFacesForLight(advLight);

			if(advLight.useBakedShadowMap)
			{
				advLight.RenderShadowMap();
			}
		}
	}

	void SetFacesForLight(AdvancedLight advLight)
	{
		advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;
		// Starts with no faces, and gathers the colliders on the chosen layers within the light's
		// range.
		Collider[] colliders = Physics.OverlapSphere(advLight.transform.position, advLight.m_Range, drawSpecificObjectLayerMask);

		int numColliders = colliders.Length;

		if(numColliders == 0)
		{
			// With nothing nearby, the light keeps a dynamic shadow map only if it has an
			// AdvancedLightDynamicRenderer. The render texture is destroyed right away because
			// this runs outside play mode.
			advLight.useDynamicShadowMap = (advLight.GetComponent<AdvancedLightDynamicRenderer>() != null);
			advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;				

			if(advLight.dynamicShadowRT)
				DestroyImmediate(advLight.dynamicShadowRT);
			advLight.dynamicShadowRT = null;

			return;
		}

		
		
		System.Collections.Generic.List<Renderer> renderers = new System.Collections.Generic.List<Renderer>(24);

		for(int iface = 0; iface < 6; ++iface)
		{
			for(int i = 0; i < numColliders; ++i)
			{
				Bounds objBounds = colliders[i].bounds;

				// A face is set when the collider's bounds centre lies on its side of the light. A
				// centre above and in front sets bits 2 and 4. A centre exactly at the light
				// normalizes to zero and sets no face.
				if(Vector3.Dot((objBounds.center - advLight.transform.position).normalized, FaceDirections[iface]) > 0.0f)
				{
					advLight.dynamicMapFaces |= (AdvancedLight.ShadowCubemapFace)(1 << iface);

					Renderer[] objRenderers = colliders[i].GetComponentsInChildren<Renderer>();

					for(int ir = 0; ir < objRenderers.Length; ++ir)
					{
						// The same collider can match several faces, so renderers are
						// deduplicated.
						if(!renderers.Contains(objRenderers[ir]))
						{
							renderers.Add(objRenderers[ir]);
						}
					}
				}
			}
		}

		if(renderers.Count == 0)
		{
			advLight.useDynamicShadowMap = (advLight.GetComponent<AdvancedLightDynamicRenderer>() != null);
			advLight.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;				
			
			if(advLight.dynamicShadowRT)
				DestroyImmediate(advLight.dynamicShadowRT);
			advLight.dynamicShadowRT = null;
		}
		else
		{
			// Sets up dynamic shadows for the collected renderers only.
			advLight.useDynamicShadowMap = true;
			advLight.drawSpecificRenderers = renderers.ToArray();
			advLight.ConfigureSpecificRenderers();
		}


	}
}
