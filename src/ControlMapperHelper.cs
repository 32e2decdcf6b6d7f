/*
 * Keeps at most one control-mapper UI alive: ShowControlMapper spawns it from the prefab on the
 * registered helper, and HideControlMapper destroys it. The helper destroys it itself once the
 * mapper reports it is closed, or when the screen resolution changes. The static Instance must be
 * set by Awake before ShowControlMapper can run.
 */
using Rewired.UI;
using Rewired.UI.ControlMapper;
using UnityEngine;

public class ControlMapperHelper : MonoBehaviour
{
	private const string playerPrefsBaseKey = "PTTRInput";
	
    public GameObject controlMapperPrefab;

    private static Rewired.UI.ControlMapper.ControlMapper controlMapperInstance;
    private static ControlMapperHelper Instance;

    private void Awake()
    {
		Instance = this;
		GraphicsManager.RegisterResolutionChangedCallback(ResolutionChanged);  
    }

    private void OnEnable()
    {
		Instance = this;
    }

    private void LateUpdate()
    {
		// Once the mapper closes itself, its object is destroyed here, so IsControlMapperOpen
		// returns false from the next frame on.
		if (controlMapperInstance && !controlMapperInstance.isOpen)
		{
			HideControlMapper();
		}
    }

    private static void ResolutionChanged(int width, int height)
    {
		HideControlMapper();
    }

	public static bool IsControlMapperOpen()
	{
		return controlMapperInstance != null;
	}
	
	public static void ShowControlMapper()
    {
		// Hiding first means a second Show replaces the old mapper and never leaves two.
		HideControlMapper();
        controlMapperInstance = Instantiate<GameObject>(Instance.controlMapperPrefab).GetComponent<Rewired.UI.ControlMapper.ControlMapper>();
    }

    public static bool HideControlMapper()
    {
		bool hidden = false;
        // This is Unity's object truth test, so a mapper already destroyed elsewhere counts as
        // absent and nothing is destroyed twice.
        if (controlMapperInstance)
		{
			GameObject.Destroy(controlMapperInstance.gameObject);
			controlMapperInstance = null;
			hidden = true;
		}
		return hidden;
    }
}
