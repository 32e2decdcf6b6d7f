/*
 * Base for tick-box option buttons: holds the tick image and a press hook that does nothing until
 * overridden.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuToggleButton : MonoBehaviour
{
	public Image tickImage;

	public virtual void ButtonPressed ()
	{
	}
}
