/*
 * Hide destroys every GameObject under the dropdown that has a Canvas, including the dropdown's
 * own object if it carries one. HideAllDropdowns calls Hide on each active DropdownFixer under a
 * given transform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DropdownFixer : MonoBehaviour
{
	private Dropdown dropdown;
	
    private void OnEnable ()
    {
		// Cached on enable; if no Dropdown is present, Hide does nothing.
		this.dropdown = this.GetComponent<Dropdown>();
    }
	
	public void Hide()
	{
		if (this.dropdown)
		{
			Canvas[] canvases = this.dropdown.GetComponentsInChildren<Canvas>();
			for (int i = 0; i < canvases.Length; ++i)
			{
				if (canvases[i])
				{
					UnityEngine.Object.Destroy(canvases[i].gameObject);
				}
			}
		}
	}
	
	public static void HideAllDropdowns(Transform parentTransform)
	{
		// GetComponentsInChildren without an argument skips inactive objects and includes the
		// parent itself.
		DropdownFixer[] fixers = parentTransform.GetComponentsInChildren<DropdownFixer>();
		for (int i = 0; i < fixers.Length; ++i)
		{
			if (fixers[i])
			{
				fixers[i].Hide();
			}
		}
	}
}
