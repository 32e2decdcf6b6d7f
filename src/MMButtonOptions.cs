using UnityEngine;

/// <summary>
/// A microfiche menu button. Hovering highlights it; a click sends its message to the target and
/// disables the button until the next frame.
/// </summary>
public class MMButtonOptions : MonoBehaviour
{
    public enum Highlight
    {
        None,
        Options,
        Exit,
        Prev,
        Next,
        Play
    }

    private const int ButtonStateNormal = 0;
    private const int ButtonStateHighlighted = 1;
    private const int ButtonStatePressed = 2;

    public Highlight highlight;
    public MicroficheHighlighting highlighting;

    public GameObject target;
    public string message;

    private MicroficheButton button;

    void Awake()
    {
        button = GetComponent<MicroficheButton>();

        if (!highlighting)
        {
            highlighting = FindObjectOfType<MicroficheHighlighting>();
        }
    }

    void OnEnable()
    {
        SetButtonState(ButtonStateNormal);
    }

    /// <summary>
    /// Sent every frame while the pointer is over the button, which keeps the glow pulsing.
    /// </summary>
    void OnMouseOver()
    {
        if (!enabled)
        {
            return;
        }

        switch (highlight)
        {
        case Highlight.Options:
            highlighting.HighlightOptions();
            break;
        case Highlight.Exit:
            highlighting.HighlightExit();
            break;
        case Highlight.Prev:
            highlighting.HighlightPrev();
            break;
        case Highlight.Next:
            highlighting.HighlightNext();
            break;
        case Highlight.Play:
            highlighting.HighlightPlay();
            break;
        default:
            highlighting.DeHighlightAll();
            break;
        }

        // Set after the highlight call, which clears it.
        MicroficheHighlighting.highlightedButton = this;

        SetButtonState(ButtonStateHighlighted);
    }

    void OnMouseExit()
    {
        if (MicroficheHighlighting.highlightedButton == this)
        {
            highlighting.DeHighlightAll();
        }

        SetButtonState(ButtonStateNormal);
    }

    /// <summary>
    /// Messages reach disabled scripts too, so the enabled check is what stops a second click
    /// before MicroficheHighlighting enables the button again.
    /// </summary>
    void OnMouseDown()
    {
        if (!enabled)
        {
            return;
        }

        enabled = false;
        SetButtonState(ButtonStatePressed);
        highlighting.ReEnableButton(this);

        if (target)
        {
            target.SendMessage(message);
        }
    }

    private void SetButtonState(int buttonState)
    {
        if (button)
        {
            button.SetButtonState(buttonState);
        }
    }
}
