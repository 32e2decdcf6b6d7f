/*
 * Shows two help texts built from the current input bindings. controlText is contextual: kick,
 * drop and throw or pick up and press, power when charged, and a swing hint. It is rebuilt only
 * when Update sees the cached player state differ from the live state. controlText2 lists the
 * fixed attack, block and movement controls. It is fully shown while paused and during the first 8
 * seconds of a level, then fades out. The static ShowControlsHelp flag gates both texts, and
 * SetHelpVisibility saves it as a setting.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ControlsHelp : MonoBehaviour
{
    public const string ControlsHelpSetting = "ControlsHelp";

    private const string TextSwingDumbass = "HOLD ATTACK BUTTON TO SWING WEAPON";
    private const string TextThrow = " - THROW (HOLD TO CHARGE)";
    private const string TextDrop = " - DROP WEAPON";
    private const string TextPickUp = " - PICK UP WEAPON";
    private const string TextPressButton = " - PRESS BUTTON";
    private const string TextPower = " - USE POWER";
    private const string TextKick = " - KICK";
    private const string TextThrust = " (TAP) - THRUST";
    private const string TextSwing = " (HOLD) -  SWING";
    private const string TextBlock = " -  BLOCK";
    private const string TextJump = " -   JUMP";
    private const string TextCrouch = " - CROUCH";
    private const string TextRun = " -    RUN";
    private const string NewLine = "\n";
    private const string DPad = "DPAD";

    /// <summary>
    /// Seconds since the last swing after which the swing hint returns; the same test is used in
    /// Update and in SetControlsText.
    /// </summary>
    private const float ShowDumbassTextAfterNoSwingTime = 40f;

    private const float Text2StartShowTime = 8f;  // GameManager.LevelTime
    private const float Text2FadeTime = 1.5f;
    /// <summary>
    /// Precomputed so the fade multiplies: 1 / 1.5 ≈ 0.667.
    /// </summary>
    private const float Text2FadeTimeRecip = 1 / Text2FadeTime;

    public static bool ShowControlsHelp = false;

    /// <summary>
    /// Unscaled seconds the fade of controlText2 has run. It is reset to 0 while paused and during
    /// the level's opening window, so every unpause restarts the full fade.
    /// </summary>
    private float timeSincePaused;

    public Text controlText;
    public Text controlText2;

    private Color colour = new Color(1, 1, 1, 1);

    /// <summary>
    /// Cached copies of live state. SetControlsText builds its text from these, and Update compares
    /// them with the live values to decide when to rebuild.
    /// </summary>
    private bool powerAvailable;
    private bool playerHasWeapon;
    private bool wasPaused;
    private bool wasControllerFocused;
    private bool wasButtonHighlighted;
    private bool showingSwingHelp;

    private void OnEnable()
    {
		// The help flag gates controlText here, while controlText2 starts hidden until Update
		// decides it should show.
		controlText.enabled = ShowControlsHelp;
		controlText2.enabled = false;
        SetControlsText();
        SetControlsText2();
    }

    private IEnumerator Start()
    {
        // need to give loads of time to gui scaler
        int count = 0;
        // Waits at least 10 frames and keeps waiting while paused, so a level loaded into the
        // pause menu refreshes only after resuming.
        while (count < 10 || GameManager.Paused)
        {
            yield return null;
            ++count;
        }
        SetControlsText();
        SetControlsText2();

// need to give loads of time to gui scaler for sod's law, also delegation in code seems MASSIVELY bugged for the GUI scaler so it's purely luck as to whether this works
        count = 0;
        while (count < 50 || GameManager.Paused)
        {
            yield return null;
            ++count;
        }
        SetControlsText();
        SetControlsText2();
    }

    public static void SetHelpVisibility(bool show)
    {
        ControlsHelp.ShowControlsHelp = show;
        // Stored as 1 or 0 under the ControlsHelpSetting key.
        SettingsManager.SaveSetting(ControlsHelpSetting, ShowControlsHelp ? 1 : 0);
    }

    private void Update()
    {
        if (GameManager.Paused)
        {
			// Keeping this at 0 during the pause makes the fade of controlText2 start from full
			// opacity on resume.
			timeSincePaused = 0;
			wasPaused = true;
			if (!ShowControlsHelp)
			{
				if (controlText.enabled)
				{
					controlText.enabled = false;
				}
				if (controlText2.enabled)
				{
					controlText2.enabled = false;
				}
			}
			else
			{
				if (!controlText.enabled)
				{
					controlText.enabled = true;
				}
				if (!controlText2.enabled)
				{
					controlText2.enabled = true;
				}
				// While paused with help on, controlText2 is forced fully opaque whatever fade it
				// was in.
				colour.a = 1;
				controlText2.color = colour;
			}
		}
        else
        {
			if (ShowControlsHelp != controlText.enabled)
			{
				controlText.enabled = ShowControlsHelp;
			}
			if (ShowControlsHelp)
			{
				// These locals shadow the cached fields of the same names; the fields are written
				// only inside the first branch.
				bool playerHasWeapon = EntityManager.MainPlayer.HasWeapon();
				bool powerAvailable = (EntityManager.MainPlayer.power >= Player.ForcePushRequiredPower);
				if (powerAvailable != this.powerAvailable || playerHasWeapon != this.playerHasWeapon || wasButtonHighlighted != (EntityManager.HighlightedButton != null))
				{
					// The fields must be updated before SetControlsText, because it reads the
					// fields and not these locals.
					this.playerHasWeapon = playerHasWeapon;
					this.wasButtonHighlighted = EntityManager.HighlightedButton != null;
					this.powerAvailable = powerAvailable;
					SetControlsText();
				}
				else if (wasPaused || wasControllerFocused != InputSystem.ControllerFocused)
				{
					SetControlsText();
					SetControlsText2();
				}
				else if ((!showingSwingHelp && (WeaponAttack.timesSwung < 2 || WeaponAttack.timeSinceSwing > ShowDumbassTextAfterNoSwingTime)) ||
					     (showingSwingHelp && (WeaponAttack.timesSwung >= 2 && WeaponAttack.timeSinceSwing < ShowDumbassTextAfterNoSwingTime)))
				{
					SetControlsText();
				}
			}

			wasPaused = false;
            if (ShowControlsHelp)
            {
                // LevelTime is compared to the 8 s threshold, and timeSincePaused is reset so the
                // fade begins only after that window.
                if (GameManager.LevelTime < Text2StartShowTime)
                {
                    if (!controlText2.enabled)
                    {
                        controlText2.enabled = true;
                    }
					colour.a = 1;
					controlText2.color = colour;
					timeSincePaused = 0;
                }
                else
                {
					// Unscaled time keeps the fade running at the same speed under slowed or
					// paused time scale.
					timeSincePaused += Time.unscaledDeltaTime;
					if (timeSincePaused < Text2FadeTime)
				    {
				        if (!controlText2.enabled)
				        {
				            controlText2.enabled = true;
				        }
						// Quadratic fade: at timeSincePaused 0.75, t is 0.5 and alpha is 0.25. At
						// 1.5 s the text is disabled.
						float t = 1 - (timeSincePaused * Text2FadeTimeRecip);
						colour.a = t * t;
						controlText2.color = colour;
				    }
                    else
					{
						if (controlText2.enabled)
						{
							controlText2.enabled = false;
						}
					}
                }
            }
            else
            {
                if (controlText2.enabled)
                {
                    controlText2.enabled = false;
                }
            }
        }
    }

    private void SetControlsText()
    {
		// Recording focus here lets Update detect the next focus change.
		wasControllerFocused = InputSystem.ControllerFocused;
		
        StringBuilder sb = new StringBuilder();
        sb.Append(InputSystem.GetInputName(InputAction.Action).ToUpper());
        sb.Append(TextKick);
        sb.Append(NewLine);
        if (playerHasWeapon)
        {
            sb.Append(InputSystem.GetInputName(InputAction.Throw).ToUpper());
            sb.Append(TextDrop);
            sb.Append(NewLine);
            sb.Append(InputSystem.GetInputName(InputAction.ThrowHold).ToUpper());
            sb.Append(TextThrow);
        }
        else
        {
            sb.Append(InputSystem.GetInputName(InputAction.Pickup).ToUpper());
			if (EntityManager.HighlightedButton)
			{
				sb.Append(TextPressButton);
			}
			else
			{
				sb.Append(TextPickUp);
			}
        }
        if (powerAvailable)
        {
            sb.Append(NewLine);
            if (wasControllerFocused)
            {
                // With a controller focused, the power binding is shown as the literal DPAD
                // instead of a looked-up name.
                sb.Append(DPad);
            }
            else
            {
                sb.Append(InputSystem.GetInputName(InputAction.Power).ToUpper());
            }
            sb.Append(TextPower);
        }
		// Sets showingSwingHelp, which Update's third branch compares against the live swing
		// counters.
		if (WeaponAttack.timesSwung < 2 || WeaponAttack.timeSinceSwing > ShowDumbassTextAfterNoSwingTime)
		{
			showingSwingHelp = true;
			sb.Append(NewLine);
			sb.Append(TextSwingDumbass);
		}
		else
		{
			showingSwingHelp = false;
		}
        controlText.text = sb.ToString();
    }

    private void SetControlsText2()
    {
		wasControllerFocused = InputSystem.ControllerFocused;
		
		StringBuilder sb = new StringBuilder();
		// The attack binding is looked up once and written on two lines, because tap and hold on
		// the same input give thrust and swing.
		string attackInputName = InputSystem.GetInputName(InputAction.Attack).ToUpper();
        sb.Append(attackInputName);
        sb.Append(TextThrust);
        sb.Append(NewLine);
        sb.Append(attackInputName);
        sb.Append(TextSwing);
        sb.Append(NewLine);
        sb.Append(InputSystem.GetInputName(InputAction.BlockHold).ToUpper());
        sb.Append(TextBlock);
        sb.Append(NewLine);
        sb.Append(InputSystem.GetInputName(InputAction.Jump).ToUpper());
        sb.Append(TextJump);
        sb.Append(NewLine);
        sb.Append(InputSystem.GetInputName(InputAction.Crouch).ToUpper());
        sb.Append(TextCrouch);
        sb.Append(NewLine);
        sb.Append(InputSystem.GetInputName(InputAction.Run).ToUpper());
        sb.Append(TextRun);
        controlText2.text = sb.ToString();
    }
}
