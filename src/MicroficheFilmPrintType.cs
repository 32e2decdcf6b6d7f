/*
 * Drives two three-position selectors on the microfiche panel, print type and film type, each
 * shown as a row of LED renderers. Each press plays a click, cycles its index modulo 3 and
 * repaints the LEDs. Film type also swaps the article images between normal and inverted materials
 * and sets the backlight's auto level. A MicroficheBacklight on the same object must be found in
 * Start before SetFilmType runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class MicroficheFilmPrintType : MonoBehaviour
{
    private const string SmallButtonSound = "MenuSmallButton";

    public bool filmTypeAuto = true;

    public Renderer[] printTypeLEDs;
    public Renderer[] filmTypeLEDs;

    public RawImage[] articleImages;

    public Material ledOff;
    public Material ledOn;
    public Material ledOnAuto;

    public Material articleNormal;
    public Material articleInverted;

    private int printTypeIndex;
    private int filmTypeIndex;

    private MicroficheBacklight backlight;

    private void Start()
    {
        backlight = GetComponent<MicroficheBacklight>();

        SetLEDs();
    }

    public void SetPrintType()
    {
        JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

        // Cycles 0, 1, 2, then back to 0.
        printTypeIndex = (printTypeIndex + 1) % 3;

        SetLEDs();
    }

    public void SetFilmTypeToAuto()
    {
        // Resets to index 0 with no click and no backlight change, which leaves every article
        // image on the normal material.
        filmTypeIndex = 0;
        
        for (int a = 0; a < articleImages.Length; ++a)
        {
            articleImages[a].material = (filmTypeIndex == 1) ? articleInverted : articleNormal;
        }

        SetLEDs();
    }
    
    public void SetFilmType()
    {
        JALVIRIOSoundManager.PlayOneShot2D(SmallButtonSound, JALVIRIOMath.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);

        filmTypeIndex = (filmTypeIndex + 1) % 3;

        for (int a = 0; a < articleImages.Length; ++a)
        {
            articleImages[a].material = (filmTypeIndex == 1) ? articleInverted : articleNormal;
        }

        // Film index 1, the inverted one, sets autoLevel 1, and 0 or 2 set 6. Auto mode is
        // switched back on at every press.
        if (filmTypeIndex == 1)
        {
            backlight.autoLevel = 1;
        }
        else
        {
            backlight.autoLevel = 6;
        }

        backlight.auto = true;

        SetLEDs();
    }

    private void SetLEDs()
    {
        for (int a = 0; a < 3; ++a)
        {
            printTypeLEDs[a].sharedMaterial = printTypeIndex == a ? ledOn : ledOff;
        }

        // The third film LED shows ledOnAuto at index 0 and ledOn at index 2, so index 0 lights
        // two LEDs. Each LED array needs at least three entries.
        filmTypeLEDs[0].sharedMaterial = filmTypeIndex == 0 ? ledOn : ledOff;
        filmTypeLEDs[1].sharedMaterial = filmTypeIndex == 1 ? ledOn : ledOff;
        filmTypeLEDs[2].sharedMaterial = filmTypeIndex == 0 ? ledOnAuto : (filmTypeIndex == 2 ? ledOn : ledOff);
    }
}
