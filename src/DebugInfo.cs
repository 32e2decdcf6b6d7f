/*
 * Shows a message on the attached Text for a set number of unscaled seconds. Any code can post the
 * message through the static ShowInfo, and LateUpdate counts it down.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugInfo : MonoBehaviour
{
    private static float ShowTime;
    private static string InfoText = string.Empty;

    private Text text;

    private void OnEnable()
    {
        // Resetting to 0 drops any message posted before this component was enabled.
        ShowTime = 0;
        this.text = this.GetComponent<Text>();
        this.text.enabled = false;
    }

    private void LateUpdate()
    {
        if (ShowTime > 0)
        {
            ShowTime -= Time.unscaledDeltaTime;
            // A ShowTime of exactly 0 means idle. A newer ShowInfo call replaces the text and
            // restarts the timer on the next frame, because the text is rewritten every frame
            // while time remains.
            if (ShowTime < 0)
            {
                this.text.enabled = false;
            }
            else
            {
                this.text.text = InfoText;
                this.text.enabled = true;
            }
        }
    }

    public static void ShowInfo(string info, float showTime = 5)
    {
        ShowTime = showTime;
        InfoText = info;
    }
}
