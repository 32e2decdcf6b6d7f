/*
 * Holds the project's layer names as constants and resolves them once into bitmasks and layer
 * indices, so physics queries and layer assignments can use cached numbers instead of looking up
 * names each time. Every member is static and is computed when the class is first used.
 */
using Rewired;
using UnityEngine;

public class LayerManager {

	/// <summary>
	/// Each name must match a layer defined in the project's layer settings for the lookups below
	/// to find it.
	/// </summary>
	public const string Default 					= "Default";
	public const string UnusedWeapon 				= "UnusedWeapon";
	public const string UnusedWeaponNoCollide 		= "UnusedWeaponNoCollide";
	public const string StaticDefault 				= "StaticDefault";
	public const string Characters 					= "Characters";
	public const string EnemyCollide 				= "EnemyCollide";
	public const string PlayerWeapon 				= "PlayerWeapon";
	public const string HeldWeapon 					= "HeldWeapon";
	public const string EnemyWeapon 				= "EnemyWeapon";
	public const string EnvironmentOnly 			= "EnvironmentOnly";
	public const string VoxelWeapon 				= "VoxelWeapon";
	public const string VoxelObject 				= "VoxelObject";
	public const string VoxelObjectAnimating 		= "VoxelObjectAnimating";
	public const string VoxelOnly 					= "VoxelOnly";
	public const string VoxelObjectIgnoreOthers 	= "VoxelObjectIgnoreOthers";
	public const string WeaponHighlight 			= "WeaponHighlight";
	public const string Door 						= "Door";

	/// <summary>
	/// A mask has one bit per layer, as raycast and overlap queries expect; a layer at index 8
	/// gives mask 1 &lt;&lt; 8 = 256.
	/// </summary>
	public static int UnusedWeaponsMask 		= LayerMask.GetMask(UnusedWeapon);
	public static int StaticDefaultMask 		= LayerMask.GetMask(StaticDefault);
	public static int CharactersMask 			= LayerMask.GetMask(Characters);
	public static int EnemyCollideMask 			= LayerMask.GetMask(EnemyCollide);

	/// <summary>
	/// Layer indices are what GameObject.layer takes; NameToLayer returns -1 for a name the project
	/// does not define.
	/// </summary>
	public static int DefaultLayer 			= LayerMask.NameToLayer (Default);
	public static int UnusedWeaponLayer 		= LayerMask.NameToLayer (UnusedWeapon);
	public static int UnusedWeaponNoCollideLayer= LayerMask.NameToLayer (UnusedWeaponNoCollide);
	public static int CharactersLayer 			= LayerMask.NameToLayer (Characters);
	public static int PlayerWeaponLayer 		= LayerMask.NameToLayer (PlayerWeapon);
	public static int HeldWeaponLayer 			= LayerMask.NameToLayer (HeldWeapon);
	public static int EnemyWeaponLayer 			= LayerMask.NameToLayer (EnemyWeapon);
	public static int EnvironmentOnlyLayer 		= LayerMask.NameToLayer (EnvironmentOnly);
	public static int VoxelWeaponLayer 			= LayerMask.NameToLayer(VoxelWeapon);
	public static int VoxelObjectLayer 			= LayerMask.NameToLayer(VoxelObject);
	public static int VoxelObjectAnimatingLayer = LayerMask.NameToLayer(VoxelObjectAnimating);
	public static int VoxelOnlyLayer 			= LayerMask.NameToLayer(VoxelOnly);
	public static int VoxelObjectIgnoreOthersLayer = LayerMask.NameToLayer(VoxelObjectIgnoreOthers);
	public static int WeaponHighlightLayer 		= LayerMask.NameToLayer (WeaponHighlight);
	public static int DoorLayer 					= LayerMask.NameToLayer (Door);

}
