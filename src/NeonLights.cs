/*
 * Drives a neon material's emission from audio. OnEnable gives the renderer its own emissive
 * material copy. Start then sets the brightness every 0.05 seconds from the loudest of three
 * equalizer bands.
 */
using UnityEngine;
using System.Collections;

public class NeonLights : MonoBehaviour {

	public Renderer neonRenderer;

	private Material neonMaterial;

	void OnEnable() {
		//Set up new Material
		neonMaterial = new Material(neonRenderer.sharedMaterial);
		neonRenderer.sharedMaterial = neonMaterial;

		neonMaterial.EnableKeyword("_EMISSION");
	}

	void OnDisable() {
		if( neonMaterial ) {
			DestroyImmediate( neonMaterial );
		}
	}

	// Save CPU and just update the flicker every 0.05 seconds
	protected IEnumerator Start()
	{
		yield return null;

		float previousVal = 0.01f;
		WaitForSeconds waitTime = new WaitForSeconds(0.05f);
		while (enabled) {
			float val = Mathf.Max( AudioEqualizer.bands [1].env, AudioEqualizer.bands [2].env, AudioEqualizer.bands [3].env );
			
			val *= AudioEqualizer.EnvMultiplier;
			
			//Slow flicker
			val = Mathf.Lerp(previousVal, val, 20 * Time.deltaTime);
			previousVal = val;
			val = Mathf.Clamp( val * 40f, 0, 50 );
			
			neonMaterial.SetColor("_EmissionColor", new Color(val, val, val, 1f));
			
			yield return waitTime;
		}
	}
}
