using Rewired;
using UnityEngine;

/* StatsManager
 * 
 * Centralised place to track stats and counts for various game events
 * 
 * */

public class StatsManager {

	public static int CurrentLevelBerserks;
	public static int CurrentLevelSmites;
	public static int CurrentLevelWeaponsUsed;
	public static int CurrentLevelWeaponsBroken;
	public static int CurrentLevelShockwaves = 0;

	/// <summary>
	/// Call at the start of each level; every counter goes back to 0.
	/// </summary>
	public static void NewLevel() {

		CurrentLevelShockwaves = 0;
		CurrentLevelBerserks = 0;
		CurrentLevelSmites = 0;
		CurrentLevelWeaponsUsed = 0;
		CurrentLevelWeaponsBroken = 0;
	}


}
