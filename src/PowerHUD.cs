using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The power meter: one segment image per step of the player's power (0 to 60), lit up to the
/// current power. While a power is running, the segments it uses are shown in the highlight
/// colour.
/// </summary>
public class PowerHUD : MonoBehaviour
{
    public static PowerHUD Instance = null;

    // Lowest segment first.
    public Image[] bits = new Image[0];

    public Color emptyColour = new Color(1f, 1f, 1f, 0.2f);
    public Color fullColour = Color.white;
    public Color highlightColour = Color.red;

    private int highlightFrom;
    private int highlightTo;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Marks the power from..to (power units, to exclusive) as used by the running power.
    /// </summary>
    public void HighlightBits(int from, int to)
    {
        highlightFrom = from;
        highlightTo = to;
    }

    void LateUpdate()
    {
        int numBits = bits.Length;
        if (numBits == 0)
        {
            return;
        }

        Player player = EntityManager.MainPlayer;
        float power = player ? player.power : 0f;
        bool usingPower = player && (player.raging || player.sniping);

        // The highlight lasts as long as the power it was set for.
        if (!usingPower)
        {
            highlightFrom = 0;
            highlightTo = 0;
        }

        float powerPerBit = Player.SniperRequiredPower / numBits;
        for (int i = 0; i < numBits; i++)
        {
            if (!bits[i])
            {
                continue;
            }

            float bitPower = i * powerPerBit;
            Color colour = emptyColour;
            if (bitPower < power)
            {
                colour = (bitPower >= highlightFrom && bitPower < highlightTo) ? highlightColour : fullColour;
            }
            bits[i].color = colour;
        }
    }
}
