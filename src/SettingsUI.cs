/*
 * Base for settings screens: a static flag shared by all of them is set on enable and cleared on
 * destroy or close, and firstSelectedItem tells openers what to focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour
{
	public static bool SettingsShowing;

	protected virtual void OnEnable ()
	{
		SettingsShowing = true;
	}

	protected virtual void OnDestroy ()
	{
		SettingsShowing = false;
	}

	public virtual void CloseSettings ()
	{
		Destroy (gameObject);
		SettingsShowing = false;
	}

	public GameObject firstSelectedItem;
}
