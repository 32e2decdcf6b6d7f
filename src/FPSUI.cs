/*
 * Mirrors TimeScaleManager.ShowFPS on the attached Text and writes the smoothed FPS string every
 * frame while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSUI : MonoBehaviour
{
	private Text uiText;
	
	private void OnEnable()
    {
		this.uiText = this.GetComponent<Text>();
		if (!this.uiText)
        {
			// Disabling the component stops Update from dereferencing a missing Text.
			this.enabled = false;
        }
    }

	private void Update()
	{
		bool shown = this.uiText.enabled;
		if (!TimeScaleManager.ShowFPS && shown)
		{
			this.uiText.enabled = false;
		}
		else if (TimeScaleManager.ShowFPS)
		{
			if (!shown)
			{
				this.uiText.enabled = true;
			}
			this.uiText.text = TimeScaleManager.CurrentSmoothFPSString;
		}
	}
}
