/*
 * A two-entry GraphicsMenuButton for windowed (0) and fullscreen (1) mode. Init builds its own
 * option from Screen.fullScreen instead of asking GraphicsManager. Applying passes the change to
 * the linked resolution button rather than writing a quality level.
 */
using UnityEngine;

public class GraphicsMenuButtonFullscreen : GraphicsMenuButton
{
    public GraphicsMenuButtonResolution resolutionButton;

	public override void Init()
    {
        graphicsOptionsIndex = Screen.fullScreen ? 1 : 0;
        appliedGraphicsOptionsIndex = graphicsOptionsIndex;

        graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption();
        graphicsMenuOption.qualityLevels = new int[2];
        graphicsMenuOption.qualityLevels[0] = 0;
        graphicsMenuOption.qualityLevels[1] = 1;

        graphicsMenuOption.qualityLevelName = new string[2];
        graphicsMenuOption.qualityLevelName[0] = "WINDOWED";
        graphicsMenuOption.qualityLevelName[1] = "FULLSCREEN";

        buttonText.text = graphicsMenuOption.qualityLevelName[graphicsOptionsIndex];

        SetLeftRightButtonStates();
    }

    public override void ChangesApplied()
    {
        optionChanged = false;

        // resolutionButton must be assigned, since it applies resolution and fullscreen mode
        // together.
        if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
        {
            resolutionButton.ApplyResolutionAndFullscreen();
        }

        appliedGraphicsOptionsIndex = graphicsOptionsIndex;

        buttonText.color = NormalTextColour;

        SetLeftRightButtonStates();
    }
}
