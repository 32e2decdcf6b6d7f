/*
 * Fills the crosshair image in proportion to the main player's throw charge every frame. It fades
 * the image in while the charge is above zero and out once the charge is zero, with the alpha
 * capped at 0.45.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrowChargeCrosshair : MonoBehaviour
{
	private const float MaxAlpha = 0.45f;
	private const float CrosshairFadeSpeed = 4f;

	private Image crosshairImage;
	private float fadeAmount;
	private Color imageColour = new Color(1f, 1f, 1f, 0f);


	void OnEnable()
	{
		crosshairImage = GetComponent<Image>();
		fadeAmount = 0f;
		imageColour.a = 0f;
		crosshairImage.color = imageColour;
	}


	void LateUpdate()
	{
		Player player = EntityManager.MainPlayer;
		if (player)
		{
			float currentCharge = player.ThrowCharge();
			crosshairImage.fillAmount = currentCharge;

			if (currentCharge > 0f && fadeAmount < 1f)
			{
				// At 4 per second, a full fade in either direction takes 0.25 s.
				fadeAmount += Time.deltaTime * CrosshairFadeSpeed;
				if (fadeAmount > 1f)
				{
					fadeAmount = 1f;
				}

				imageColour.a = fadeAmount * MaxAlpha;
				crosshairImage.color = imageColour;
			}
			else if (currentCharge <= 0f && fadeAmount > 0f)
			{
				fadeAmount -= Time.deltaTime * CrosshairFadeSpeed;
				if (fadeAmount < 0f)
				{
					fadeAmount = 0f;
				}

				imageColour.a = fadeAmount * MaxAlpha;
				crosshairImage.color = imageColour;
			}
		}
		else
		{
			// This error is logged on every frame in which no main player exists.
			Debug.LogError("ThrowChargeCrosshair.LateUpdate: No Player found");
		}
	}
}
