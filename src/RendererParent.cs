/*
 * Disables one assigned child Renderer on request; nothing here enables it again.
 */
using UnityEngine;

public class RendererParent : MonoBehaviour
{
	public Renderer childRenderer;


	public void HideChild()
	{
		childRenderer.enabled = false;
	}
}
