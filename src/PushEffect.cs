/*
 * Plays a one-second expanding pulse on its own material copy, scaling the object up while fading
 * the shader intensity, then destroys itself.
 */
using UnityEngine;

public class PushEffect : MonoBehaviour {

	private const string Intensity = "_ImpactIntensity";

	private float t = 0.0f;

	private Material mat;

	private int intensityHash;

	private Vector3 startScale = new Vector3(0.3f, 0.3f, 0.3f);
	private Vector3 endScale = new Vector3(20,20,20);
	private float scaleSpeed = 1f;

	void OnEnable()
	{
		Renderer renderer = GetComponentInChildren<Renderer>();
		mat = new Material( renderer.sharedMaterial );
		renderer.sharedMaterial = mat;

		intensityHash = Shader.PropertyToID(Intensity);

		mat.SetFloat(intensityHash, 0.0f);
	}

	void OnDestroy()
	{
		DestroyImmediate(mat);
	}

	// Update is called once per frame
	void Update ()
	{
		t += Time.deltaTime * scaleSpeed;

		if(t > 1) 
		{
			GameObject.Destroy(gameObject);
			return;
		}

		// Grow this effect over its lifetime
		transform.localScale = Vector3.Lerp(startScale, endScale, t * t);

		// Falls from 1.5 to 0; at t = 0.5 it is 0.375.
		mat.SetFloat(intensityHash, Mathf.Pow(1.0f - t, 2.0f) * 1.5f);
	}
}
