using UnityEngine;

/// <summary>
/// Drives the brightness of the reader screen's backlight. While auto is set the level eases to
/// autoLevel; otherwise it holds where it is.
/// </summary>
public class MicroficheBacklight : MonoBehaviour
{
    /// <summary>
    /// Emission added per backlight level, so level 6 lights the screen at 0.6 of its colour.
    /// </summary>
    private const float EmissionPerLevel = 0.1f;
    private const float LevelChangeSpeed = 10.0f;

    public Renderer screenRenderer;
    public Color backlightColour = Color.white;

    public bool auto = true;
    public int autoLevel = 6;

    private float level;
    private Material screenMaterial;

    void OnEnable()
    {
        // The screen gets its own copy of the material, as NeonLights does, so the shared asset
        // is never changed.
        screenMaterial = new Material(screenRenderer.sharedMaterial);
        screenRenderer.sharedMaterial = screenMaterial;
        screenMaterial.EnableKeyword("_EMISSION");

        level = autoLevel;
        ApplyLevel();
    }

    void OnDisable()
    {
        if (screenMaterial)
        {
            DestroyImmediate(screenMaterial);
        }
    }

    void Update()
    {
        if (auto)
        {
            level = Mathf.MoveTowards(level, autoLevel, LevelChangeSpeed * Time.deltaTime);
        }

        ApplyLevel();
    }

    private void ApplyLevel()
    {
        screenMaterial.SetColor("_EmissionColor", backlightColour * (level * EmissionPerLevel));
    }
}
