/*
 * Gives static access to the last awakened instance. AddUI spawns the prefab into uiInstance, and
 * RemoveUI destroys it. Both calls need Awake to have run.
 */
using System;
using UnityEngine;

public class GameplayUIFix : MonoBehaviour
{
	public GameObject uiPrefab;
	
	public GameObject uiInstance;
	
	public static GameplayUIFix Instance;

	private void Awake()
	{
		Instance = this;
	}
	
	public static void RemoveUI()
	{
		if (Instance.uiInstance)
		{
			UnityEngine.Object.Destroy(Instance.uiInstance);
		}
	}
	
	public static void AddUI()
	{
		Instance.uiInstance = Instantiate<GameObject>(Instance.uiPrefab);
	}
}
