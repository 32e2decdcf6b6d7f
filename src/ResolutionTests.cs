/*
 * Binds number keys to screen resolution and fullscreen changes during play, and after each change
 * rebuilds every Canvas by destroying and re-adding its Canvas, CanvasScaler and GraphicRaycaster
 * components. Keys T and Y disable or enable the first Canvas and CanvasScaler found and log the
 * canvas's RectTransform, U rebuilds canvases without changing resolution, and N removes
 * post-processing components. Rebuilds run as coroutines ordered by two static counters, so each
 * waits until every earlier rebuild finishes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class ResolutionTests : MonoBehaviour {
	public GameObject canvasG;
	public GameObject gob;
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.Alpha1)) {
			Screen.SetResolution (800, 600, false);
			StartCoroutine (ResetCanvas ());
		}
		
		if (Input.GetKeyDown (KeyCode.Alpha2)) {
			Screen.SetResolution (800, 600, true);
			StartCoroutine (ResetCanvas ());
		}
		
		if (Input.GetKeyDown (KeyCode.Alpha3)) {
			Screen.SetResolution (1920, 1080, false);
			StartCoroutine (ResetCanvas ());
		}
		
		if (Input.GetKeyDown (KeyCode.Alpha4)) {
			Screen.SetResolution (1920, 1080,true);
			StartCoroutine (ResetCanvas ());
		}
		
		if (Input.GetKeyDown (KeyCode.Alpha5)) {
			StartCoroutine (WindowToFullScreen (800, 600));
        }
        
		if (Input.GetKeyDown (KeyCode.Alpha6)) {
			StartCoroutine (WindowToFullScreen (1920, 1080));	
        } 
		
		if (Input.GetKeyDown (KeyCode.T)) {
			Canvas can = GameObject.FindObjectOfType<Canvas> ();
			CanvasScaler canScaler = GameObject.FindObjectOfType<CanvasScaler> ();
			can.enabled = false;
			canScaler.enabled = false;
		}
		
		if (Input.GetKeyDown (KeyCode.Y)) {
			Canvas can = GameObject.FindObjectOfType<Canvas> ();
			CanvasScaler canScaler = GameObject.FindObjectOfType<CanvasScaler> ();
			can.enabled = true;
			canScaler.enabled = true;
			Debug.Log (can.GetComponent<RectTransform> ().localPosition);
			Debug.Log (can.GetComponent<RectTransform> ().localScale);
			Debug.Log (can.GetComponent<RectTransform> ().sizeDelta);
		}
		
		if (Input.GetKeyDown (KeyCode.U)) {
			StartCoroutine (ResetCanvas ());	
        }
        
        if (Input.GetKeyDown (KeyCode.N)) {
            // Destroys every PostEffectsBase, plus at most one Amplify motion and one Amplify
            // color component.
            PostEffectsBase[] peb = GameObject.FindObjectsOfType<PostEffectsBase>();
            for (int i=0; i<peb.Length; i++) {
                Destroy(peb[i]);
            }

            var amplifyMotion = GameObject.FindObjectOfType<AmplifyMotionEffect>();
            if (amplifyMotion) Destroy(amplifyMotion);
            
            var amplifyColor = GameObject.FindObjectOfType<AmplifyColorBase>();
            if (amplifyColor) Destroy(amplifyColor);
        }
	}
	
	static int WindowToFullScreenCount = 0;
	/// <summary>
	/// Goes windowed with 2x antialiasing, waits one frame, then goes fullscreen with antialiasing
	/// off. A newer call bumps the counter, so an older one stops after its windowed step: keys 5
	/// and 6 in the same frame give counts 1 and 2, and only the 1920x1080 call finishes.
	/// </summary>
	IEnumerator WindowToFullScreen(int width, int height) {
		WindowToFullScreenCount++;
		int thisCount = WindowToFullScreenCount;
        QualitySettings.antiAliasing = 2;
		Screen.SetResolution (width, height, false);
		yield return null;
		if (thisCount == WindowToFullScreenCount) {
			Screen.SetResolution (width, height, true);
            QualitySettings.antiAliasing = 0;
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D9) {
                StartCoroutine(ResetCanvas());
            }
		}
	}
	
	static int ResetsStarted = 0, ResetsCompleted = 0;
	/// <summary>
	/// Each call takes a ticket from ResetsStarted and waits until ResetsCompleted reaches it. With
	/// two started, ticket 1 waits until the first rebuild raises ResetsCompleted to 1.
	/// </summary>
	IEnumerator ResetCanvas() {
		int thisResetCount = ResetsStarted;
		ResetsStarted++;
		while (thisResetCount > ResetsCompleted) {
			yield return null;
		}
		var cs = GameObject.FindObjectsOfType<Canvas> ();
		int csLength = cs.Length;
		for (int i=0; i<csLength; i++) {
			GameObject g = cs [i].gameObject;
			var graphicRaycaster = g.GetComponent<GraphicRaycaster> ();
			bool hasGraphicRaycaster = graphicRaycaster != null;
			if (hasGraphicRaycaster) Destroy (graphicRaycaster);
			var canvasScaler = g.GetComponent<CanvasScaler>();
			bool hasCanvasScaler = canvasScaler != null;
			// Records the scaler's exact type so the same type is re-added. The Rewired extension
			// is re-added with fixed settings that match height against a 1920x1080 reference.
			bool isCanvasScalerExt = false;
			if (hasCanvasScaler) {
				if (canvasScaler is Rewired.UI.ControlMapper.CanvasScalerExt) isCanvasScalerExt = true;
				Destroy (canvasScaler);
			}
			Destroy(cs[i]);
			// Destroy takes effect at the end of the frame, so waiting one frame clears the old
			// components before new ones of the same types are added. The null check skips a
			// GameObject destroyed in the meantime.
			yield return null;
			if (g != null) {
				Canvas c = g.AddComponent<Canvas>();
				if (hasCanvasScaler) {
					if (isCanvasScalerExt) {
						var cScalerExt = g.AddComponent<Rewired.UI.ControlMapper.CanvasScalerExt>();
						cScalerExt.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
						cScalerExt.referenceResolution = new Vector2(1920, 1080);
						cScalerExt.matchWidthOrHeight = 1;
						cScalerExt.referencePixelsPerUnit = 100;
					} else {
						g.AddComponent<CanvasScaler>();
					}
				}
				if (hasGraphicRaycaster) g.AddComponent<GraphicRaycaster>();
				c.enabled = true;
				// The render mode is set one frame after the new Canvas is added and enabled.
				yield return null;
				c.renderMode = RenderMode.ScreenSpaceOverlay;
			}
		}
		ResetsCompleted++;
		yield break;
	}
}
