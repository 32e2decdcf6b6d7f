/*
 * Fills a text readout with an early-access notice, chosen by GameManager.IsUserAuthorized, then
 * scrolls it in a loop: wait, scroll up until the overflow has shown, hold, then snap back.
 * screenHeight is the visible height, and Start replaces the inspector value with one that suits
 * each message.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheReadout : MonoBehaviour
{
    public Text  readoutText;
    /// <summary>
    /// timeAtStart counts the wait before scrolling and timeAtEnd the hold at the bottom. Both
    /// return to 0 on each reset.
    /// </summary>
    private float timeAtStart;
    private float timeAtEnd;
    public float screenHeight = 190.0f;
    public float screenSpeed = 1.0f;
    public float waitBeforeScrollSeconds = 3.0f;
    public float resetAfterSeconds = 3.0f;
    private float initialYOffset = -5.0f;

    private void Start()
    {
        if (GameManager.IsUserAuthorized())
        {
            readoutText.text =
                string.Format(
                    "Early Access Version {0}\n" +
                    "-----\n" +
                    "Expect issues. Many improvements, " +
                    "new levels and content to come.\n\n" +
                    "Please post any issues and suggestions on the Steam community forum.\n\n",
                    PaintTheTownRed.EarlyAccessVersionNumber);
            // Marks the Text dirty so it rebuilds with the new string, which the preferredHeight
            // read in Update depends on.
            readoutText.SetAllDirty();
            screenHeight = 200.0f;
        }
        else
        {
            readoutText.text =
                string.Format(
                    "Early Access Version {0}\n" +
                    "-----\n" +
                    "Expect issues. Many improvements, " +
                    "new levels and content to come.\n\n" +
                    "No authorised Steam user detected. If you pirated this, please consider purchasing so we can continue to add more content and features.",
                    PaintTheTownRed.EarlyAccessVersionNumber);
            readoutText.SetAllDirty();
            screenHeight = 230.0f;
        }

    }

    private void Update()
    {
        if (timeAtStart > waitBeforeScrollSeconds)
        {
            // Scroll target is the text's overflow past the visible height. For example,
            // preferredHeight 260 with screenHeight 200 gives yEnd = -5 + 60 = 55. Text that fits
            // gives yEnd = -5, so the loop goes straight to the hold.
            float yEnd = initialYOffset + Mathf.Max(0.0f, readoutText.preferredHeight - screenHeight);
            Vector2 anchoredPos = readoutText.rectTransform.anchoredPosition;
            if (anchoredPos.y < yEnd)
            {
                timeAtEnd = 0.0f;

                anchoredPos.y += Time.deltaTime * screenSpeed;

                if (anchoredPos.y > yEnd)
                {
                    anchoredPos.y = yEnd;
                }
            }
            else
            {
                // After resetAfterSeconds at the end, the text jumps back to initialYOffset and
                // the wait starts over.
                timeAtEnd += Time.deltaTime;

                if (timeAtEnd >= resetAfterSeconds)
                {
                    timeAtStart = 0.0f;
                    timeAtEnd = 0.0f;
                    anchoredPos.y = initialYOffset;
                }
            }

            readoutText.rectTransform.anchoredPosition = anchoredPos;
        }
        else
        {
            timeAtStart += Time.deltaTime;
        }
    }
}
