/*
 * On each enable, picks one material at random and sets it as the shared material of every listed
 * renderer, so they all match.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour {

	public Renderer[] renderers;
	public Material[] materialOptions;

	void OnEnable()
	{
		Material material = materialOptions[Random.Range(0, materialOptions.Length)];
		int numRenderers = renderers.Length;
		for (int i = 0; i < numRenderers; i++)
		{
			renderers[i].sharedMaterial = material;
		}
	}

	[ContextMenu("Find Child Renderers")]
	void GetChildRenderers()
	{
		// Also includes a renderer on this object itself.
		renderers = GetComponentsInChildren<Renderer>();
	}
}
