/*
 * Holds per-level enemy material sets and the berserk blend amount, reachable through a static
 * Instance that is set in Awake and cleared on destroy.
 */
using UnityEngine;

public class LevelSetup : MonoBehaviour
{
	public Enemy.HeadMaterialGroup[] randomHeadMaterials;
	public Enemy.BodyMaterialGroup[] randomBodyMaterials;

	public bool overrideEnemyMaterials = true;
	public float BerserkBlendAmount = 1.0f;

	public static LevelSetup Instance = null;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}
}
