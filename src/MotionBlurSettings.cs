/*
 * Keeps the Amplify Motion effect's motion scale in step with the motion blur option. It registers
 * a change handler on enable, applies the current quality at once, and unregisters on disable or
 * destroy.
 */
using UnityEngine;

public class MotionBlurSettings : MonoBehaviour
{	
	private const float NormalMotionScale = 3.0f;
	private const float LowMotionScale = 1.0f;

	private AmplifyMotionEffectBase motionBlurEffect;

	void OnEnable() {
		motionBlurEffect = GetComponent<AmplifyMotionEffectBase>();
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.MotionBlur, MotionBlurSettingChanged);
		MotionBlurSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.MotionBlur));
	}

	void OnDisable() {
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.MotionBlur, MotionBlurSettingChanged);
	}

	void OnDestroy() {
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.MotionBlur, MotionBlurSettingChanged);
	}

	private void MotionBlurSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality) {
		// A quality of 1 selects the low scale, and every other value selects the normal one.
		if(newQuality == 1) {
			motionBlurEffect.MotionScale = LowMotionScale;
		} else {
			motionBlurEffect.MotionScale = NormalMotionScale;
		}
	}
}
