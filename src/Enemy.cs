/*
 * Drives one enemy character: OnEnable applies optional shared instance settings, picks head and
 * body materials, moves the NavMeshAgent onto a separate helper object, and registers with the
 * character, time-scale and LOD managers. Start is a coroutine that sets up the combat or
 * non-combat pose. While everyone is angry, it then chooses every 1–1.2 s between a target to
 * chase, a claimed weapon to fetch or a random wander point, and feeds the choice to
 * SetDestination. Update runs the per-frame combat work: weapon-search rolls, off-mesh-link jumps,
 * range checks that start the DoAttack coroutine, and agent speed and Animator updates. LateUpdate
 * copies the agent's simulated pose onto the body and turns zero health into Kill. Damage,
 * Knockdown, ArmCutReaction and Kill change the shared fields (health, weapon, weaponToPickUp,
 * knockedDownTime, isDead, the ragdoll) that these loops read each frame.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Implements IEnemyTarget so other enemies can hold this one as a target. The members below report
/// its faction, position, head position, the 1.1 reach at which it can be hit, and whether it is
/// active or down, all derived from the health, knockdown and combat fields the rest of the class
/// updates.
/// </summary>
public class Enemy : MonoBehaviour, IEnemyTarget
{
    private const string EnemyKilledSound = "EnemyKilled";

    /// <summary>
    /// Equals 1 / 3.5, the default standardSpeed. Update multiplies the agent's speed by it to
    /// drive the Animator's Velocity parameter, so 3.5 units/s maps to 1.0 and 1.75 units/s to 0.5;
    /// an overrideSpeed above 3.5 pushes the value past 1.
    /// </summary>
    private const float MaxSpeedRCP = 1f / 3.5f;
    /// <summary>
    /// Fraction of the attack distance inside which Update calls StopMoving. Between this inner
    /// radius and the full attack radius the enemy can already attack but keeps closing in.
    /// </summary>
    private const float StopMovingRangeMultiplier = 0.75f;
    /// <summary>
    /// HitPlayerRangeSqr is this value squared (1.3333334² ≈ 1.7777779) written out as a literal,
    /// so the two constants have to be changed together.
    /// </summary>
    public const float HitPlayerRange = 1.3333334f;
    public const float HitPlayerRangeSqr = 1.7777779f;
    /// <summary>
    /// Reach other enemies need in order to hit this one, returned by GetTargetAttackDistance. Its
    /// square, 1.21, is what an enemy chasing this one compares distances against in the Start
    /// loop.
    /// </summary>
    public const float HitEnemyRange = 1.1f;
    public const float HitEnemyRangeSqr = HitEnemyRange * HitEnemyRange;
    /// <summary>
    /// Each Wince draws a fresh duration in this 0.1–0.6 s range and overwrites the remaining time,
    /// so repeated hits keep the wince face up until the last draw runs out.
    /// </summary>
    private const float WinceTimeMin = 0.1f;
    private const float WinceTimeMax = 0.6f;
    /// <summary>
    /// Attack delays in seconds: Normal enemies draw 1–4 s, any other emotional state 0.05–2 s. The
    /// countdown drains only while the target is in range, scaled by attackSpeedMultiplier.
    /// </summary>
    private const float MinTimeBetweenAttacks = 1f;
    private const float MaxTimeBetweenAttacks = 4f;
    private const float MinTimeBetweenAttacksAngry = 0.05f;
    private const float MaxTimeBetweenAttacksAngry = 2f;
    /// <summary>
    /// DoAttack waits at most 1.5 s for DoAttackDamage to report a positive value, then at most 2 s
    /// more before calling StopAttacking itself, so every attack ends within 3.5 s.
    /// </summary>
    private const float MaxAttackDamageWaitTime = 1.5f;
    private const float MaxAfterAttackDamageWaitTime = 2f;
    /// <summary>
    /// This is a squared speed. Below 0.1 units/s the Animator's Velocity is set straight to 0
    /// instead of easing, so a nearly still agent shows no walk cycle.
    /// </summary>
    private const float MinVelocityForAnimationSqr = 0.01f;
    /// <summary>
    /// Rate of the Velocity easing. The lerp factor is deltaTime × 10, about 0.17 per frame at 60
    /// fps, so the parameter covers over 90% of a change in roughly 15 frames.
    /// </summary>
    private const float AnimationVelocityChangeSpeed = 10f;
    /// <summary>
    /// Probability that one scheduled weapon search actually scans: 0.2 unless the state is Angry,
    /// 0.6 when Angry.
    /// </summary>
    private const float chanceToPickUpWeaponNormal = 0.2f;
    private const float chanceToPickUpWeaponAngry = 0.6f;
    /// <summary>
    /// Radius of the sphere, centred half a unit above the feet, in which FindWeaponToPickup looks
    /// for loose weapons.
    /// </summary>
    private const float CheckForWeaponRange = 5f;
    /// <summary>
    /// Seconds between weapon-search rolls; the shorter 3 s applies to any state other than Normal.
    /// With the Normal 20% chance this averages one search every 25 s.
    /// </summary>
    private const float SearchForWeaponFrequency = 5f;
    private const float SearchForWeaponFrequencyMad = 3f;
    /// <summary>
    /// Seconds PickUpWeapon waits after firing the low, medium or high pickup trigger before it
    /// attaches the weapon.
    /// </summary>
    private const float PickUpWeaponDelayLow = 0.7f;
    private const float PickUpWeaponDelayMedium = 0.5f;
    private const float PickUpWeaponDelayHigh = 0.7f;
    /// <summary>
    /// The Start loop abandons a claimed weapon once this many seconds pass without a pickup.
    /// </summary>
    private const float MaxTimeTryingToPickUpWeapon = 5f;
    /// <summary>
    /// Squared horizontal distance (2 units) inside which RotateToFacePickup takes rotation over
    /// from the agent and turns the enemy toward the weapon.
    /// </summary>
    private const float DistanceToStartLookingAtWeaponSqr = 2f * 2f;
    /// <summary>
    /// Squared distance (1.75 units) from the enemy's mid point, one unit above its feet, to the
    /// weapon. Inside it the Start loop stops the enemy and begins the pickup once the enemy faces
    /// the weapon.
    /// </summary>
    private const float MinDistanceBeforePickingUpWeaponSqr = 1.75f * 1.75f;
    /// <summary>
    /// Player-chase limits for the Start loop. hasReachedPlayer is set the first time the squared
    /// distance drops below 16 (4 units); after that, a squared distance above 225 (15 units) makes
    /// the enemy try FindNewTarget. The Start loop compares both against the full 3D squared
    /// distance.
    /// </summary>
    private const float DistanceToStopChasingPlayerXZSqr = 15f * 15f;
    private const float DistanceToPlayerBeforeCanStopChasingSqr = 4f * 4f;
    /// <summary>
    /// Anger roll in Damage. Below 0.4 health a Normal enemy turns Angry with a chance lerped from
    /// 1 at zero health to 0.3 at 0.4. The reciprocal 2.5 maps health onto the lerp parameter: at
    /// health 0.2, t = 0.5 and the chance is 0.65.
    /// </summary>
    private const float MaxHealthBeforeAngry = 0.4f;
    private const float MaxHealthBeforeAngryRecip = 1f / MaxHealthBeforeAngry;
    private const float AngerChanceAtMax = 0.3f;
    private const float AngerChanceAtZero = 1f;
    /// <summary>
    /// Boxer tuning: 67% of attacks are jabs for 0.15 damage and the rest straights for 0.25.
    /// Boxers get 0.25 extra reach in place of any weapon reach, and once per stay in range their
    /// countdown is held at 0.6 s before a swing.
    /// </summary>
    private const float BoxerJabChance = 0.67f;
    private const float ExtraBoxerWeaponRange = 0.25f;
    private const float BoxerJabDamage = 0.15f;
    private const float BoxerStraightDamage = 0.25f;
    private const float BoxerMinInRangeTimeBeforeAttack = 0.6f;
    /// <summary>
    /// Damage an unarmed non-boxer punch deals to the player.
    /// </summary>
    private const float PunchDamage = 0.1f;
    /// <summary>
    /// Blink timing: BlinkUpdate waits a random 1–5 s, shows the blink face for 0.05 s, then
    /// restores the previous face.
    /// </summary>
    private const float BlinkTime = 0.05f;
    private const float BlinkFrequencyMin = 1f;
    private const float BlinkFrequencyMax = 5f;
    /// <summary>
    /// Current health on a default 0–1 scale. Damage subtracts and clamps at 0, and LateUpdate
    /// turns any value at or below 0 into Kill.
    /// </summary>
    public float health = 1f;
    public bool allowHeadLook = true;
    public bool animationUpdated = true;
    /// <summary>
    /// Animator parameter hashes are computed once for the type. Each name must match a parameter
    /// in the character's Animator Controller for the Set calls below to have any effect.
    /// </summary>
    private static readonly int AnimationAttackTrigger = Animator.StringToHash("Attack");
    private static readonly int AnimationAttackType1 = Animator.StringToHash("AttackType1");
    private static readonly int AnimationAttackType2 = Animator.StringToHash("AttackType2");
    private static readonly int AnimationImpactTrigger = Animator.StringToHash("Impact");
    private static readonly int AnimationImpactBodyTrigger = Animator.StringToHash("ImpactBody");
    private static readonly int AnimationImpactX = Animator.StringToHash("ImpactX");
    private static readonly int AnimationImpactZ = Animator.StringToHash("ImpactZ");
    private static readonly int AnimationArmCutReactionLeft = Animator.StringToHash("ArmCutReactionLeft");
    private static readonly int AnimationArmCutReactionRight = Animator.StringToHash("ArmCutReactionRight");

    private static readonly int AnimationFaceClutchReactionLeftHand =
        Animator.StringToHash("FaceClutchReactionLeftHand");

    private static readonly int AnimationFaceClutchReactionRightHand =
        Animator.StringToHash("FaceClutchReactionRightHand");

    private static readonly int AnimationFaceClutchReactionBothHands =
        Animator.StringToHash("FaceClutchReactionBothHands");

    private static readonly int AnimationVelocity = Animator.StringToHash("Velocity");
    private static readonly int AnimatorParamRightHanded = Animator.StringToHash("RightHanded");
    private static readonly int AnimatorParamHasWeapon = Animator.StringToHash("HasWeapon");
    private static readonly int AnimatorParamTwoHandedWeaponThin = Animator.StringToHash("TwoHandedWeaponThin");
    private static readonly int AnimatorParamTwoHandedWeaponThick = Animator.StringToHash("TwoHandedWeaponThick");
    private static readonly int AnimationJump = Animator.StringToHash("JumpDown");
    private static readonly int AnimationPickUpLow = Animator.StringToHash("PickUpLow");
    private static readonly int AnimationPickUpMedium = Animator.StringToHash("PickUpMedium");
    private static readonly int AnimationPickUpHigh = Animator.StringToHash("PickUpHigh");
    /// <summary>
    /// Set from health in OnEnable after any instance settings are copied, so it records the
    /// starting value including overrides.
    /// </summary>
    [System.NonSerialized] public float originalHealth = 1f;
    [System.NonSerialized] public float lastSmiteTime = -10f;
    /// <summary>
    /// Zero or negative keeps standardSpeed and draws a random speedMod of 0.62–1 in OnEnable; a
    /// positive value replaces standardSpeed and sets the modifier to 1. Example: standardSpeed 3.5
    /// with speedMod 0.8 gives an agent speed of 2.8.
    /// </summary>
    public float overrideSpeed = -1f;
    /// <summary>
    /// Scales how fast timeUntilNextAttack drains while in range: 2 halves every wait and 0.5
    /// doubles it.
    /// </summary>
    public float attackSpeedMultiplier = 1f;
    public float thrownDamageMultiplier = 1f;
    /// <summary>
    /// If canBeKnockedDown is false, Knockdown returns false with no effect. dropsWeaponOnKnockDown
    /// decides whether Knockdown calls DropWeapon.
    /// </summary>
    public bool canBeKnockedDown = true;
    public bool dropsWeaponOnKnockDown = true;
    public bool canPickUpWeapons = true;
    /// <summary>
    /// OnEnable replaces this reference with an Instantiate clone, so each enemy drives its own
    /// copy of the non-combat animation object rather than the shared asset.
    /// </summary>
    public EnemyNonCombatAnimation nonCombatAnimaton = null;
    /// <summary>
    /// Start records this weapon's position and forward while out of combat. Update starts combat
    /// once the weapon is held, moves more than 0.3 units, or turns more than 10 degrees from that
    /// recorded pose.
    /// </summary>
    public Weapon sittingOnWeapon = null;
    private Vector3 sittingOnWeaponPosition = new Vector3();
    private Vector3 sittingOnWeaponForward = new Vector3();
    private static readonly int AnimationBoxer = Animator.StringToHash("Boxer");
    /// <summary>
    /// When non-empty, OnEnable picks one head group at random from this array, and it wins over
    /// both the random head pool and the level's pool.
    /// </summary>
    public Enemy.HeadMaterialGroup[] overrideHeadMaterial;
    /// <summary>
    /// The body override applies only when both the voxel and the non-voxel materials are set;
    /// otherwise a random body group is used.
    /// </summary>
    public Material overrideBodyMaterial;
    public Material overrideBodyMaterialNonVoxel;
    /// <summary>
    /// Claimed as weaponToPickUp when combat starts if the enemy holds nothing. With
    /// mustPickUpStartingWeapon, the Start loop starts the pickup regardless of distance and the
    /// first Damage call attaches the weapon directly. AddWeapon clears this field on every call.
    /// </summary>
    public Weapon weaponToPickUpWhenStartingCombat = null;
    public bool mustPickUpStartingWeapon = false;
    public bool bonesCantBreakWhileAlive = false;
    public bool survivesBrainDamage = false;
    /// <summary>
    /// While set, Update does not pull this enemy into combat when everyone turns angry; the first
    /// Damage call starts combat instead.
    /// </summary>
    public bool enterCombatOnceHit = false;
    /// <summary>
    /// Out of combat, Update starts combat as soon as any listed enemy is dead or in combat, and
    /// announces combat through EntityManager.
    /// </summary>
    public Enemy[] enterCombatWithOthers = null;
    /// <summary>
    /// Out of combat, Update starts combat as soon as any listed weapon reports held.
    /// </summary>
    public Weapon[] enterCombatWhenWeaponPickedUp = null;
    /// <summary>
    /// Consumed by the first FindNewTarget call, which targets the player and clears the flag;
    /// later calls use the normal target search.
    /// </summary>
    public bool attackPlayerFirst = false;
    public Enemy.EmotionalState emotionalState = Enemy.EmotionalState.Normal;
    /// <summary>
    /// Start ragdolls the enemy after its start delay, and StartCombat then schedules recovery.
    /// While set, Knockdown skips the ragdoll and recovery timer. The flag is cleared on entering
    /// combat by any route.
    /// </summary>
    public bool ragdolledAtStart = false;
    public bool ambientMusicOnStartCombat = false;
    /// <summary>
    /// Returned by GetFaction; -1 is the default.
    /// </summary>
    public int faction = -1;
    /// <summary>
    /// boxer changes attack choice, damage and reach, and sets the Animator's Boxer flag;
    /// boxerGloves only scales both hand bones in OnEnable.
    /// </summary>
    public bool boxer;
    public bool boxerGloves;
    public Enemy.ExtraObject[] extraObjects;
    
    /// <summary>
    /// Uniform 1.65 scale applied to both hand bones when boxerGloves is set; anything parented
    /// under those bones scales with them.
    /// </summary>
    private static Vector3 BoxerHandScale = new Vector3(1.65f, 1.65f, 1.65f);

    [Header("Shouldnt have anything modified below")]
    public Transform headTransform = null;
    /// <summary>
    /// Hand bones the held weapon is attached to; HandTransform picks one from leftHanded.
    /// </summary>
    public Transform handTransformRight = null;
    public Transform handTransformLeft = null;
    public Transform fingerTransformRight;
    public Transform fingerTransformLeft;
    /// <summary>
    /// Overwritten at random in Start, then changed by SetHandedness during unarmed attacks and arm
    /// loss, so the inspector value is not kept once play starts.
    /// </summary>
    public bool leftHanded = false;
    private Animator thisAnimator;
    private Rigidbody thisRigidbody;
    /// <summary>
    /// Cleared by ArmCutReaction. Two-handed weapons can only be found or added while both are
    /// true, and losing both arms kills the enemy.
    /// </summary>
    private bool leftArmInTact = true;
    private bool rightArmInTact = true;
    /// <summary>
    /// After OnEnable this points at a NavMeshAgent on a separate, unparented GameObject whose
    /// transform is navMeshAgentTransform. The agent simulates movement there, and LateUpdate
    /// copies the position and rotation onto this enemy.
    /// </summary>
    private NavMeshAgent navMeshAgent;
    private Transform navMeshAgentTransform;
    /// <summary>
    /// Ragdoll component; its Ragdolled and state values decide whether combat logic runs and when
    /// getting up has finished.
    /// </summary>
    private Ragdoll ragdoll;
    private EnemyKnockedDownImpacter enemyKnockedDownImpacter;
    public bool inCombat = false;
    /// <summary>
    /// Seconds left on the ground. Update counts it down while in combat, and RecoverFromKnockdown
    /// waits for it to reach zero. StartCombat writes -1 for enemies still ragdolled from the
    /// start, so their recovery begins at once.
    /// </summary>
    public float knockedDownTime = 0f;
    public bool isDead = false;
    /// <summary>
    /// True from an impact until EndImpactAnimation finishes fading; Update halves the agent's
    /// speed meanwhile.
    /// </summary>
    private bool impactAnimating = false;
    public BodyPartHead bodyPartHead;
    public GameObject hips;
    /// <summary>
    /// Random per-enemy speed factor, forced to 1 by overrideSpeed or by turning Angry in Damage.
    /// </summary>
    private float speedMod = 1f;
    public bool canMove = true;
    /// <summary>
    /// Base walking speed. In combat the agent runs at standardSpeed × speedMod, at half that
    /// during impact reactions, and at 0 when canMove is false or an arm-cut or face-clutch
    /// reaction is playing.
    /// </summary>
    public float standardSpeed = 3.5f;
    private float winceTimeRemaining = 0f;
    private bool isWincing = false;
    /// <summary>
    /// timeUntilNextAttack counts down only while the target is in range. wasInRange records that
    /// the boxer minimum delay has already been applied during the current stay in range.
    /// </summary>
    private float timeUntilNextAttack = 0;
    private bool wasInRange = false;
    /// <summary>
    /// Last point passed to SetDestination; a new path is calculated only when the next point
    /// differs from it by more than 0.01 units.
    /// </summary>
    private Vector3 destination;
    /// <summary>
    /// Pose last copied from the agent. LateUpdate compares against these values to skip transform
    /// writes when the change is below the thresholds.
    /// </summary>
    private Vector3 previousPosition;
    private Quaternion previousRotation;
    /// <summary>
    /// Time.time after which Update may roll for another weapon search.
    /// </summary>
    private float nextCheckForWeaponTime = 0;
    /// <summary>
    /// Reaction flags that zero the agent's speed in Update. The force-stop times (6 s after an arm
    /// cut, 10 s after a face clutch) let Update clear the flags once that time passes.
    /// </summary>
    [System.NonSerialized] public bool inArmCutAnimation = false;
    [System.NonSerialized] public bool inFaceClutchAnimation = false;
    private float forceStopFaceClutchAnimationTime = 0f;
    private float forceStopArmCutAnimationTime = 0f;
    /// <summary>
    /// Point and force of the strongest hit since the last LateUpdate. Damage keeps the larger
    /// force; LateUpdate passes both to Kill when health is gone and then zeroes the force.
    /// </summary>
    private Vector3 hitPoint = new Vector3();
    private Vector3 hitForce = new Vector3();
    /// <summary>
    /// Eased Velocity value sent to the Animator while moving.
    /// </summary>
    private float currentAnimationVelocity = 0f;
    /// <summary>
    /// weapon is what the enemy holds; weaponToPickUp is one it has claimed and is walking to. The
    /// claimed flag keeps other enemies' searches from choosing that weapon, and most paths below
    /// that give up on weaponToPickUp reset the flag.
    /// </summary>
    private Weapon weapon;
    public Weapon weaponToPickUp;
    /// <summary>
    /// Shared scratch list for one FindWeaponToPickup call. It holds each distinct weapon seen so a
    /// weapon with several colliders is scored once, and it is emptied before the call returns.
    /// </summary>
    private static Weapon[] foundWeapons = new Weapon[100];
    /// <summary>
    /// Static scratch vector reused by FindWeaponToPickup.
    /// </summary>
    private static Vector3 enemyToWeapon;
    /// <summary>
    /// pickingUpWeapon freezes rotation while a pickup animation plays;
    /// stopTryingToPickUpWeaponTime is the give-up deadline. facingWeapon is set by
    /// RotateToFacePickup and lets the Start loop begin the pickup.
    /// </summary>
    private bool pickingUpWeapon = false;
    private float stopTryingToPickUpWeaponTime;
    private bool facingWeapon;
    /// <summary>
    /// Single punch weapon used for both fists. DoAttack swaps its voxelWeapons between the
    /// one-element left and right arrays built in OnEnable, and boxers rewrite its damage for each
    /// swing.
    /// </summary>
    public WeaponBase leftHandPunchWeapon;
    /// <summary>
    /// Set when Update starts a jump across an off-mesh link and cleared by CompleteOffMeshLink.
    /// While it is set, LateUpdate lets the jump coroutine own the position.
    /// </summary>
    private bool wasOnOffMeshLink;
    /// <summary>
    /// Set once the enemy gets within 4 units of the player; reset by FindNewTarget.
    /// </summary>
    private bool hasReachedPlayer = false;
    private IEnemyTarget target;
    /// <summary>
    /// True after StopMoving. A stopped enemy with a target is turned toward it by MoveUpdate, and
    /// LateUpdate stops applying the agent's rotation.
    /// </summary>
    private bool stopped;
    public int numAttackers;
    /// <summary>
    /// Counts Damage calls; only the first two hits cancel a walk toward a weapon while a starting
    /// weapon is set.
    /// </summary>
    private int timesHit;
    /// <summary>
    /// Set by DoAttack and cleared by DoAttackDamage with a positive value, which ends DoAttack's
    /// first wait.
    /// </summary>
    private bool waitingForAttackDamage = false;
    /// <summary>
    /// Face currently shown, one of the byte codes below. BlinkUpdate checks it so a blink replaces
    /// only the normal or mad face and never overwrites a face set during the blink.
    /// </summary>
    private byte currentFaceType = FaceNormal;
    private const byte FaceNormal = 0;
    private const byte FaceWince = 1;
    private const byte FaceMad = 2;
    private const byte FaceDead = 3;
    private const byte FaceBlink = 4;
    private bool isAttacking = false;

    /// <summary>
    /// Animator layer indices; they must match the layer order in the controller.
    /// EndImpactAnimation fades the impact layer, and the combat transitions fade the two
    /// non-combat layers.
    /// </summary>
    private const int AnimationLayerCombat = 0;
    private const int AnimationLayerImpact = 1;
    private const int AnimationLayerNonCombat = 2;
    private const int AnimationLayerNonCombatAdditive = 3;
    /// <summary>
    /// LateUpdate copies the agent position only when some axis has moved more than 0.005 units.
    /// MinDestinationChangeSqr is 0.0001, which is a 0.01 unit change in destination.
    /// </summary>
    private const float MinDifForPositionUpdate = 0.005f;
    private const float MinDifForPositionUpdateNeg = -MinDifForPositionUpdate;
    private const float MinDestinationChangeSqr = 0.01f * 0.01f;
    /// <summary>
    /// Renderer sets that material selection, SetFace and LOD changes switch; lodRenderers end up
    /// enabled only at distance layers 0 and 1.
    /// </summary>
    public Renderer[] headRenderers;
    public Renderer[] bodyRenderers;
    public Renderer[] bodyNonVoxelRenderers;
    /// <summary>
    /// Random head pool. A chosen group supplies the face materials for every expression, and its
    /// own body pool, when non-empty, replaces randomBodyMaterials.
    /// </summary>
    public HeadMaterialGroup[] randomHeadMaterials;
    private HeadMaterialGroup headMaterialGroup;
    public BodyMaterialGroup[] randomBodyMaterials;
    /// <summary>
    /// All VoxelObject children gathered in OnEnable; used for extra objects, explosions and
    /// unparenting on death.
    /// </summary>
    private VoxelObject[] voxelObjects;
    public Renderer [] lodRenderers;
    /// <summary>
    /// When set, Update does not join global combat on its own; combat then starts only through the
    /// other triggers.
    /// </summary>
    [System.NonSerialized]
    public bool waitForTrigger;

    /// <summary>
    /// Handles of the running layer-weight fade, kept so the next StartCombatAnimation or
    /// StartNonCombatAnimation can stop it before starting its own. After either call, at most one
    /// of the two is non-null.
    /// </summary>
    private IEnumerator enumeratorTransitionToCombatAnimation;
    private IEnumerator enumeratorTransitionToNonCombatAnimation;

    /// <summary>
    /// Hand for the held weapon: the left hand when leftHanded is set, the right otherwise.
    /// </summary>
    public Transform HandTransform { get { return leftHanded ? handTransformLeft : handTransformRight; } }
    /// <summary>
    /// Setting the target also sets the Animator culling mode. Enemies targeting the player keep
    /// animating off screen (AlwaysAnimate); the others stop animating while not visible
    /// (CullCompletely).
    /// </summary>
    public IEnemyTarget Target
    {
        get { return target; }
        set
        {
            target = value;
            if (target == CharacterManager.player)
            {
                if (thisAnimator)
                {
                    thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
            }
            else
            {
                if (thisAnimator)
                {
                    thisAnimator.cullingMode = AnimatorCullingMode.CullCompletely;
                }
            }
        }
    }

    /// <summary>
    /// A positive knockedDownTime means down, so the -1 that StartCombat writes for
    /// ragdolled-at-start enemies counts as not knocked down.
    /// </summary>
    public bool IsKnockedDown { get { return knockedDownTime > 0; } }
    /// <summary>
    /// Head look needs the flag on, the enemy alive, not ragdolled and not reacting to an arm cut,
    /// and it must either be in combat or be posed by a non-combat animation that permits head
    /// look.
    /// </summary>
    public bool AllowHeadLook
    { get { return allowHeadLook && !inArmCutAnimation && !isDead && !ragdoll.Ragdolled && (inCombat || nonCombatAnimaton == null || nonCombatAnimaton.canHeadLook); } }
    public bool CapableOfMovingHead { get { return !isDead && !ragdoll.Ragdolled && !ragdolledAtStart; } }

    /// <summary>
    /// Bounding-sphere centre one unit above the feet. LODUpdate pushes it to LODCullingManager
    /// every third frame while in combat; out of combat it stays where OnEnable placed it.
    /// </summary>
    private Vector3 centerPoint;
    /// <summary>
    /// Index of this enemy's LOD entry; it is -1 once OnDisable or Kill has deregistered it, so the
    /// entry is never deregistered twice.
    /// </summary>
    private int lodIndex = 0;
    /// <summary>
    /// Distance layer from the last LODStateChanged call. The next call compares against it to
    /// decide which renderers to switch, and OnDrawGizmos uses it as a colour index.
    /// </summary>
    [System.NonSerialized]
    public int lodDistance;
    private bool renderersVisible = true;
    private Collider[] childColliders;
    /// <summary>
    /// Static hand-off. Code that sets instanceSettings and this flag before enabling an enemy gets
    /// those settings copied in OnEnable, which then clears the flag so only that one enemy reads
    /// them.
    /// </summary>
    public static bool readFromInstanceSettings = false;
    public static EnemyInstanceSettings instanceSettings = null;
    /// <summary>
    /// Offset added to chase and weapon destinations before RecalculatePath.
    /// </summary>
    private static Vector3 Vector3UpHalf = new Vector3(0, 0.5f, 0);
    /// <summary>
    /// One-element arrays holding the punch weapon's first and second voxel weapon; DoAttack swaps
    /// one of them into leftHandPunchWeapon.voxelWeapons for the attacking hand.
    /// </summary>
    private VoxelWeapon[] leftHandVoxelWeapons;
    private VoxelWeapon[] rightHandVoxelWeapons;
    /// <summary>
    /// Zero vector returned by Velocity when there is no agent, and passed to EnableRagdoll to mean
    /// no force.
    /// </summary>
    private Vector3 Vector3Zero = Vector3.zero;

    public int GetFaction()
    {
        return faction;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public Vector3 GetTargetPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Falls back to the root position when headTransform is unset.
    /// </summary>
    public Vector3 GetTargetLookAtPosition()
    {
        return headTransform != null ? headTransform.position : transform.position;
    }

    /// <summary>
    /// DoAttack calls this method on whatever it targets to size its hit reach, so enemies
    /// attacking this one use HitEnemyRange.
    /// </summary>
    public float GetTargetAttackDistance()
    {
        return HitEnemyRange;
    }

    public float GetTargetAttackDistanceSqr()
    {
        return HitEnemyRangeSqr;
    }

    public bool IsActive()
    {
        return !isDead;
    }

    /// <summary>
    /// Dead or on the ground. The Start loop checks this on a target enemy that was fighting the
    /// player to decide whether to switch to the player.
    /// </summary>
    public bool IsDown()
    {
        return isDead || IsKnockedDown;
    }

    public bool InCombat()
    {
        return inCombat && !isDead;
    }

    public bool IsFightingPlayer()
    {
        return target != null && target == CharacterManager.player;
    }

    /// <summary>
    /// Setup runs in a fixed order: instance settings, then materials, then components, then the
    /// agent swap and speed. Material and speed choices therefore see the final settings.
    /// </summary>
    void OnEnable()
    {
        // Instance settings, original health, the voxel list and extra objects are set up only
        // while the application is playing; the code after this block runs either way.
        if (Application.isPlaying)
        {
            DynamicOptimiser.IgnoreFrame = true;

            if (readFromInstanceSettings && instanceSettings != null)
            {
                nonCombatAnimaton = instanceSettings.nonCombatAnimaton;
                sittingOnWeapon = instanceSettings.sittingOnWeapon;
                overrideHeadMaterial = instanceSettings.overrideHeadMaterial;
                overrideBodyMaterial = instanceSettings.overrideBodyMaterial;
                overrideBodyMaterialNonVoxel = instanceSettings.overrideBodyMaterialNonVoxel;
                weaponToPickUpWhenStartingCombat = instanceSettings.weaponToPickUpWhenStartingCombat;
                mustPickUpStartingWeapon = instanceSettings.mustPickUpStartingWeapon;
                health = instanceSettings.health;
                overrideSpeed = instanceSettings.overrideSpeed;
                attackSpeedMultiplier = instanceSettings.attackSpeedMultiplier;
                thrownDamageMultiplier = instanceSettings.thrownDamageMultiplier;
                canBeKnockedDown = instanceSettings.canBeKnockedDown;
                dropsWeaponOnKnockDown = instanceSettings.dropsWeaponOnKnockDown;
                enterCombatOnceHit = instanceSettings.enterCombatOnceHit;
                enterCombatWithOthers = instanceSettings.enterCombatWithOthers;
                enterCombatWhenWeaponPickedUp = instanceSettings.enterCombatWhenWeaponPickedUp;
                attackPlayerFirst = instanceSettings.attackPlayerFirst;
                canPickUpWeapons = instanceSettings.canPickUpWeapons;
                emotionalState = instanceSettings.emotionalState;
                ragdolledAtStart = instanceSettings.ragdolledAtStart;
                boxer = instanceSettings.boxer;
                boxerGloves = instanceSettings.boxerGloves;
                extraObjects = instanceSettings.extraObjects;
                faction = instanceSettings.faction;
                readFromInstanceSettings = false;
            }

            originalHealth = health;
            voxelObjects = GetComponentsInChildren<VoxelObject>();
            // Each array wraps one entry of the punch weapon's voxelWeapons, index 0 for the left
            // hand and 1 for the right, so that array needs at least two entries here.
            leftHandVoxelWeapons = new VoxelWeapon[]
            {leftHandPunchWeapon.voxelWeapons[0]};
            rightHandVoxelWeapons = new VoxelWeapon[]
            {leftHandPunchWeapon.voxelWeapons[1]};

            // Each extra object is rolled once: with chance 0.25 it is added when Random.value
            // falls below 0.25. A winning object is appended to every voxel object whose name
            // equals its body part's name, and the list is created on first use.
            int numExtraObjects = extraObjects.Length;
            if (numExtraObjects > 0)
            {
                int numVoxelObjects = voxelObjects.Length;
                for (int i = 0; i < numExtraObjects; i++)
                {
                    if (Random.value < extraObjects[i].chance)
                    {
                        string bodyPartName = ExtraEnemyObject.BodyPartNames[(int)extraObjects[i].extraEnemyObject.bodypart];
                        for (int j = 0; j < numVoxelObjects; j++)
                        {
                            if (bodyPartName == voxelObjects[j].name)
                            {
                                if (voxelObjects[j].extraObjects == null)
                                {
                                    voxelObjects[j].extraObjects = new System.Collections.Generic.List<ExtraObject>(1);
                                }

                                voxelObjects[j].extraObjects.Add(extraObjects[i]);
                            }
                        }
                    }
                }
            }
        }

        // A level can force its own random pools. Its head pool applies only when it is non-empty
        // and no override head group is set; its body pool applies whenever no override body
        // material is set.
        if (LevelSetup.Instance && LevelSetup.Instance.overrideEnemyMaterials)
        {
            if (LevelSetup.Instance.randomHeadMaterials.Length > 0)
            {
                if (overrideHeadMaterial == null || overrideHeadMaterial.Length == 0)
                {
                    randomHeadMaterials = LevelSetup.Instance.randomHeadMaterials;
                }
            }
            if (!overrideBodyMaterial)
            {
                randomBodyMaterials = LevelSetup.Instance.randomBodyMaterials;
            }
        }

        if (nonCombatAnimaton)
        {
            nonCombatAnimaton = Instantiate(nonCombatAnimaton);
        }

        // Registered here and removed again in OnDisable and Kill.
        CharacterManager.AddEnemy(this);

        // Head group choice: the override list first, then the random pool. The chosen group's
        // face goes on every head renderer, and a non-empty body pool inside it replaces
        // randomBodyMaterials before the body is picked below.
        if (overrideHeadMaterial != null && overrideHeadMaterial.Length > 0)
        {
            headMaterialGroup = overrideHeadMaterial[Random.Range(0, overrideHeadMaterial.Length)];

            int numHeadRenderers = headRenderers.Length;
            for (int i = 0; i < numHeadRenderers; i++)
            {
                headRenderers[i].sharedMaterial = headMaterialGroup.face;
            }

            if (headMaterialGroup.randomBodyMaterials != null && headMaterialGroup.randomBodyMaterials.Length > 0)
            {
                randomBodyMaterials = headMaterialGroup.randomBodyMaterials;
            }
        }
        else if (randomHeadMaterials != null && randomHeadMaterials.Length > 0)
        {
            headMaterialGroup = randomHeadMaterials[Random.Range(0, randomHeadMaterials.Length)];

            int numHeadRenderers = headRenderers.Length;
            for (int i = 0; i < numHeadRenderers; i++)
            {
                headRenderers[i].sharedMaterial = headMaterialGroup.face;
            }

            if (headMaterialGroup.randomBodyMaterials != null && headMaterialGroup.randomBodyMaterials.Length > 0)
            {
                randomBodyMaterials = headMaterialGroup.randomBodyMaterials;
            }
        }

        // Body materials: both overrides together, else one random body group supplying the voxel
        // and non-voxel materials; with neither, the renderers keep their current materials.
        if (overrideBodyMaterial && overrideBodyMaterialNonVoxel)
        {
            int numBodyRenderers = bodyRenderers.Length;
            for (int i = 0; i < numBodyRenderers; i++)
            {
                bodyRenderers[i].sharedMaterial = overrideBodyMaterial;
            }

            int numBodyNonVoxelRenderers = bodyNonVoxelRenderers.Length;
            for (int i = 0; i < numBodyNonVoxelRenderers; i++)
            {
                bodyNonVoxelRenderers[i].sharedMaterial = overrideBodyMaterialNonVoxel;
            }
        }
        else if (randomBodyMaterials != null && randomBodyMaterials.Length > 0)
        {
            BodyMaterialGroup bodyMaterialGroup = randomBodyMaterials[Random.Range(0, randomBodyMaterials.Length)];

            int numBodyRenderers = bodyRenderers.Length;
            for (int i = 0; i < numBodyRenderers; i++)
            {
                bodyRenderers[i].sharedMaterial = bodyMaterialGroup.voxelMaterial;
            }

            int numBodyNonVoxelRenderers = bodyNonVoxelRenderers.Length;
            for (int i = 0; i < numBodyNonVoxelRenderers; i++)
            {
                bodyNonVoxelRenderers[i].sharedMaterial = bodyMaterialGroup.nonVoxelMaterial;
            }
        }

        // Component lookups; the rigidbody is switched to ContinuousDynamic collision detection.
        thisRigidbody = GetComponent<Rigidbody>();
        thisAnimator = GetComponent<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        ragdoll = GetComponent<Ragdoll>();
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // Angry enemies start with the mad face.
        SetFace(emotionalState == EmotionalState.Normal ? FaceNormal : FaceMad);

        // The punch weapon's holder is set to this enemy before any attack can use it.
        leftHandPunchWeapon.characterHolding = this;

        if (boxerGloves)
        {
            Transform leftHand = thisAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
            Transform rightHand = thisAnimator.GetBoneTransform(HumanBodyBones.RightHand);

            if (leftHand)
            {
                leftHand.localScale = BoxerHandScale;
            }
            if (rightHand)
            {
                rightHand.localScale = BoxerHandScale;
            }
        }

        // Replaces the prefab's NavMeshAgent with one on a new root GameObject, copying each
        // setting listed. With updatePosition off, the agent simulates movement without moving the
        // helper's position. LateUpdate reads nextPosition and the helper's rotation and applies
        // them to the enemy.
        GameObject navMeshAgentObject = new GameObject();
        navMeshAgentTransform = navMeshAgentObject.transform;
        navMeshAgentTransform.position = transform.position;
        navMeshAgentTransform.rotation = transform.rotation;
        NavMeshAgent newNavMeshAgent = navMeshAgentObject.AddComponent<NavMeshAgent>();
        newNavMeshAgent.acceleration = navMeshAgent.acceleration;
        newNavMeshAgent.angularSpeed = navMeshAgent.angularSpeed;
        newNavMeshAgent.areaMask = navMeshAgent.areaMask;
        newNavMeshAgent.autoBraking = navMeshAgent.autoBraking;
        newNavMeshAgent.autoRepath = navMeshAgent.autoRepath;
        newNavMeshAgent.autoTraverseOffMeshLink = navMeshAgent.autoTraverseOffMeshLink;
        newNavMeshAgent.avoidancePriority = navMeshAgent.avoidancePriority;
        newNavMeshAgent.baseOffset = navMeshAgent.baseOffset;
        newNavMeshAgent.height = navMeshAgent.height;
        newNavMeshAgent.obstacleAvoidanceType = navMeshAgent.obstacleAvoidanceType;
        newNavMeshAgent.radius = navMeshAgent.radius;
        newNavMeshAgent.speed = navMeshAgent.speed;
        newNavMeshAgent.stoppingDistance = navMeshAgent.stoppingDistance;
        newNavMeshAgent.updatePosition = false;

        // The old agent is disabled first because Destroy only takes effect at the end of the
        // frame; until then it would keep steering this object.
        navMeshAgent.enabled = false;
        Destroy(navMeshAgent);

        navMeshAgent = newNavMeshAgent;
        // Off-mesh links are crossed by Update's jump trigger and CompleteOffMeshLink instead of
        // the agent's automatic traversal.
        navMeshAgent.autoTraverseOffMeshLink = false;

        if (overrideSpeed <= 0)
        {
            speedMod = Random.Range(0.62f, 1f);
        }
        else
        {
            standardSpeed = overrideSpeed;
            speedMod = 1;
        }

        // Boxers start with jab damage on the punch weapon; DoAttack rewrites it for each swing.
        if (boxer)
        {
            leftHandPunchWeapon.minDamage = BoxerJabDamage;
            leftHandPunchWeapon.maxDamage = BoxerJabDamage;
            leftHandPunchWeapon.damageAmountForEnemies = BoxerJabDamage;
        }

        navMeshAgent.speed = standardSpeed * speedMod;

        // Removed again in OnDisable, so each enable–disable pair leaves the callback lists as
        // they were.
        TimeScaleManager.TimeNormalCallbacks += TimeNormal;
        TimeScaleManager.TimeSlowCallbacks += TimeSlow;
        TimeNormal();

        // Registers a radius-1 bounding sphere one unit above the feet; LODStateChanged is called
        // with the new state of that sphere.
        centerPoint = transform.position;
        centerPoint.y += 1;
        lodIndex = LODCullingManager.RegisterLODObject(centerPoint, 1, LODStateChanged);
        LODCullingManager.BoundingSpheres[lodIndex].position = centerPoint;
    }

    private void OnDisable()
    {
        // Undoes OnEnable's registrations. Setting lodIndex to -1 keeps Kill or a second disable
        // from deregistering again.
        CharacterManager.RemoveEnemy(this);

        if (lodIndex >= 0)
        {
            LODCullingManager.DeregisterLODObject(lodIndex);
        }
        lodIndex = -1;

        TimeScaleManager.TimeNormalCallbacks -= TimeNormal;
        TimeScaleManager.TimeSlowCallbacks -= TimeSlow;
    }

    IEnumerator Start()
    {
        // The impact layer starts at zero weight; AnimateImpact raises it to 1 and
        // EndImpactAnimation fades it back.
        thisAnimator.SetLayerWeight(AnimationLayerImpact, 0);

        childColliders = GetComponentsInChildren<Collider>();
        leftHanded = Random.value < 0.5f;
        // Both branches first apply the non-combat pose instantly with StopCombat(0) and set up
        // any non-combat weapon. If combat is already forced or everyone is angry, StartCombat(0)
        // follows at once.
        inCombat = CharacterManager.ForcedCombat || EntityManager.EveryoneIsAngry;
        if (!inCombat)
        {
            StopCombat(0);
            if (sittingOnWeapon != null)
            {
                sittingOnWeaponPosition = sittingOnWeapon.transform.position;
                sittingOnWeaponForward = sittingOnWeapon.transform.forward;
            }
            if (nonCombatAnimaton)
            {
                nonCombatAnimaton.SetupWeapon(this);
            }
        }
        else
        {
            StopCombat(0);
            if (nonCombatAnimaton)
            {
                nonCombatAnimaton.SetupWeapon(this);
            }
            StartCombat(0);
        }

        // BlinkUpdate ends by itself when the enemy dies or leaves the Normal state.
        StartCoroutine(BlinkUpdate());

        if (emotionalState == EmotionalState.Normal)
        {
            timeUntilNextAttack = Random.Range(MinTimeBetweenAttacks, MaxTimeBetweenAttacks);
        }
        else
        {
            timeUntilNextAttack = Random.Range(MinTimeBetweenAttacksAngry, MaxTimeBetweenAttacksAngry);
        }

        // One frame passes before the rest. Enemies enabled more than 3 s into the level wait a
        // further 0.3–1 s; only then are the boxer flag and any start ragdoll applied.
        yield return null;

        if (Time.timeSinceLevelLoad > 3)
        {
            float wait = Random.Range(0.3f, 1f);
            while (wait > 0)
            {
                yield return null;
                wait -= Time.deltaTime;
            }
        }

        if (boxer)
        {
            thisAnimator.SetBool(AnimationBoxer, true);
        }

        if (ragdolledAtStart)
        {
            EnableRagdoll(Vector3Zero, Vector3Zero);
        }

        // Target-selection loop: it runs every 1–1.2 s while everyone is angry and otherwise just
        // polls once a second. Update handles the per-frame range and attack checks; this loop
        // only chooses where to go.
        while (enabled)
        {
            if (!EntityManager.EveryoneIsAngry)
            {
                float wait = 1;
                while (wait > 0)
                {
                    yield return null;
                    wait -= Time.deltaTime;
                }
            }
            else
            {
                // With this cheat on, an enemy fighting the player drops it and searches again.
                if (CheatsManager.EnemiesIgnorePlayer && IsFightingPlayer())
                {
                    FindNewTarget();
                }

                // When the target is missing or dead: if it was an enemy fighting the player and
                // is now down, this enemy takes over on the player; otherwise it runs the normal
                // target search.
                if (target == null || !target.IsActive())
                {
                    if (target != null && target.IsFightingPlayer())
                    {
                        if (target.IsDown())
                        {
                            CharacterManager.SetEnemyTarget(this, CharacterManager.player);
                        }
                        else
                        {
                            FindNewTarget();
                        }
                    }
                    else
                    {
                        FindNewTarget();
                    }
                }

                // No target and no weapon to fetch: wander to a random level position.
                if (target == null && weaponToPickUp == null)
                {
                    StartMoving();
                    SetDestination(Level.GetRandomPosition());
                }
                else if (weaponToPickUp)
                {
                    // Gives up once the deadline passes or someone else holds the weapon; the
                    // claim is released only when nobody holds it.
                    if (stopTryingToPickUpWeaponTime < Time.time || weaponToPickUp.characterHolding != null)
                    {
                        if (weaponToPickUp.characterHolding == null)
                        {
                            weaponToPickUp.claimed = false;
                        }
                        weaponToPickUp = null;
                    }
                    else
                    {
                        Vector3 midPosition = transform.position;
                        midPosition.y += 1;
                        Vector3 weaponPos = weaponToPickUp.transform.position;
                        float distanceToWeaponSqr = Vector3.SqrMagnitude(weaponPos - midPosition);

                        // Within 1.75 units of the mid point, or at any distance for a
                        // must-pick-up starting weapon, the enemy stops. The pickup begins only
                        // once RotateToFacePickup has reported facing the weapon, and PickUpWeapon
                        // clears facingWeapon so the next pass does not start it again.
                        if (distanceToWeaponSqr < MinDistanceBeforePickingUpWeaponSqr || mustPickUpStartingWeapon)
                        {
                            if (facingWeapon)
                            {
                                StartCoroutine(PickUpWeapon());
                            }
                            StopMoving();
                        }
                        else
                        {
                            // Farther away, the enemy walks toward a point half a unit above the
                            // weapon.
                            SetDestination(weaponToPickUp.transform.position + Vector3UpHalf);
                            if (stopped)
                            {
                                StartMoving();
                            }
                        }
                    }
                }
                else
                {
                    // Chasing: movement restarts only outside the target's attack distance;
                    // stopping inside it is left to Update.
                    Vector3 targetPos = target.GetTargetPosition();
                    float distancetoTargetSqr = Vector3.SqrMagnitude(targetPos - transform.position);

                    if (distancetoTargetSqr > target.GetTargetAttackDistanceSqr())
                    {
                        StartMoving();
                    }

                    // Example: with the player 3 units away, hasReachedPlayer is set (9 < 16). If
                    // the player later gets 16 units away (256 > 225), the enemy searches again
                    // and heads for whatever target that search returns, this same pass.
                    if (target == CharacterManager.player)
                    {
                        if (!hasReachedPlayer && distancetoTargetSqr < DistanceToPlayerBeforeCanStopChasingSqr)
                        {
                            hasReachedPlayer = true;
                        }
                        else if (hasReachedPlayer && distancetoTargetSqr > DistanceToStopChasingPlayerXZSqr && FindNewTarget())
                        {
                            targetPos = target.GetTargetPosition();
                        }
                    }

                    SetDestination(targetPos + Vector3UpHalf);
                }

                // A random 1–1.2 s wait, so enemies re-plan on different frames.
                float timeUntilCheck = Random.Range(1f, 1.2f);
                while (timeUntilCheck > 0)
                {
                    yield return null;
                    timeUntilCheck -= Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when target is non-null after the search. Any search other than the one-shot
    /// attackPlayerFirst resets hasReachedPlayer.
    /// </summary>
    private bool FindNewTarget()
    {
        if (attackPlayerFirst)
        {
            attackPlayerFirst = false;
            CharacterManager.SetEnemyTarget(this, CharacterManager.player);
            return target != null;
        }
        IEnemyTarget oldTarget = target;
        CharacterManager.FindTargetForEnemy(this);
        hasReachedPlayer = false;
        if (oldTarget != target)
        {
            return target != null;
        }
        return target != null;
    }

    public void TimeSlow()
    {
    }

    public void TimeNormal()
    {
    }

    /// <summary>
    /// Registered as the LOD callback in OnEnable and also called by Kill. Head and body renderers
    /// go off beyond layer 4 and back on at 4 or nearer; lodRenderers end up on only at layers 0
    /// and 1. Example: going from layer 5 to 3 re-enables the main renderers and, since 3 &gt; 1,
    /// switches lodRenderers off.
    /// </summary>
    public void LODStateChanged(bool isVisible, int distanceLayer)
    {
        isVisible = true;

        // Hide branch. It needs the renderers shown or the previous layer near, so repeated far
        // updates skip the loops.
        if ((renderersVisible || lodDistance <= 4) && (!isVisible || distanceLayer > 4))
        {
            int numHeadRenderers = headRenderers.Length;
            int numBodyNonVoxelRenderers = bodyNonVoxelRenderers.Length;
            int numBodyRenderers = bodyRenderers.Length;
            for (int i = 0; i < numHeadRenderers; i++)
            {
                if (headRenderers[i])
                {
                    headRenderers[i].enabled = false;
                }
            }

            for (int i = 0; i < numBodyNonVoxelRenderers; i++)
            {
                if (bodyNonVoxelRenderers[i])
                {
                    bodyNonVoxelRenderers[i].enabled = false;
                }
            }

            for (int i = 0; i < numBodyRenderers; i++)
            {
                if (bodyRenderers[i])
                {
                    bodyRenderers[i].enabled = false;
                }
            }

            renderersVisible = false;
        }
        else if ((!renderersVisible || lodDistance > 4) && (isVisible || distanceLayer <= 4))
        {
            int numHeadRenderers = headRenderers.Length;
            int numBodyNonVoxelRenderers = bodyNonVoxelRenderers.Length;
            int numBodyRenderers = bodyRenderers.Length;
            for (int i = 0; i < numHeadRenderers; i++)
            {
                if (headRenderers[i])
                {
                    headRenderers[i].enabled = true;
                }
            }

            for (int i = 0; i < numBodyNonVoxelRenderers; i++)
            {
                if (bodyNonVoxelRenderers[i])
                {
                    bodyNonVoxelRenderers[i].enabled = true;
                }
            }

            for (int i = 0; i < numBodyRenderers; i++)
            {
                if (bodyRenderers[i])
                {
                    bodyRenderers[i].enabled = true;
                }
            }

            // Coming back at layer 2–4 also switches lodRenderers off.
            if (distanceLayer > 1)
            {
                int numLODRenderers = lodRenderers.Length;
                for (int i = 0; i < numLODRenderers; i++)
                {
                    if (lodRenderers[i])
                    {
                        lodRenderers[i].enabled = false;
                    }
                }
            }

            renderersVisible = true;
        }
        else if (lodDistance <= 1 && isVisible && distanceLayer > 1)
        {
            int numLODRenderers = lodRenderers.Length;
            for (int i = 0; i < numLODRenderers; i++)
            {
                if (lodRenderers[i])
                {
                    lodRenderers[i].enabled = false;
                }
            }
        }
        else if (lodDistance > 1 && isVisible && distanceLayer <= 1)
        {
            int numLODRenderers = lodRenderers.Length;
            for (int i = 0; i < numLODRenderers; i++)
            {
                if (lodRenderers[i])
                {
                    lodRenderers[i].enabled = true;
                }
            }
        }

        lodDistance = distanceLayer;
    }

    private void Update()
    {
        // A living enemy below y = -10 is moved to the level's reset point, together with the
        // agent and its helper, so LateUpdate does not copy the old position back.
        if (!isDead)
        {
            if (transform.position.y < -10 && Level.Instance)
            {
                Debug.Log("Living enemy fell through world. Setting to reset point");
                Transform resetPoint = Level.Instance.enemyResetPoint;
                transform.position = resetPoint.position;
                transform.rotation = resetPoint.rotation;
                navMeshAgent.nextPosition = resetPoint.position;
                navMeshAgentTransform.position = resetPoint.position;
                navMeshAgentTransform.rotation = resetPoint.rotation;
            }
        }

        // Global anger pulls every idle enemy into combat with a 0.3 s blend, unless it waits for
        // a trigger or for its first hit.
        if (!inCombat && EntityManager.EveryoneIsAngry && !waitForTrigger && !enterCombatOnceHit)
        {
            StartCombat(0.3f);
            ragdolledAtStart = false;
        }
        else if (inCombat && ragdolledAtStart)
        {
            ragdolledAtStart = false;
        }

        if (inCombat)
        {
            // Dead enemies skip all combat logic.
            if (isDead)
            {
                return;
            }

            // Timeouts for the reaction flags; because of the else-if, at most one flag is cleared
            // per frame.
            if (inArmCutAnimation && Time.time > forceStopArmCutAnimationTime)
            {
                inArmCutAnimation = false;
            }
            else if (inFaceClutchAnimation && Time.time > forceStopFaceClutchAnimationTime)
            {
                inFaceClutchAnimation = false;
            }

            // While down, only the countdown runs; RecoverFromKnockdown notices when it reaches
            // zero.
            if (knockedDownTime > 0)
            {
                knockedDownTime -= Time.deltaTime;
            }
            else
            {
                if (!ragdoll.Ragdolled)
                {
                    // Unarmed enemies that may pick up weapons roll for a search at each scheduled
                    // check; a fetched weapon that someone else now holds is forgotten first.
                    // Example: a Normal enemy rolls 20% every 5 s, an Angry one 60% every 3 s.
                    if (!weapon && canPickUpWeapons)
                    {
                        if (nextCheckForWeaponTime < Time.time)
                        {
                            if (weaponToPickUp && weaponToPickUp.characterHolding != null)
                            {
                                weaponToPickUp = null;
                            }

                            if (!weaponToPickUp)
                            {
                                bool lookForWeapon = Random.value <
                                                (emotionalState == EmotionalState.Angry
                                                    ? chanceToPickUpWeaponAngry
                                                    : chanceToPickUpWeaponNormal);
                                if (lookForWeapon)
                                {
                                    FindWeaponToPickup();
                                }
                            }
                            nextCheckForWeaponTime = Time.time +
                                                     (emotionalState == EmotionalState.Normal
                                                         ? SearchForWeaponFrequency
                                                         : SearchForWeaponFrequencyMad);
                        }
                    }

                    // The agent has reached an off-mesh link, so the jump animation plays and
                    // CompleteOffMeshLink takes over the movement, clearing wasOnOffMeshLink at
                    // the end.
                    if (!wasOnOffMeshLink && navMeshAgent.isOnOffMeshLink)
                    {
                        wasOnOffMeshLink = true;
                        thisAnimator.SetTrigger(AnimationJump);
                        // The jump lasts 1.1 s.
                        StartCoroutine(CompleteOffMeshLink(1.1f));
                    }

                    // The range test uses horizontal distance and requires a height gap under 2.5
                    // units. The reach is the target's attack distance plus the boxer or weapon
                    // extra range.
                    if (target != null)
                    {
                        Vector3 toTarget = target.GetTargetPosition();
                        Vector3 myPosition = transform.position;
                        toTarget.x -= myPosition.x;
                        toTarget.y -= myPosition.y;
                        toTarget.z -= myPosition.z;

                        float yDiff = Mathf.Abs(toTarget.y);
                        float distSqrXZ = toTarget.x * toTarget.x + toTarget.z * toTarget.z;
                        float attackDistance = target.GetTargetAttackDistance() + ExtraWeaponRange();
                        // This holds a distance, not its square; it is squared where it is
                        // compared. Example: HitEnemyRange 1.1 plus the boxer extra 0.25 gives an
                        // attack range of 1.35 and a stop range of 1.35 × 0.75 = 1.0125.
                        float attackDistanceStopMoving = attackDistance * StopMovingRangeMultiplier;

                        if (yDiff < 2.5f && distSqrXZ < attackDistance * attackDistance)
                        {
                            if (distSqrXZ < attackDistanceStopMoving * attackDistanceStopMoving)
                            {
                                StopMoving();
                            }

                            // The countdown drains only while in range, scaled by
                            // attackSpeedMultiplier.
                            timeUntilNextAttack -= Time.deltaTime * attackSpeedMultiplier;
                            // Once per stay in range, a boxer whose countdown drops below 0.6 s is
                            // set back to 0.6. Example: entering range with 0.2 s left means a 0.6
                            // s wait.
                            if (!wasInRange && boxer && timeUntilNextAttack < BoxerMinInRangeTimeBeforeAttack)
                            {
                                timeUntilNextAttack = BoxerMinInRangeTimeBeforeAttack;
                                wasInRange = true;
                            }

                            // An attack starts only when none is running; the next delay is drawn
                            // at once, so it already counts down during the swing.
                            if (!isAttacking && timeUntilNextAttack <= 0)
                            {
                                wasInRange = true;
                                StartCoroutine(DoAttack());
                                SetTimeUntilNextAttack();
                            }
                        }
                        else 
                        {
                            // Leaving range re-arms the boxer minimum delay.
                            wasInRange = false;
                        }
                    }
                    else
                    {
                        // No target: resume moving if stopped.
                        if (stopped)
                        {
                            StartMoving();
                        }
                    }

                    // Agent speed each frame: zero during reactions or when canMove is off, half
                    // during impact reactions, full otherwise; a stopped agent keeps its zero
                    // speed. MoveUpdate runs only in the full-speed case.
                    if (inArmCutAnimation || inFaceClutchAnimation || !canMove)
                    {
                        if (!stopped)
                        {
                            navMeshAgent.speed = 0;
                        }
                    }
                    else
                    {
                        if (impactAnimating)
                        {
                            if (!stopped)
                            {
                                navMeshAgent.speed = standardSpeed * speedMod * 0.5f;
                            }
                        }
                        else
                        {
                            if (!stopped)
                            {
                                navMeshAgent.speed = standardSpeed * speedMod * 1f;
                            }

                            MoveUpdate();
                        }
                    }

                    // Animator Velocity: 0 below 0.1 units/s, otherwise the speed scaled by 1/3.5
                    // and eased. Example: 2.8 units/s eases toward 0.8.
                    float speedSqr = Velocity.sqrMagnitude;
                    if (speedSqr < MinVelocityForAnimationSqr)
                    {
                        thisAnimator.SetFloat(AnimationVelocity, 0f);
                    }
                    else
                    {
                        currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(speedSqr) * MaxSpeedRCP, Time.deltaTime * AnimationVelocityChangeSpeed);
                        thisAnimator.SetFloat(AnimationVelocity, currentAnimationVelocity);
                    }
                }
            }
        }
        else if (!isDead)
        {
            // Out of combat: the non-combat animation keeps running and the combat triggers are
            // watched; each trigger also calls EntityManager.StartCombat.
            if (nonCombatAnimaton)
            {
                nonCombatAnimaton.UpdateAnimation(thisAnimator);
            }

            if (enterCombatWithOthers != null)
            {
                int numEnemies = enterCombatWithOthers.Length;
                for (int i = 0; i < numEnemies; i++)
                {
                    if (enterCombatWithOthers[i].isDead || enterCombatWithOthers[i].InCombat())
                    {
                        StartCombat(0.3f);
                        EntityManager.StartCombat();
                        break;
                    }
                }
            }
            if (enterCombatWhenWeaponPickedUp != null)
            {
                int numWeaponsToHold = enterCombatWhenWeaponPickedUp.Length;
                for (int i = 0; i < numWeaponsToHold; i++)
                {
                    if (enterCombatWhenWeaponPickedUp[i].held)
                    {
                        StartCombat(0.3f);
                        EntityManager.StartCombat();
                        break;
                    }
                }
            }

            // A disturbed seat weapon (held, moved more than 0.3 units, or turned more than 10
            // degrees from the pose Start recorded) starts combat instantly and runs the forward
            // knockdown below with a force of 20–50. sittingOnWeapon is then cleared so this fires
            // once.
            if (sittingOnWeapon != null && (sittingOnWeapon.held || (sittingOnWeapon.transform.position - sittingOnWeaponPosition).sqrMagnitude > 0.3f * 0.3f
                                            || Vector3.Angle(sittingOnWeapon.transform.forward, sittingOnWeaponForward) > 10f))
            {
                StartCombat(0);
                float knockdownChance = 10f;
                if ((knockdownChance - Random.value) > 0)
                {
                    Knockdown(transform.forward * Random.Range(20f, 50f), transform.position);
                }
                sittingOnWeapon = null;

                EntityManager.StartCombat();
            }
        }
    }

    private void LateUpdate()
    {
        // Death is handled here rather than in Damage, so all hits in one frame count and Kill
        // receives the strongest one's point and force.
        if (health <= 0)
        {
            Kill(hitPoint, hitForce);
        }
        hitForce.x = 0f;
        hitForce.y = 0f;
        hitForce.z = 0f;

        if (!isDead)
        {
            // Normal movement: the agent's simulated position is copied when any axis differs by
            // more than 0.005 units.
            if (navMeshAgent.enabled && !wasOnOffMeshLink)
            {
                Vector3 navMeshAgentPosition = navMeshAgent.nextPosition;
                if (Mathf.Abs(previousPosition.x - navMeshAgentPosition.x) > MinDifForPositionUpdate ||
                    Mathf.Abs(previousPosition.z - navMeshAgentPosition.z) > MinDifForPositionUpdate ||
                    Mathf.Abs(previousPosition.y - navMeshAgentPosition.y) > MinDifForPositionUpdate)
                {
                    transform.position = navMeshAgentPosition;
                    previousPosition.x = navMeshAgentPosition.x;
                    previousPosition.y = navMeshAgentPosition.y;
                    previousPosition.z = navMeshAgentPosition.z;
                }

                // Rotation follows the agent while moving, with no target, or while fetching a
                // weapon; a stopped enemy with a target is turned by MoveUpdate instead. Near a
                // weapon, RotateToFacePickup takes over, and during the pickup animation rotation
                // is frozen.
                if (!stopped || target == null || weaponToPickUp != null)
                {
                    bool rotatedToFacePickup = weaponToPickUp && !pickingUpWeapon && !weapon;
                    if (rotatedToFacePickup)
                    {
                        rotatedToFacePickup = RotateToFacePickup();
                    }

                    if (!rotatedToFacePickup && !pickingUpWeapon)
                    {
                        Quaternion navMeshAgentRotation = navMeshAgentTransform.rotation;
                        if (
                            previousRotation.x != navMeshAgentRotation.x ||
                            previousRotation.z != navMeshAgentRotation.z ||
                            previousRotation.y != navMeshAgentRotation.y ||
                            previousRotation.w != navMeshAgentRotation.w
                            )
                        {
                            transform.rotation = navMeshAgentRotation;
                            previousRotation.x = navMeshAgentRotation.x;
                            previousRotation.y = navMeshAgentRotation.y;
                            previousRotation.z = navMeshAgentRotation.z;
                            previousRotation.w = navMeshAgentRotation.w;
                        }
                    }
                }
            }
            else
            {
                navMeshAgent.nextPosition = transform.position;
                navMeshAgentTransform.position = transform.position;
                navMeshAgentTransform.rotation = transform.rotation;
            }
        }
    }

    private void SetTimeUntilNextAttack()
    {
        if (emotionalState == EmotionalState.Normal)
        {
            timeUntilNextAttack = Random.Range(MinTimeBetweenAttacks, MaxTimeBetweenAttacks);
        }
        else
        {
            timeUntilNextAttack = Random.Range(MinTimeBetweenAttacksAngry, MaxTimeBetweenAttacksAngry);
        }
    }

    /// <summary>
    /// Boxers use their fixed extra reach and ignore any weapon's. Otherwise the held weapon's
    /// extra reach is used, or 0 when unarmed.
    /// </summary>
    private float ExtraWeaponRange()
    {
        if (boxer)
        {
            return ExtraBoxerWeaponRange;
        }

        return weapon ? weapon.extraWeaponRangeForEnemies : 0f;
    }

    /// <summary>
    /// Stops whichever weapon the current attack uses and clears isAttacking. This ends DoAttack's
    /// waits and skips its damage to the player.
    /// </summary>
    public void StopAttacking()
    {
        if (weapon)
        {
            weapon.StopAttacking();
        }
        else
        {
            leftHandPunchWeapon.StopAttacking();
        }
        isAttacking = false;
    }

    /// <summary>
    /// Returns true while the weapon is within 2 units horizontally or already a child of this
    /// enemy, so LateUpdate skips the agent rotation. It turns toward the weapon at deltaTime ×
    /// angularSpeed × 0.2 until the facing dot product reaches 0.85 (about 32 degrees), then sets
    /// facingWeapon.
    /// </summary>
    private bool RotateToFacePickup()
    {
        if (weaponToPickUp.transform.IsChildOf(transform))
        {
            facingWeapon = true;
            return true;
        }

        // This local hides the static field of the same name inside this method.
        Vector3 enemyToWeapon = (weaponToPickUp.transform.position - transform.position);
        float distXZSqr = enemyToWeapon.x * enemyToWeapon.x + enemyToWeapon.z * enemyToWeapon.z;
        if (distXZSqr < DistanceToStartLookingAtWeaponSqr)
        {
            Vector3 targetPos = weaponToPickUp.transform.position;
            Vector3 myPos = transform.position;
            dirToTarget.x = targetPos.x - myPos.x;
            dirToTarget.y = 0;
            dirToTarget.z = targetPos.z - myPos.z;

            float inverseDist = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
            dirToTarget.x *= inverseDist;
            dirToTarget.z *= inverseDist;

            Vector3 forward = transform.forward;
            if (dirToTarget.x * forward.x + dirToTarget.z * forward.z < 0.85f)
            {
                if (dirToTarget.x != 0 || dirToTarget.z != 0)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dirToTarget), Time.deltaTime * navMeshAgent.angularSpeed * 0.2f);
                }
            }
            else
            {
                facingWeapon = true;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Chooses the animation by the height of the weapon's enemy hand-hold point relative to a
    /// point one unit above the feet: within 0.33 is medium, lower is low, higher is high. Example:
    /// a hand-hold at y 0.2 against a mid point at 1.0 gives -0.8, so the low pickup plays.
    /// </summary>
    private IEnumerator PickUpWeapon()
    {
        if (!weaponToPickUp || weaponToPickUp.characterHolding != null)
        {
            yield break;
        }

        pickingUpWeapon = true;
        facingWeapon = false;

        Vector3 midPointOfEnemy = transform.position;
        midPointOfEnemy.y += 1;
        Vector3 handHoldPointOfWeapon = weaponToPickUp.handHoldEnemy.position;

        float yDif = handHoldPointOfWeapon.y - midPointOfEnemy.y;
        if (Mathf.Abs(yDif) < 0.33f)
        {
            Debug.DrawLine(midPointOfEnemy, handHoldPointOfWeapon, Color.yellow, 1f);
            thisAnimator.SetTrigger(AnimationPickUpMedium);
            yield return new WaitForSeconds(PickUpWeaponDelayMedium);
        }
        else
            if (yDif < 0)
        {
            Debug.DrawLine(midPointOfEnemy, handHoldPointOfWeapon, Color.cyan, 1f);
            thisAnimator.SetTrigger(AnimationPickUpLow);
            yield return new WaitForSeconds(PickUpWeaponDelayLow);
        }
        else
        {
            Debug.DrawLine(midPointOfEnemy, handHoldPointOfWeapon, Color.magenta, 1f);
            thisAnimator.SetTrigger(AnimationPickUpHigh);
            yield return new WaitForSeconds(PickUpWeaponDelayHigh);
        }

        // The weapon may have been taken or destroyed during the animation, so it is checked again
        // before AddWeapon.
        if (weaponToPickUp == null || weaponToPickUp.characterHolding != null)
        {
            pickingUpWeapon = false;
            yield break;
        }

        AddWeapon(weaponToPickUp);
        pickingUpWeapon = false;
    }

    /// <summary>
    /// Scores each free, unclaimed weapon within 5 units as horizontal distance plus three times
    /// its height above a point half a unit over the feet, so lower weapons score lower. Example: 2
    /// units away and 0.5 below scores 0.5; 2 units away and 1 above scores 5. The lowest score
    /// with a clear ray wins and is claimed.
    /// </summary>
    private void FindWeaponToPickup()
    {
        Vector3 myPos = transform.position;
        myPos.y += 0.5f;

        Collider[] weaponColliders = Physics.OverlapSphere(myPos, CheckForWeaponRange, LayerManager.UnusedWeaponsMask,
            QueryTriggerInteraction.Ignore);
        int numWeaponColliders = weaponColliders.Length;
        int numMatchingWeapons = 0;
        weaponToPickUp = null;
        float bestWeaponDist = 10000;
        for (int i = 0; i < numWeaponColliders; i++)
        {
            Weapon w = weaponColliders[i].GetComponentInParent<Weapon>();
            // Two-handed weapons need both arms intact.
            if (w && w.canBePickedUpByEnemies && !w.claimed && (w.weaponHoldType == Weapon.WeaponHoldType.OneHanded || leftArmInTact && rightArmInTact))
            {
                bool found = false;
                for (int j = 0; j < numMatchingWeapons; j++)
                {
                    if (foundWeapons[j] == w)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    Vector3 weaponPosition = w.transform.position;
                    enemyToWeapon.x = weaponPosition.x - myPos.x;
                    enemyToWeapon.y = weaponPosition.y - myPos.y;
                    enemyToWeapon.z = weaponPosition.z - myPos.z;
                    float distXZ = Mathf.Sqrt(enemyToWeapon.x * enemyToWeapon.x + enemyToWeapon.z * enemyToWeapon.z);
                    float weaponDistY = enemyToWeapon.y;
                    float preferredWeapon = 0;

                    float weaponDist = distXZ + weaponDistY * 3 + preferredWeapon;

                    if (weaponDist < bestWeaponDist)
                    {
                        // Line-of-sight test against static geometry, cast along the 3D direction
                        // for the horizontal distance less 0.05.
                        if (!Physics.Raycast(myPos, enemyToWeapon.normalized, distXZ - 0.05f, LayerManager.StaticDefaultMask, QueryTriggerInteraction.Ignore))
                        {
                            bestWeaponDist = weaponDist;
                            weaponToPickUp = w;
                        }
                    }

                    foundWeapons[numMatchingWeapons] = w;
                    numMatchingWeapons++;
                }
            }
        }

        for (int i = 0; i < numMatchingWeapons; i++)
        {
            foundWeapons[i] = null;
        }

        if (weaponToPickUp != null)
        {
            facingWeapon = false;
            stopTryingToPickUpWeaponTime = Time.time + MaxTimeTryingToPickUpWeapon;
            weaponToPickUp.claimed = true;
        }
    }

    /// <summary>
    /// The ragdoll's joints are kept when keepAmount is positive. Every voxel object still
    /// connected is exploded with the same parameters.
    /// </summary>
    public void Explode(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
    {
        if (ragdoll && keepAmount <= 0f)
        {
            ragdoll.DisconnectAllChildren();
        }

        int numVoxelObjects = voxelObjects.Length;
        for (int i = 0; i < numVoxelObjects; i++)
        {
            if (voxelObjects[i].isConnected)
            {
                voxelObjects[i].ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton ,keepBrain, sizeModifier, keepAmount);
            }
        }
    }

    /// <summary>
    /// Starts 1–4 frames late (Random.Range with ints excludes 5), so enemies entering combat
    /// together update on different frames. It then moves the LOD sphere every third frame until
    /// the enemy leaves combat or is deregistered.
    /// </summary>
    private IEnumerator LODUpdate()
    {
        int delay = Random.Range(1, 5);
        for (int i = 0; i < delay; i++)
        {
            yield return null;
        }

        while (lodIndex >= 0 && inCombat)
        {
            centerPoint = transform.position;
            centerPoint.y += 1;

            LODCullingManager.BoundingSpheres[lodIndex].position = centerPoint;
            yield return null;
            yield return null;
            yield return null;
        }
    }

    /// <summary>
    /// Moves the enemy, the agent and the helper from the start point to the link's end over
    /// waitTime with an ease-out along a straight line; the remaining fraction is (t / waitTime)².
    /// With 1.1 s and 0.55 s left, the enemy is 75% of the way across. Rotation snaps to the
    /// helper's only when the link has horizontal extent.
    /// </summary>
    private IEnumerator CompleteOffMeshLink(float waitTime)
    {
        OffMeshLinkData offMeshLinkData = navMeshAgent.currentOffMeshLinkData;
        Vector3 startPos = transform.position;
        Vector3 endPos = offMeshLinkData.endPos;

        Vector3 direction = endPos - startPos;
        direction.y = 0;

        if (direction.x != 0 || direction.z != 0)
        {
            transform.rotation = navMeshAgentTransform.rotation;
        }

        float waitTimeRecip = 1f / waitTime;
        float t = waitTime;

        while (t > 0)
        {
            yield return null;
            t -= Time.deltaTime;

            Vector3 lerpedPos = Vector3.Lerp(endPos, startPos, Mathf.Pow(t * waitTimeRecip, 2));
            if (navMeshAgentTransform)
            {
                navMeshAgentTransform.position = lerpedPos;
            }
            if (navMeshAgent)
            {
                navMeshAgent.nextPosition = lerpedPos;
            }
            transform.position = lerpedPos;
        }

        if (navMeshAgentTransform)
        {
            navMeshAgentTransform.position = endPos;
        }
        if (navMeshAgent)
        {
            navMeshAgent.nextPosition = endPos;
        }

        // The agent is told the link is done so it can resume its path after the manual crossing.
        if (navMeshAgent && navMeshAgent.enabled)
        {
            navMeshAgent.CompleteOffMeshLink();
        }

        wasOnOffMeshLink = false;
    }

    /// <summary>
    /// Runs only while Normal, so an enemy that turns Angry stops blinking. A blink replaces only
    /// the normal or mad face, and it is undone only if nothing else changed the face during those
    /// 0.05 s.
    /// </summary>
    private IEnumerator BlinkUpdate()
    {
        while (!IsDeadOrWillDie() && emotionalState == EmotionalState.Normal)
        {
            float wait = Random.Range(BlinkFrequencyMin, BlinkFrequencyMax);
            while (wait > 0)
            {
                yield return null;
                wait -= Time.deltaTime;
            }

            if (!IsKnockedDown && !IsDeadOrWillDie())
            {
                if (currentFaceType == FaceNormal || currentFaceType == FaceMad)
                {
                    SetFace(FaceBlink);
                    wait = BlinkTime;
                    while (wait > 0)
                    {
                        yield return null;
                        wait -= Time.deltaTime;
                    }

                    if (!IsKnockedDown && !IsDeadOrWillDie() && currentFaceType == FaceBlink)
                    {
                        SetFace(emotionalState == EmotionalState.Normal ? FaceNormal : FaceMad);
                    }
                }
            }
        }
    }

    public void MoveToTarget(Vector3 position)
    {
    }

    /// <summary>
    /// leftHanded is always updated; the Animator flag is set only once the Animator is
    /// initialized.
    /// </summary>
    public void SetHandedness(bool rightHanded)
    {
        leftHanded = !rightHanded;

        if (thisAnimator && thisAnimator.isInitialized)
        {
            thisAnimator.SetBool(AnimatorParamRightHanded, rightHanded);
        }
    }

    /// <summary>
    /// Does nothing if already in combat. Otherwise it enables the agent, blends to the combat
    /// layers over transitionTime, and moves a held weapon to its combat hold or claims the
    /// starting weapon with the usual 5 s deadline. It then starts LOD tracking.
    /// </summary>
    public void StartCombat(float transitionTime = 0.3f)
    {
        if (!inCombat)
        {
            if (ambientMusicOnStartCombat)
            {
                LevelMusic.SetMusicType(LevelMusic.MusicType.Ambient);
            }
            inCombat = true;
            if (navMeshAgent)
            {
                navMeshAgent.enabled = true;
            }
            StartCombatAnimation(transitionTime);
            if (nonCombatAnimaton)
            {
                nonCombatAnimaton.StopAnimation(thisAnimator);
            }
            if (thisAnimator.isInitialized)
            {
                SetHandedness(!leftHanded);
            }

            if (weapon)
            {
                weapon.SetHandHold(true, true);
                Transform handTransform = HandTransform;
                weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
            }
            else if (weaponToPickUpWhenStartingCombat)
            {
                weaponToPickUp = weaponToPickUpWhenStartingCombat;
                weaponToPickUp.claimed = true;
                stopTryingToPickUpWeaponTime = Time.time + MaxTimeTryingToPickUpWeapon;
            }

            StartCoroutine(LODUpdate());

            // An enemy still ragdolled from the start gets knockedDownTime -1, so
            // RecoverFromKnockdown goes straight to getting up. Knockdown's StopCoroutine by name
            // only stops runs that were started by name, as this one is.
            if (ragdolledAtStart && ragdoll.state == Ragdoll.RagdollState.ragdolled)
            {
                if (navMeshAgent)
                {
                    navMeshAgent.enabled = false;
                }
                knockedDownTime = -1;
                StartCoroutine("RecoverFromKnockdown");
            }

            ragdolledAtStart = false;
        }
    }

    /// <summary>
    /// Unlike StartCombat this has no guard. It disables the agent, blends to the non-combat
    /// layers, hands the pose to the non-combat animation if there is one, and moves a held weapon
    /// to the matching hold.
    /// </summary>
    public void StopCombat(float transitionTime = 0.3f)
    {
        inCombat = false;
        if (navMeshAgent)
        {
            navMeshAgent.enabled = false;
        }

        StartNonCombatAnimation(transitionTime);

        if (nonCombatAnimaton)
        {
            nonCombatAnimaton.StartAnimation(this, thisAnimator);
        }
        else
        {
            SetHandedness(!leftHanded);
        }

        if (weapon)
        {
            weapon.SetHandHold(nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold, true);
            Transform handTransform = HandTransform;
            weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
        }
    }

    /// <summary>
    /// Stops any running layer fade in either direction. A positive time fades the non-combat
    /// layers toward 0; zero sets them to 0 instantly.
    /// </summary>
    public void StartCombatAnimation(float transitionTime = 0.3f)
    {
        if (enumeratorTransitionToCombatAnimation != null)
        {
            StopCoroutine(enumeratorTransitionToCombatAnimation);
        }
        if (enumeratorTransitionToNonCombatAnimation != null)
        {
            StopCoroutine(enumeratorTransitionToNonCombatAnimation);
        }

        if (transitionTime > 0)
        {
            enumeratorTransitionToCombatAnimation = TransitionCombatAnimations(1, 0, transitionTime);
            enumeratorTransitionToNonCombatAnimation = null;
            StartCoroutine(enumeratorTransitionToCombatAnimation);
        }
        else
        {
            enumeratorTransitionToCombatAnimation = null;
            enumeratorTransitionToNonCombatAnimation = null;
            thisAnimator.SetLayerWeight(AnimationLayerNonCombat, 0);
            thisAnimator.SetLayerWeight(AnimationLayerNonCombatAdditive, 0);
        }
    }

    /// <summary>
    /// Counterpart of StartCombatAnimation, taking the non-combat layers to 1.
    /// </summary>
    public void StartNonCombatAnimation(float transitionTime = 0.3f)
    {
        if (enumeratorTransitionToCombatAnimation != null)
        {
            StopCoroutine(enumeratorTransitionToCombatAnimation);
        }
        if (enumeratorTransitionToNonCombatAnimation != null)
        {
            StopCoroutine(enumeratorTransitionToNonCombatAnimation);
        }

        if (transitionTime > 0)
        {
            enumeratorTransitionToCombatAnimation = null;
            enumeratorTransitionToNonCombatAnimation = TransitionCombatAnimations(0, 1, transitionTime);
            StartCoroutine(enumeratorTransitionToNonCombatAnimation);
        }
        else
        {
            enumeratorTransitionToCombatAnimation = null;
            enumeratorTransitionToNonCombatAnimation = null;
            thisAnimator.SetLayerWeight(AnimationLayerNonCombat, 1);
            thisAnimator.SetLayerWeight(AnimationLayerNonCombatAdditive, 1);
        }
    }

    /// <summary>
    /// After the loop, both non-combat layers are set exactly to nonCombatWeightGoal. Every write
    /// is skipped once the Animator has been destroyed.
    /// </summary>
    private IEnumerator TransitionCombatAnimations(float combatWeightGoal, float nonCombatWeightGoal, float t)
    {
        float tRecip = 1f / t;
        float nonCombatWeightStart = thisAnimator.GetLayerWeight(AnimationLayerNonCombat);
        while (t > 0)
        {
            float nonCombatWeightT = Mathf.Lerp(nonCombatWeightStart, nonCombatWeightGoal, t * tRecip);
            if (thisAnimator)
            {
                thisAnimator.SetLayerWeight(AnimationLayerNonCombat, Mathf.Lerp(nonCombatWeightStart, nonCombatWeightGoal, nonCombatWeightT));
                thisAnimator.SetLayerWeight(AnimationLayerNonCombatAdditive, Mathf.Lerp(nonCombatWeightStart, nonCombatWeightGoal, nonCombatWeightT));
            }
            yield return null;
            t -= Time.deltaTime;
        }

        if (thisAnimator)
        {
            thisAnimator.SetLayerWeight(AnimationLayerNonCombat, nonCombatWeightGoal);
            thisAnimator.SetLayerWeight(AnimationLayerNonCombatAdditive, nonCombatWeightGoal);
        }
    }

    /// <summary>
    /// Triggers a face clutch with the free hands. Unarmed, it uses both hands when both arms are
    /// intact, or whichever arm remains. With a one-handed or thin two-handed weapon it uses the
    /// hand opposite the weapon hand, if intact; a thick two-handed weapon gets no trigger. Any
    /// arm-cut reaction is cancelled and a 10 s timeout is set.
    /// </summary>
    public void FaceClutchReaction()
    {
        if (IsDeadOrWillDie())
        {
            return;
        }

        inArmCutAnimation = false;
        forceStopFaceClutchAnimationTime = Time.time + 10;

        if (!weapon)
        {
            if (thisAnimator.isInitialized)
            {
                if (leftArmInTact && rightArmInTact)
                {
                    thisAnimator.SetTrigger(AnimationFaceClutchReactionBothHands);
                }
                else if (leftArmInTact)
                {
                    thisAnimator.SetTrigger(AnimationFaceClutchReactionLeftHand);
                }
                else if (rightArmInTact)
                {
                    thisAnimator.SetTrigger(AnimationFaceClutchReactionRightHand);
                }
            }
        }
        else if (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded ||
                 weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin)
        {
            if (thisAnimator.isInitialized)
            {
                if (leftHanded && rightArmInTact)
                {
                    thisAnimator.SetTrigger(AnimationFaceClutchReactionRightHand);
                }
                else if (!leftHanded && leftArmInTact)
                {
                    thisAnimator.SetTrigger(AnimationFaceClutchReactionLeftHand);
                }
            }
        }
    }

    /// <summary>
    /// Ignored for an arm already lost. Two-handed weapons are always dropped, a one-handed weapon
    /// only when the cut arm is its hand. The other arm, if intact, becomes the weapon hand, and
    /// losing both arms kills the enemy.
    /// </summary>
    public void ArmCutReaction(bool left)
    {
        if (left && !leftArmInTact)
        {
            return;
        }

        if (!left && !rightArmInTact)
        {
            return;
        }

        inFaceClutchAnimation = false;
        inArmCutAnimation = true;
        forceStopArmCutAnimationTime = Time.time + 6;
        if (thisAnimator && thisAnimator.isInitialized)
        {
            thisAnimator.SetTrigger(left ? AnimationArmCutReactionLeft : AnimationArmCutReactionRight);
        }

        if (weapon &&
            (weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick ||
             weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin))
        {
            DropWeapon();
        }
        else
        {
            if (leftHanded == left && weapon)
            {
                DropWeapon();
            }
        }

        if (left)
        {
            leftArmInTact = false;
            if (rightArmInTact)
            {
                SetHandedness(true);
            }
        }
        else
            if (!left)
        {
            rightArmInTact = false;
            if (leftArmInTact)
            {
                SetHandedness(false);
            }
        }

        if (!leftArmInTact && !rightArmInTact)
        {
            Kill();
        }
    }

    /// <summary>
    /// A weapon not yet in the scene is created through EntityManager.CreateWeapon; either way the
    /// result is attached to the weapon hand and the claim on weaponToPickUp is released. The hold
    /// is chosen by combat state and the Animator's weapon flags are set. A null weapon, or a
    /// two-handed one with an arm missing, only abandons the current fetch.
    /// </summary>
    public void AddWeapon(Weapon weapon, bool easy = true)
    {
        if (weapon != null)
        {
            if (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded || (leftArmInTact && rightArmInTact))
            {
                if (!weapon.existsInScene)
                {
                    this.weapon = EntityManager.CreateWeapon(weapon, easy);
                }
                else
                {
                    this.weapon = weapon;
                }

                Transform handTransform = HandTransform;
                this.weapon.PickUp(this, handTransform, null, true);
                if (weaponToPickUp)
                {
                    weaponToPickUp.claimed = false;
                }
                weaponToPickUp = null;
                weapon.claimed = true;

                if (inCombat)
                {
                    this.weapon.SetHandHold(true, true);
                }
                else
                {
                    this.weapon.SetHandHold(nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold, true);
                }
                this.weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
                // Collision between the body and the weapon is turned off one frame later;
                // DropWeapon turns it back on.
                StartCoroutine(IgnoreCollisionWithWeapon());

                thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThin, this.weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
                thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThick, this.weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
                thisAnimator.SetBool(AnimatorParamHasWeapon, true);
            }
            else
            {
                if (weaponToPickUp)
                {
                    weaponToPickUp.claimed = false;
                }
                weaponToPickUp = null;
                pickingUpWeapon = false;
            }
        }
        else
        {
            if (weaponToPickUp)
            {
                weaponToPickUp.claimed = false;
            }
            weaponToPickUp = null;
            pickingUpWeapon = false;
        }


        weaponToPickUpWhenStartingCombat = null;
    }

    /// <summary>
    /// After one frame, makes every enabled body collider ignore every enabled weapon collider,
    /// then re-snaps the weapon to the hand.
    /// </summary>
    private IEnumerator IgnoreCollisionWithWeapon()
    {
        yield return null;

        if (weapon)
        {
            int numWeaponColliders = weapon.childColliders.Length;
            int numChildColliders = childColliders.Length;
            for (int j = 0; j < numChildColliders; j++)
            {
                Collider childCollider = childColliders[j];
                if (childCollider != null && childCollider.enabled)
                {
                    for (int i = 0; i < numWeaponColliders; i++)
                    {
                        Collider wc = weapon.childColliders[i];
                        if (wc.enabled)
                        {
                            Physics.IgnoreCollision(childCollider, wc);
                        }
                    }
                }
            }

            Transform handTransform = HandTransform;
            weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
        }
    }

    /// <summary>
    /// A positive value ends DoAttack's first wait; zero or negative values are ignored.
    /// </summary>
    public void DoAttackDamage(float damage)
    {
        if (damage > 0)
        {
            waitingForAttackDamage = false;
        }
    }

    /// <summary>
    /// Only during an attack while upright: the held weapon if it is mid-attack, otherwise the
    /// punch weapon, starts hitting enemies and plays its swing sound.
    /// </summary>
    public void DoWooshSound(float sound)
    {
        if (isAttacking && !IsKnockedDown && sound > 0)
        {
            if (weapon && weapon.isAttacking)
            {
                weapon.StartAttackingEnemy();
                weapon.PlayWooshSound();
            }
            else if (leftHandPunchWeapon.isAttacking)
            {
                leftHandPunchWeapon.StartAttackingEnemy();
                leftHandPunchWeapon.PlayWooshSound();
            }
        }
    }

    /// <summary>
    /// Attack sequence: choose the hand and damage, fire the Attack trigger, wait up to 1.5 s for
    /// DoAttackDamage, hit the player if it is the target and the attack is still live, then wait
    /// up to 2 s for the attack to end.
    /// </summary>
    private IEnumerator DoAttack()
    {
        isAttacking = true;
        waitingForAttackDamage = true;

        if (weapon)
        {
            weapon.isAttacking = true;
        }
        else
        {
            // Unarmed non-boxers with both arms pick a random hand for each swing; the shared
            // punch weapon receives that hand's voxel weapon.
            if (!boxer && leftArmInTact && rightArmInTact)
            {
                SetHandedness(Random.value < 0.5f);
            }
            if (leftHanded)
            {
                leftHandPunchWeapon.voxelWeapons = leftHandVoxelWeapons;
            }
            else
            {
                leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
            }

            leftHandPunchWeapon.isAttacking = true;
        }

        // Damage to the player: a two-handed weapon's enemy damage with a random attack type; for
        // boxers a jab or a straight, also written into the punch weapon; otherwise a one-handed
        // weapon's damage or the 0.1 punch.
        float attackDamage = PunchDamage;
        if (weapon && (weapon.weaponHoldType != Weapon.WeaponHoldType.OneHanded))
        {
            attackDamage = weapon.damageAmountForEnemies;
            if (Random.value < 0.5f)
            {
                thisAnimator.SetTrigger(AnimationAttackType1);
            }
            else
            {
                thisAnimator.SetTrigger(AnimationAttackType2);
            }
        }
        else if (boxer)
        {
            if (Random.value < BoxerJabChance)
            {
                thisAnimator.SetTrigger(AnimationAttackType1);
                attackDamage = BoxerJabDamage;
            }
            else
            {
                thisAnimator.SetTrigger(AnimationAttackType2);
                attackDamage = BoxerStraightDamage;
            }

            leftHandPunchWeapon.minDamage = attackDamage;
            leftHandPunchWeapon.maxDamage = attackDamage;
            leftHandPunchWeapon.damageAmountForEnemies = attackDamage;
        }
        else
        {
            attackDamage = weapon ? weapon.damageAmountForEnemies : PunchDamage;
            thisAnimator.SetBool(AnimationAttackType1, false);
            thisAnimator.SetBool(AnimationAttackType2, false);
        }

        thisAnimator.SetTrigger(AnimationAttackTrigger);

        float waitingTime = MaxAttackDamageWaitTime;
        // This wait ends early on DoAttackDamage, death, knockdown or StopAttacking. On timeout
        // the attack is stopped, which also cancels the player hit below.
        while (isAttacking && !isDead && !IsKnockedDown && waitingForAttackDamage && waitingTime > 0)
        {
            yield return null;
            waitingTime -= Time.deltaTime;
        }

        if (waitingTime <= 0 && isAttacking)
        {
            StopAttacking();
        }

        waitingForAttackDamage = false;

        // The player is hit only when it is the target and the attack survived the wait. The reach
        // passed is the player's attack distance plus the held weapon's extra range.
        if (!IsDeadOrWillDie() && isAttacking && !IsKnockedDown &&
            EntityManager.MainPlayer &&
            target == EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.GetPunched(transform, attackDamage, target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0));
        }

        waitingTime = MaxAfterAttackDamageWaitTime;
        while (isAttacking && !isDead && !IsKnockedDown && waitingTime > 0)
        {
            yield return null;
            waitingTime -= Time.deltaTime;
        }

        if (isAttacking && waitingTime <= 0)
        {
            StopAttacking();
        }
    }

    public Vector3 Velocity { get { return navMeshAgent != null ? navMeshAgent.velocity : Vector3Zero; } }

    /// <summary>
    /// Any damaging hit starts combat instantly; knocked-down enemies skip the reaction. The hit
    /// point is taken into local space. For head hits from in front that land more than 0.2 below
    /// the head, z grows by twice the gap: a point 0.5 below after the 0.2 offset adds 1.0. The
    /// flattened, normalized direction times impactAnimationAmount drives ImpactX and ImpactZ.
    /// </summary>
    public void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f)
    {
        if (!inCombat && damage > 0)
        {
            StartCombat(0);
        }

        if (!IsKnockedDown)
        {
            impactAnimating = true;
            Vector3 animHitDir = transform.InverseTransformPoint(hitFromPoint);
            if (impactHead && animHitDir.z > 0)
            {
                if (hitFromPoint.y + 0.2f < bodyPartHead.transform.position.y)
                {
                    float heightAdjustment = Mathf.Abs((hitFromPoint.y + 0.2f) - bodyPartHead.transform.position.y);
                    animHitDir.z += Mathf.Abs(heightAdjustment * 2);
                }
            }
            animHitDir.y = 0;
            animHitDir.Normalize();

            if (thisAnimator.isInitialized)
            {
                thisAnimator.SetFloat(AnimationImpactX, animHitDir.x * impactAnimationAmount);
                thisAnimator.SetFloat(AnimationImpactZ, animHitDir.z * impactAnimationAmount);

                if (impactHead)
                {
                    thisAnimator.SetTrigger(AnimationImpactTrigger);
                }
                else if (impactBody)
                {
                    thisAnimator.SetTrigger(AnimationImpactBodyTrigger);
                }
            }

            StartCoroutine(EndImpactAnimation());
        }
    }

    /// <summary>
    /// Incremented by each EndImpactAnimation start. Older runs see a higher count and exit, so
    /// only the newest impact fades the layer and clears impactAnimating.
    /// </summary>
    private int impactAnimationCount = 0;

    /// <summary>
    /// Sets the impact layer to full weight and waits until its current state reaches 99% of its
    /// length. It then fades the weight from 1 to 0 at 4 per second, about 0.25 s or 15 frames at
    /// 60 fps.
    /// </summary>
    private IEnumerator EndImpactAnimation()
    {
        impactAnimationCount++;
        int thisImpact = impactAnimationCount;

        thisAnimator.SetLayerWeight(AnimationLayerImpact, 1);

        yield return null;

        while (thisAnimator && thisAnimator.GetCurrentAnimatorStateInfo(AnimationLayerImpact).normalizedTime < 0.99f)
        {
            yield return null;
            if (thisImpact < impactAnimationCount)
            {
                yield break;
            }
        }

        float t = 1;
        while (t >= 0)
        {
            if (t < 0)
            {
                t = 0;
            }

            if (thisAnimator)
            {
                thisAnimator.SetLayerWeight(AnimationLayerImpact, t);
            }

            t -= Time.deltaTime * 4;
            yield return null;
            if (thisImpact < impactAnimationCount)
            {
                yield break;
            }
        }

        if (thisAnimator)
        {
            thisAnimator.SetLayerWeight(AnimationLayerImpact, 0);
        }
        impactAnimating = false;
    }

    /// <summary>
    /// Starting-weapon handling, combat start and retargeting run before health changes, and death
    /// itself waits for LateUpdate.
    /// </summary>
    public void Damage(float amount, Vector3 hitPoint, Vector3 force, IEnemyTarget hittingCharacter)
    {
        timesHit++;
        // A must-pick-up starting weapon is attached immediately. Otherwise, while a starting
        // weapon is set, the first two hits cancel any walk to a weapon and push the next search
        // one interval back.
        if (weaponToPickUpWhenStartingCombat)
        {
            if (mustPickUpStartingWeapon)
            {
                AddWeapon(weaponToPickUpWhenStartingCombat);

                if (weaponToPickUp != null && weaponToPickUp == weaponToPickUpWhenStartingCombat)
                {
                    weaponToPickUp.claimed = false;
                    weaponToPickUp = null;
                }
            }
            else
                if (weaponToPickUp && timesHit < 3)
            {
                weaponToPickUp.claimed = false;
                weaponToPickUp = null;
                nextCheckForWeaponTime = Time.time + (emotionalState == EmotionalState.Normal ? SearchForWeaponFrequency : SearchForWeaponFrequencyMad);
            }
        }

        if (enterCombatOnceHit)
        {
            if (ragdolledAtStart)
            {
                StartCombat(0);
            }
            else
            {
                StartCombat(0.3f);
            }
        }

        EntityManager.StartCombat();

        // Unless enemies are set to kill each other, a hit retargets this enemy to the hitter; an
        // enemy already fighting the player keeps the player when hit by others.
        if (!CheatsManager.EnemiesKillEachother)
        {
            if (hittingCharacter == CharacterManager.player || target != CharacterManager.player)
            {
                CharacterManager.SetEnemyTarget(this, hittingCharacter);
            }
        }

        // A hit just before an attack delays it: below 0.15 s left, up to 0.25 s is added (0.1 for
        // boxers). Example: 0.05 s left and a draw of 0.6 gives 0.05 + 0.15 = 0.2 s.
        if (!boxer)
        {
            if (timeUntilNextAttack < 0.15f)
            {
                timeUntilNextAttack += Random.value * 0.25f;
            }
        }
        else
        {
            if (timeUntilNextAttack < 0.15f)
            {
                timeUntilNextAttack += Random.value * 0.1f;
            }
        }

        if (force.sqrMagnitude > hitForce.sqrMagnitude)
        {
            this.hitPoint = hitPoint;
            hitForce = force;
        }

        health -= amount;
        health = health < 0 ? 0 : health;

        // Surviving hits wince and may trigger the anger roll. Turning Angry sets speedMod to 1
        // and, if no weapon is being fetched, moves the next search 2 s earlier (5 − 3).
        if (health > 0)
        {
            Wince();
            if (emotionalState == EmotionalState.Normal && health < MaxHealthBeforeAngry)
            {
                if (Random.value < Mathf.Lerp(AngerChanceAtZero, AngerChanceAtMax, health * MaxHealthBeforeAngryRecip))
                {
                    emotionalState = EmotionalState.Angry;
                    speedMod = 1;
                    if (!weaponToPickUp)
                    {
                        nextCheckForWeaponTime -= SearchForWeaponFrequency - SearchForWeaponFrequencyMad;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True as soon as health reaches 0, before LateUpdate's Kill sets isDead; reactions and blinks
    /// check this.
    /// </summary>
    public bool IsDeadOrWillDie()
    {
        return health <= 0 || isDead;
    }

    /// <summary>
    /// Stops a running attack, clears the Animator weapon flags, drops the weapon with a random
    /// spin of strength 1–20, and restores collisions with the body. weapon ends up null either
    /// way.
    /// </summary>
    public void DropWeapon()
    {
        if (weapon)
        {
            if (isAttacking)
            {
                StopAttacking();
            }

            if (thisAnimator && thisAnimator.isInitialized)
            {
                thisAnimator.SetBool(AnimatorParamHasWeapon, false);
                thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThin, false);
                thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThick, false);
            }

            weapon.Drop();
            weapon.AddTorque(Random.onUnitSphere * Random.Range(1f, 20f));

            int numWeaponColliders = weapon.childColliders.Length;
            int numChildColliders = childColliders.Length;
            for (int j = 0; j < numChildColliders; j++)
            {
                Collider childCollider = childColliders[j];
                if (childCollider != null && childCollider.enabled)
                {
                    for (int i = 0; i < numWeaponColliders; i++)
                    {
                        Collider wc = weapon.childColliders[i];
                        if (wc != null && wc.enabled)
                        {
                            Physics.IgnoreCollision(childCollider, wc, false);
                        }
                    }
                }
            }
        }

        weapon = null;
    }

    /// <summary>
    /// Inspector context-menu entry; kills with no hit point and no force.
    /// </summary>
    [ContextMenu("Kill")]
    public void Kill()
    {
        Kill(Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// The fetch claim is released before the isDead check, so repeated calls still release it;
    /// everything after the check runs once.
    /// </summary>
    public void Kill(Vector3 hitPoint, Vector3 applyForce)
    {
        EntityManager.StartCombat();

        if (weaponToPickUp)
        {
            weaponToPickUp.claimed = false;
            weaponToPickUp = null;
        }

        if (isDead)
        {
            return;
        }

        isDead = true;

        CharacterManager.EnemiesKilled++;
        CharacterManager.RemoveEnemy(this);

        // The kill sound plays only at the normal time scale.
        if (TimeScaleManager.DesiredTimeScale == 1)
        {
          JALVIRIOSoundManager.PlayOneShot2D(EnemyKilledSound, EntityManager.MainPlayerTransform.position, JALVIRIOSoundManager.SoundType.Effect);
        }

        // Forces the renderers back on before deregistering, so the body stays drawn once no LOD
        // callbacks arrive.
        LODStateChanged(true, 0);

        if (lodIndex >= 0)
        {
            LODCullingManager.DeregisterLODObject(lodIndex);
        }
        lodIndex = -1;

        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.AddSpecial(2f);
            EntityManager.MainPlayer.EnemyKilled();
        }

        DropWeapon();
        // Upright enemies are force-ragdolled. A knocked-down enemy that is already ragdolled
        // takes EnableRagdoll's early return and gets no new force.
        EnableRagdoll(applyForce, hitPoint, !IsKnockedDown);

        // Voxel objects are unparented from the body. The hips joint, the agent helper, the
        // Animator and the punch weapon objects are destroyed, and setting enabled to false runs
        // OnDisable.
        int numVoxelObjects = voxelObjects.Length;
        for (int i = 0; i < numVoxelObjects; i++)
        {
            if (voxelObjects[i])
            {
                voxelObjects[i].transform.SetParent(null);
                voxelObjects[i].IgnoreOthers(2f);
            }
        }

        if (hips)
        {
            Joint joint = hips.GetComponent<Joint>();
            if (joint)
            {
                Destroy(joint);
            }
        }
        if (navMeshAgent)
        {
            Destroy(navMeshAgent.gameObject);
        }

        StartCoroutine(EndImpactAnimation());

        Destroy(thisAnimator);
        if (leftHandPunchWeapon && leftHandPunchWeapon.voxelWeapons != null)
        {
            int numWeapons = leftHandPunchWeapon.voxelWeapons.Length;
            for (int i = 0; i < numWeapons; i++)
            {
                if (leftHandPunchWeapon.voxelWeapons[i])
                {
                    Destroy(leftHandPunchWeapon.voxelWeapons[i].gameObject);
                }
            }
            Destroy(leftHandPunchWeapon);
        }
        enabled = false;
    }

    /// <summary>
    /// Returns false only when the enemy cannot be knocked down. Otherwise it starts combat,
    /// abandons any fetch and drops the weapon if configured. Unless ragdolled at start, it
    /// ragdolls for 4–7 s with upward force scaled by 1.5 (y 4 becomes 6) and restarts the recovery
    /// coroutine.
    /// </summary>
    public bool Knockdown(Vector3 applyForce, Vector3 forceAtPosition)
    {
        if (!canBeKnockedDown)
        {
            return false;
        }

        if (!inCombat)
        {
            StartCombat(0);
        }

        if (weaponToPickUp)
        {
            weaponToPickUp.claimed = false;
            weaponToPickUp = null;
        }

        if (dropsWeaponOnKnockDown)
        {
            DropWeapon();
        }

        if (!ragdolledAtStart)
        {
            knockedDownTime = Random.Range(4f, 7f);

            if (applyForce.y > 0)
            {
                applyForce.y *= 1.5f;
            }
            EnableRagdoll(applyForce, forceAtPosition, true);

            StopCoroutine("RecoverFromKnockdown");
            StartCoroutine("RecoverFromKnockdown");
        }

        return true;
    }

    /// <summary>
    /// Without force, an enemy already ragdolled is left alone; with force, the ragdoll is forced.
    /// Attacks and reactions stop, a nonzero force is applied, the face turns dead or wince, and
    /// extra objects separate. The agent is disabled so LateUpdate makes it follow the body.
    /// </summary>
    private void EnableRagdoll(Vector3 applyForce, Vector3 forceAtPosition, bool force = false)
    {
        if (isAttacking)
        {
            StopAttacking();
        }

        inFaceClutchAnimation = false;
        inArmCutAnimation = false;
        if (!force)
        {
            if (ragdoll.state == Ragdoll.RagdollState.ragdolled)
            {
                return;
            }

            ragdoll.Ragdolled = true;
        }
        else
        {
            ragdoll.ForceRagdoll();
        }

        if (applyForce.sqrMagnitude != 0)
        {
            ragdoll.ApplyForceToRagdoll(applyForce, forceAtPosition, 0.5f);
        }

        SetFace(isDead ? FaceDead : FaceWince);

        if (voxelObjects != null)
        {
            int numVoxelObjects = voxelObjects.Length;
            for (int i = 0; i < numVoxelObjects; i++)
            {
                voxelObjects[i].SeparateExtraObjects();
            }
        }

        navMeshAgent.enabled = false;
    }

    /// <summary>
    /// Restores the animated body and the handedness flag; ResumeCharacter re-enables the agent
    /// after the enemy gets up.
    /// </summary>
    private void DisableRagdoll()
    {
        ragdoll.Ragdolled = false;
        StartCoroutine(ResumeCharacter());

        thisAnimator.SetBool(AnimatorParamRightHanded, !leftHanded);
    }

    /// <summary>
    /// Draws a new attack delay, waits for Update's countdown of knockedDownTime, then gets up
    /// unless the enemy has died.
    /// </summary>
    private IEnumerator RecoverFromKnockdown()
    {
        SetTimeUntilNextAttack();

        while (knockedDownTime > 0)
        {
            if (isDead)
            {
                yield break;
            }
            yield return null;
        }

        if (isDead)
        {
            yield break;
        }

        DisableRagdoll();
    }

    /// <summary>
    /// Waits for the ragdoll to report animated, then 1.5 s more, then restores the face and the
    /// agent only if the enemy is still alive and still animated.
    /// </summary>
    private IEnumerator ResumeCharacter()
    {
        while (ragdoll.state != Ragdoll.RagdollState.animated)
        {
            if (isDead)
            {
                yield break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1.5f);

        if (isDead)
        {
            yield break;
        }

        if (ragdoll.state == Ragdoll.RagdollState.animated)
        {
            SetFace(emotionalState == EmotionalState.Normal ? FaceNormal : FaceMad);
            navMeshAgent.enabled = true;
        }
    }

    /// <summary>
    /// Resets the wince time. Only one WinceFace runs at a time, so a further hit extends the
    /// current wince instead of starting another.
    /// </summary>
    public void Wince()
    {
        if (isDead)
        {
            return;
        }

        winceTimeRemaining = Random.Range(WinceTimeMin, WinceTimeMax);

        if (!isWincing)
        {
            StartCoroutine(WinceFace());
        }
    }

    /// <summary>
    /// Shows the wince face until the remaining time runs out, then restores the normal or mad face
    /// unless the enemy is dead or down.
    /// </summary>
    private IEnumerator WinceFace()
    {
        isWincing = true;
        SetFace(FaceWince);

        while (winceTimeRemaining > 0)
        {
            if (isDead)
            {
                yield break;
            }

            winceTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        if (!isDead && !IsKnockedDown)
        {
            SetFace(emotionalState == EmotionalState.Normal ? FaceNormal : FaceMad);
        }
        isWincing = false;
    }

    /// <summary>
    /// Puts the matching material of the chosen head group on every head renderer; any other face
    /// code leaves the materials as they are.
    /// </summary>
    private void SetFace(byte faceType)
    {
        currentFaceType = faceType;
        int numHeadRenderers = headRenderers.Length;
        for (int i = 0; i < numHeadRenderers; i++)
        {
            Renderer headRenderer = headRenderers[i];
            if (headRenderer)
            {
                if (faceType == FaceNormal)
                {
                    headRenderer.sharedMaterial = headMaterialGroup.face;
                }
                else
                {
                    if (faceType == FaceWince)
                    {
                        headRenderer.sharedMaterial = headMaterialGroup.faceWince;
                    }
                    else
                    {
                        if (faceType == FaceMad)
                        {
                            headRenderer.sharedMaterial = headMaterialGroup.faceMad;
                        }
                        else
                        {
                            if (faceType == FaceDead)
                            {
                                headRenderer.sharedMaterial = headMaterialGroup.faceDead;
                            }
                            else
                            {
                                if (faceType == FaceBlink)
                                {
                                    headRenderer.sharedMaterial = headMaterialGroup.faceBlink;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: a destination change of (0, 0, 0.005) squares to 0.000025, under 0.0001, so no new
    /// path is calculated, while a 0.02 change does trigger one. The stored destination updates in
    /// both cases.
    /// </summary>
    public void SetDestination(Vector3 destination)
    {
        Vector3 distance = destination - this.destination;
        this.destination = destination;

        if (distance.x * distance.x + distance.y * distance.y + distance.z * distance.z > MinDestinationChangeSqr)
        {
            RecalculatePath();
        }
    }

    /// <summary>
    /// Sets the speed to standardSpeed without speedMod; Update applies the modified speed on the
    /// next combat frame.
    /// </summary>
    public void StartMoving()
    {
        stopped = false;
        if (navMeshAgent)
        {
            navMeshAgent.speed = standardSpeed;
        }
    }

    /// <summary>
    /// Zeroes both speed and current velocity, so the agent halts at once.
    /// </summary>
    public void StopMoving()
    {
        stopped = true;
        if (navMeshAgent)
        {
            navMeshAgent.speed = 0;
        }
        if (navMeshAgent)
        {
            navMeshAgent.velocity = new Vector3();
        }
    }

    /// <summary>
    /// Works only with an enabled agent. If the exact destination has no path, it retries from the
    /// nearest NavMesh point within 2 units across all areas; if that retry fails, the current path
    /// is kept.
    /// </summary>
    public void RecalculatePath()
    {
        if (navMeshAgent.enabled)
        {
            bool setDestination = true;

            NavMeshPath path = new NavMeshPath();
            if (!navMeshAgent.CalculatePath(destination, path))
            {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(destination, out hit, 2, -1))
                {
                    if (!navMeshAgent.CalculatePath(hit.position, path))
                    {
                        setDestination = false;
                        Debug.DrawLine(transform.position, transform.position + Vector3.up * 5, Color.yellow, 0.2f);
                    }
                }
            }

            if (setDestination)
            {
                Debug.DrawLine(transform.position, transform.position + Vector3.up * 2.5f, Color.cyan, 0.2f);
                navMeshAgent.SetPath(path);
            }
        }
    }

    /// <summary>
    /// Scratch direction shared by MoveUpdate and RotateToFacePickup.
    /// </summary>
    private Vector3 dirToTarget;

    /// <summary>
    /// When stopped with a target and no weapon to fetch, turns toward the target on the horizontal
    /// plane at deltaTime × angularSpeed × 0.2. The helper's rotation is written too, keeping the
    /// agent in step for when the enemy moves again.
    /// </summary>
    public void MoveUpdate()
    {
        if (stopped)
        {
            if (target != null && weaponToPickUp == null)
            {
                Vector3 targetPos = target.GetTargetPosition();
                Vector3 myPos = transform.position;
                dirToTarget.x = targetPos.x - myPos.x;
                dirToTarget.y = 0;
                dirToTarget.z = targetPos.z - myPos.z;

                if (dirToTarget.x != 0 || dirToTarget.z != 0)
                {
                    float inverseDist = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
                    dirToTarget.x *= inverseDist;
                    dirToTarget.z *= inverseDist;

                    Quaternion lerpingQuat = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dirToTarget), Time.deltaTime * navMeshAgent.angularSpeed * 0.2f);
                    transform.rotation = lerpingQuat;
                    navMeshAgentTransform.rotation = lerpingQuat;
                }
            }
        }
    }

    private static void SetLayerRecursive(GameObject gameobject, int layer)
    {
        Transform[] transforms = gameobject.GetComponentsInChildren<Transform>();
        int numTransforms = transforms.Length;
        for (int i = 0; i < numTransforms; i++)
        {
            if (transforms[i].GetComponent<VoxelWeapon>())
            {
                return;
            }
            transforms[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Editor context-menu helper that calls Setup on every connected transform of every child
    /// VoxelObject.
    /// </summary>
    [ContextMenu("SetupVoxelObjectValues")]
    private void SetupVoxelObjectValues()
    {
        VoxelObject[] vObjects = GetComponentsInChildren<VoxelObject>();
        int numVObjects = vObjects.Length;
        for (int i = 0; i < numVObjects; i++)
        {
            for (int j = 0; j < vObjects[i].connectedTransforms.Length; j++)
            {
                vObjects[i].connectedTransforms[j].Setup();
            }
        }
    }

    private static Color[] DebugColours = new Color[] { Color.red, Color.green, Color.blue, Color.gray, Color.black };
    /// <summary>
    /// Editor gizmos: the LOD sphere coloured by distance layer (five colours for layers 0–4),
    /// cubes above the head for active reactions, and two offset lines to the target, plus a black
    /// box when the target is the player.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (lodDistance >= 0)
        {
            Gizmos.color = DebugColours[lodDistance];
            Gizmos.DrawWireSphere(centerPoint, 1);
        }

        if (inArmCutAnimation)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawCube(transform.position + Vector3.up * 2, Vector3.one * 0.5f);
        }

        if (inFaceClutchAnimation)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawCube(transform.position + Vector3.up * 2.5f, Vector3.one * 0.5f);
        }

        if (target != null)
        {
            if (target == CharacterManager.player)
            {
                Gizmos.color = Color.black;
                Gizmos.DrawCube(transform.position + Vector3.up, new Vector3(0.5f, 1, 0.5f));
            }
            else
            {
                Gizmos.color = Color.magenta;
            }

            Vector3 dir = (target.GetTargetPosition() - transform.position).normalized;
            dir = Vector3.Cross(dir, Vector3.up);
            Gizmos.DrawLine(transform.position + dir * 0.1f, target.GetTargetPosition());
            Gizmos.DrawLine(transform.position - dir * 0.1f, target.GetTargetPosition());
        }
        else
        {
            Gizmos.color = Color.black;
            Gizmos.DrawWireCube(transform.position, new Vector3(0.2f, 0.2f, 0.2f));
        }
    }

    /// <summary>
    /// Face materials for each expression SetFace can show, plus an optional body pool that
    /// replaces randomBodyMaterials when this group is chosen.
    /// </summary>
    [System.Serializable]
    public struct HeadMaterialGroup
    {
        public Material face;
        public Material faceWince;
        public Material faceDead;
        public Material faceMad;
        public Material faceBlink;

        public BodyMaterialGroup[] randomBodyMaterials;
    }

    [System.Serializable]
    public struct BodyMaterialGroup
    {
        public Material voxelMaterial;
        public Material nonVoxelMaterial;
    }

    /// <summary>
    /// chance is compared with Random.value in OnEnable, so 0.25 means a 25% chance to attach.
    /// </summary>
    [System.Serializable]
    public struct ExtraObject
    {
        public ExtraEnemyObject extraEnemyObject;
        public float chance;
    }

    /// <summary>
    /// Normal uses the slower attack and search timings and blinks; Angry uses the faster ones and
    /// the mad face.
    /// </summary>
    public enum EmotionalState
    {
        Normal,
        Angry
    }

    /// <summary>
    /// Holds the same fields OnEnable copies when readFromInstanceSettings is set, so a field added
    /// here also needs a matching copy line there.
    /// </summary>
    [System.Serializable]
    public class EnemyInstanceSettings
    {
        public EnemyNonCombatAnimation nonCombatAnimaton = null;
        public Weapon sittingOnWeapon = null;
        public Enemy.HeadMaterialGroup[] overrideHeadMaterial;
        public Material overrideBodyMaterial;
        public Material overrideBodyMaterialNonVoxel;
        public Weapon weaponToPickUpWhenStartingCombat = null;
        public bool mustPickUpStartingWeapon = false;
        public bool enterCombatOnceHit = false;
        public Enemy[] enterCombatWithOthers = null;
        public Weapon[] enterCombatWhenWeaponPickedUp = null;
        public bool attackPlayerFirst = false;
        public Enemy.EmotionalState emotionalState = Enemy.EmotionalState.Normal;
        public bool ragdolledAtStart = false;
        public bool boxer;
        public bool boxerGloves;
        public Enemy.ExtraObject[] extraObjects;
        public float health = 1f;
        public float overrideSpeed = -1f;
        public float attackSpeedMultiplier = 1f;
        public float thrownDamageMultiplier = 1f;
        public bool canBeKnockedDown = true;
        public bool dropsWeaponOnKnockDown = true;
        public bool canPickUpWeapons = true;
        public int faction = -1;
    }
}
