/*
 * Highlights one of five microfiche controls (options, exit, prev, next, play) by swapping a
 * highlight material onto a shared renderer, enabling that control's highlight renderer and
 * setting the material's emission to a colour that Update pulses between two tones. Every
 * Highlight call first runs DeHighlightAll, so at most one highlight renderer is enabled at a
 * time. The materials are per-instance copies made on the first enable and destroyed in OnDestroy.
 * The static highlightedButton is shared by all instances and cleared on enable and on every
 * dehighlight. ReEnableButton re-enables a button one frame later.
 */
using System.Collections;
using UnityEngine;

public class MicroficheHighlighting : MonoBehaviour
{
    public Renderer          optionExitRenderer;
    /// <summary>
    /// Slot in optionExitRenderer's material array that the options and exit materials replace, so
    /// that renderer needs at least two materials.
    /// </summary>
    private int              optionExitMaterialIndex = 1;
    public Material          optionsHighlightedMaterial;
    public Material          exitHighlightedMaterial;
    public Renderer          optionsHighlightRenderer;
    public Renderer          exitHighlightRenderer;
    public Renderer          prevHighlightRenderer;
    public Renderer          nextHighlightRenderer;
    public Renderer          playHighlightRenderer;
    public Renderer          prevNextPlayRenderer;
    public Material          prevHighlightedMaterial;
    public Material          nextHighlightedMaterial;
    public Material          playHighlightedMaterial;
    private Color            highlightColourLerped;
    /// <summary>
    /// Static, so shared by all instances; this class only ever sets it back to null.
    /// </summary>
    public static MMButtonOptions highlightedButton = null;
    private bool             createdMaterials;

    static private Color highlightColour  = new Color(1.0f, 0.682f, 0.0f, 1);
    static private Color highlightColour2 = new Color(0.5f, 0.341f, 0.0f, 1);
    static private Color blackColour = new Color(0, 0, 0, 1);

    private static int EmissiveColourID;

    private void OnEnable()
    {
        highlightedButton = null;

        // Copies the assigned materials once so emission changes never alter the shared assets;
        // they are freed in OnDestroy.
        if (!createdMaterials)
        {
            optionsHighlightedMaterial = new Material(optionsHighlightedMaterial);
            exitHighlightedMaterial = new Material(exitHighlightedMaterial);
            prevHighlightedMaterial = new Material(prevHighlightedMaterial);
            nextHighlightedMaterial = new Material(nextHighlightedMaterial);
            playHighlightedMaterial = new Material(playHighlightedMaterial);
        }
        
        optionsHighlightedMaterial.EnableKeyword("_EMISSION");
        exitHighlightedMaterial.EnableKeyword("_EMISSION");
        prevHighlightedMaterial.EnableKeyword("_EMISSION");
        nextHighlightedMaterial.EnableKeyword("_EMISSION");
        playHighlightedMaterial.EnableKeyword("_EMISSION");

        // A later enable after a disable keeps this set, which OnDestroy frees.
        createdMaterials = true;

        // Looked up again on each enable; it is static and shared by all instances.
        EmissiveColourID = Shader.PropertyToID("_EmissionColor");

        DeHighlightAll();
    }

    private void OnDestroy()
    {
        if (createdMaterials)
        {
            createdMaterials = false;
            DestroyImmediate(optionsHighlightedMaterial);
            DestroyImmediate(exitHighlightedMaterial);
            DestroyImmediate(prevHighlightedMaterial);
            DestroyImmediate(nextHighlightedMaterial);
            DestroyImmediate(playHighlightedMaterial);
        }
    }

    public void HighlightOptions()
    {
        DeHighlightAll();

        // sharedMaterials hands back a copy of the array, so the slot is changed on that copy and
        // the whole array assigned back.
        Material[] materials = optionExitRenderer.sharedMaterials;
        materials[optionExitMaterialIndex] = optionsHighlightedMaterial;
        optionExitRenderer.sharedMaterials = materials;
        
        optionsHighlightRenderer.enabled = true;

        // Uses the colour from the most recent Update, written once; the material keeps it until
        // another Highlight call, so it does not keep pulsing by itself.
        optionsHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
    }

    public void HighlightExit()
    {
        DeHighlightAll();

        Material[] materials = optionExitRenderer.sharedMaterials;
        materials[optionExitMaterialIndex] = exitHighlightedMaterial;
        optionExitRenderer.sharedMaterials = materials;
        
        exitHighlightRenderer.enabled = true;

        exitHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
    }

    public void HighlightPrev()
    {
        DeHighlightAll();

        // Prev, next and play share one renderer and replace its single material, unlike options
        // and exit, which replace one slot.
        prevNextPlayRenderer.sharedMaterial = prevHighlightedMaterial;

        prevHighlightRenderer.enabled = true;

        prevHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
    }

    public void HighlightNext()
    {
        DeHighlightAll();

        prevNextPlayRenderer.sharedMaterial = nextHighlightedMaterial;

        nextHighlightRenderer.enabled = true;

        nextHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
    }

    public void HighlightPlay()
    {
        DeHighlightAll();

        prevNextPlayRenderer.sharedMaterial = playHighlightedMaterial;

        playHighlightRenderer.enabled = true;

        playHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
    }

    public void DeHighlightAll()
    {
        highlightedButton = null;

        optionsHighlightRenderer.enabled = false;
        exitHighlightRenderer.enabled = false;
        prevHighlightRenderer.enabled = false;
        nextHighlightRenderer.enabled = false;
        playHighlightRenderer.enabled = false;

        // All five emissions go to black, so a highlight material left on a shared renderer stops
        // glowing.
        optionsHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
        exitHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
        prevHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
        nextHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
        playHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
    }

    private void Update()
    {
        // PingPong(Time.time * 0.4, 1) runs 0 to 1 and back every 5 seconds, so the colour takes
        // 2.5 s to cross between the two tones.
        highlightColourLerped = Color.Lerp(highlightColour, highlightColour2, Mathf.PingPong(Time.time * 0.4f, 1.0f));
    }

    public void ReEnableButton(MMButtonOptions button)
    {
        StartCoroutine(ReEnableButtonRoutine(button));
    }

    private IEnumerator ReEnableButtonRoutine(MMButtonOptions button)
    {
        // Waits one frame before the button is enabled again.
        yield return null;
        button.enabled = true;
    }
}
