/*
 * Enables the crosshair text while the main player is sniping or the permanent-crosshair setting
 * is on, and changes it only on transitions tracked by shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairUI : MonoBehaviour
{
	public Text crosshair;
	bool shown = false;
	void Update ()
	{
        // The player check stops a missing main player from throwing; the crosshair is then driven
        // by the permanent setting alone.
        bool showCrossHair = EntityManager.MainPlayer && EntityManager.MainPlayer.sniping;
		bool permanentCrosshair = InputSystem.PermanentCrosshair;
		if (!shown)
		{
			if (showCrossHair || permanentCrosshair)
			{
				crosshair.enabled = true;
				shown = true;
			}
		}
		if (shown)
		{
			if (!showCrossHair && !permanentCrosshair)
			{
			    crosshair.enabled = false;
				shown = false;
			}
		}
	}
}
