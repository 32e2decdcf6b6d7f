/*
 * Shows one graphics setting as a left/right selector over a list of quality levels, and keeps a
 * pending index apart from the index last applied. Init reads the live quality through
 * GraphicsManager. IncrementOption and DecrementOption clamp, NextOption wraps and SetOption
 * jumps, and all of them go through SetGraphicsOption, which recolours the text, tells the owning
 * GraphicsOptionsMenu when the selection moves between changed and unchanged, and refreshes the
 * arrows. ChangesApplied writes the pending level and ChangesCancelled drops it. The two
 * non-serialized fields must be assigned in code before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenuButton : MonoBehaviour
{
    /// <summary>
    /// Receives OptionChanged, OptionUnchanged and ChangeMade from SetGraphicsOption without a null
    /// check, so it must be set before any step.
    /// </summary>
    [System.NonSerialized]
    public GraphicsOptionsMenu graphicsOptionsMenu;

    public Text buttonText;

    public Button buttonLeft;

    public Button buttonRight;

    protected static Color NormalTextColour  = Color.white;
    protected static Color ChangedTextColour = Color.cyan;

    /// <summary>
    /// Pending choice, stored as an index into the parallel arrays qualityLevels and
    /// qualityLevelName rather than as a quality value.
    /// </summary>
    public int graphicsOptionsIndex;

    protected int appliedGraphicsOptionsIndex;

    [System.NonSerialized]
    public GraphicsOptionsMenu.GraphicsMenuOption graphicsMenuOption;

    /// <summary>
    /// True once the menu has been sent OptionChanged, so that call goes out only on entering the
    /// changed state.
    /// </summary>
    protected bool optionChanged;

    public virtual void Init()
    {
        // With no option, or a negative graphicsOption, nothing is looked up and only the arrows
        // are refreshed.
        if (graphicsMenuOption != null && graphicsMenuOption.graphicsOption >= 0)
        {
            int currentQuality = GraphicsManager.GetGraphicsOptionQuality(graphicsMenuOption.graphicsOption);

            int numQualities = graphicsMenuOption.qualityLevels.Length;

            bool found = false;

            // Maps the live quality value to its position. For example, qualityLevels {0, 2, 4}
            // with current quality 2 sets both indexes to 1 and shows qualityLevelName[1].
            for (int i = 0; i < numQualities; ++i)
            {
                if (graphicsMenuOption.qualityLevels[i] == currentQuality)
                {
                    appliedGraphicsOptionsIndex = i;
                    graphicsOptionsIndex = appliedGraphicsOptionsIndex;
                    buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Debug.LogError("GraphicsMenuButton.Init did not find quality");
            }
        }

        SetLeftRightButtonStates();
    }

    public virtual bool IsChanged()
    {
        return (appliedGraphicsOptionsIndex != graphicsOptionsIndex);
    }

    public virtual void IncrementOption()
    {
        graphicsOptionsIndex++;

        if (graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
        {
            graphicsOptionsIndex = graphicsMenuOption.qualityLevels.Length - 1;
        }

        SetGraphicsOption();
    }

    public virtual void DecrementOption()
    {
        graphicsOptionsIndex--;

        if (graphicsOptionsIndex < 0)
        {
            graphicsOptionsIndex = 0;
        }

        SetGraphicsOption();
    }

    public virtual void NextOption()
    {
        graphicsOptionsIndex++;

        // Wraps instead of clamping: with three levels, index 2 steps to 0.
        if (graphicsOptionsIndex >= graphicsMenuOption.qualityLevels.Length)
        {
            graphicsOptionsIndex = 0;
        }

        SetGraphicsOption();
    }

    /// <summary>
    /// The index is used directly to read qualityLevelName, so it must lie within the arrays.
    /// Passing true keeps ChangeMade from being sent.
    /// </summary>
    public virtual void SetOption(int index)
    {
        graphicsOptionsIndex = index;

        SetGraphicsOption(true);
    }

    public virtual void SetGraphicsOption(bool ignoreChange = false)
    {
        // Example: with applied 1, moving to pending 2 sends OptionChanged and turns the text
        // cyan, and stepping back to 1 sends OptionUnchanged and restores white. Further steps
        // while already changed send nothing.
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            if (!optionChanged)
            {
                graphicsOptionsMenu.OptionChanged();
            }

            optionChanged = true;
            buttonText.color = ChangedTextColour;
        }
        else
        {
            if (optionChanged)
            {
                graphicsOptionsMenu.OptionUnchanged();
                optionChanged = false;
                buttonText.color = NormalTextColour;
            }
        }

        // ChangeMade goes out on every step, including one that lands back on the applied index.
        if (!ignoreChange)
        {
            graphicsOptionsMenu.ChangeMade();
        }
        
        buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];

        SetLeftRightButtonStates();
    }

    protected virtual void SetLeftRightButtonStates()
    {
        // Arrows are disabled and dimmed to alpha 0.25 at either end, and each arrow needs a
        // CanvasGroup. With no option set, the right arrow stays enabled.
        if (graphicsOptionsIndex <= 0)
        {
            buttonLeft.interactable = false;
            buttonLeft.GetComponent<CanvasGroup>().alpha = 0.25f;
        }
        else
        {
            buttonLeft.interactable = true;
            buttonLeft.GetComponent<CanvasGroup>().alpha = 1.0f;
        }

        if (graphicsMenuOption != null && graphicsOptionsIndex >= (graphicsMenuOption.qualityLevels.Length - 1))
        {
            buttonRight.interactable = false;
            buttonRight.GetComponent<CanvasGroup>().alpha = 0.25f;
        }
        else
        {
            buttonRight.interactable = true;
            buttonRight.GetComponent<CanvasGroup>().alpha = 1.0f;
        }
    }

    public virtual void ChangesApplied()
    {
        optionChanged = false;

        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            // Only a changed index reaches GraphicsManager, and in that case dynamic optimisation
            // is switched off before the new level is written.
            if (graphicsMenuOption != null)
            {
                GraphicsManager.SetDynamicOptimisation(false);

                GraphicsManager.SetGraphicsOptionQuality(
                    graphicsMenuOption.graphicsOption,
                    graphicsMenuOption.qualityLevels[graphicsOptionsIndex]);
            }
        }

        appliedGraphicsOptionsIndex = graphicsOptionsIndex;

        buttonText.color = NormalTextColour;

        SetLeftRightButtonStates();
    }

    /// <summary>
    /// Puts the pending index back to the applied one. Nothing is written and the menu is not
    /// notified.
    /// </summary>
    public virtual void ChangesCancelled()
    {
        graphicsOptionsIndex = appliedGraphicsOptionsIndex;
        optionChanged = false;

        buttonText.color = NormalTextColour;

        if (graphicsMenuOption != null)
        {
            buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];
        }

        SetLeftRightButtonStates();
    }
}
