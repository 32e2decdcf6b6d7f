/*
 * Collects named constants for enemy animation: four animator layer numbers and the name strings
 * for idles, walking and running, attacks, hit reactions, pickups, seated poses and instrument
 * loops. Many actions come as right- and left-handed pairs, the left name usually adding a _left
 * suffix to the right one.
 */
using UnityEngine;
using UnityEngine.Analytics;
using Rewired;

public class EnemyAnimator : MonoBehaviour
{
	// Animation layers
	private const int AnimationLayerCombat          = 0;
	private const int AnimationLayerImpact          = 1;
	private const int AnimationLayerNonCombat       = 2;
	private const int AnimationLayerNonCombatAdditive    = 3;
	
	// Main idle
	private const string AnimationIdleUnarmed               = "unarmed_idle";
	private const string AnimationIdleArmedRight            = "armed_idle";
	private const string AnimationIdleArmedLeft             = "armed_idle_left";
	
	// Weapon idles
	private const string AnimationIdleTwoHandedThin         = "two_handed_thin_idle";
	private const string AnimationIdleTwoHandedThick        = "two_handed_thick_idle";
	
	// Walking - Run
	private const string AnimationWalk                      = "walk";
	private const string AnimationRun                       = "run";
	
	// Attack
	private const string AnimationAttackUnarmedRight        = "unarmed_attack";
	private const string AnimationAttackUnarmedLeft         = "unarmed_attack_left";
	
	// Thin Weapon Attacks
	private const string AnimationAttackTwoHandedThin1      = "two_handed_thin_attack_overhead";
	private const string AnimationAttackTwoHandedThin2      = "two_handed_thin_attack_swipe";
	
	// Thick Weapon Attacks
	private const string AnimationAttackTwoHandedThick1      = "two_handed_thick_attack_overhead";
	private const string AnimationAttackTwoHandedThick2      = "two_handed_thick_attack_swipe";

	private const string AnimationAttackThrowRight				= "throw";
	private const string AnimationAttackThrowLeft				= "throw_left";
	
	// Impact
	private const string AnimationImpactHeadFront           = "head_impact_front_quick";
	private const string AnimationImpactHeadBack            = "head_impact_back_quick";
	private const string AnimationImpactHeadRight           = "head_impact_right_quick";
	private const string AnimationImpactHeadLeft            = "head_impact_left_quick";

	private const string AnimationImpactBodyFront           = "body_impact_front_quick";
	private const string AnimationImpactBodyBack            = "body_impact_back_quick";
	private const string AnimationImpactBodyRight           = "body_impact_right_quick";
	private const string AnimationImpactBodyLeft            = "body_impact_left_quick";
	
	/// <summary>
	/// Face clutches and arm-cut reactions form a separate set of hurt responses, and the arm-cut
	/// ones are split by side.
	/// </summary>
	private const string AnimationOneHandFaceClutch = "one_hand_face_clutch";
	private const string AnimationTwoHandFaceClutch = "two_hand_face_clutch";
	private const string AnimationArmCutReactionRight = "arc_cut_reaction_right";
	private const string AnimationArmCutReactionLeft = "arc_cut_reaction_left";
	
	// Non combat animation
	private const string AnimationPickupLowRight			= "pick_up_low";
	private const string AnimationPickupMiddleRight			= "pick_up_middle";
	private const string AnimationPickupHighRight			= "pick_up_high";
	
	private const string AnimationPickupLowLeft				= "pick_up_low_left";
	private const string AnimationPickupMiddleLeft			= "pick_up_middle_left";
	private const string AnimationPickupHighLeft			= "pick_up_high_left";
	
	// Immobitle Non Combat
	private const string AnimationNCSittingCouch			= "sitting_couch";
	private const string AnimationNCStandupCouch			= "standup_couch";
	private const string AnimationNCSittingStool			= "sitting_stool";
	private const string AnimationNCStandupStool			= "standup_stool";
	
	// Specialized Idle
	private const string AnimationNCGuitar					= "guitar";
	private const string AnimationNCDrums					= "drums";
}
