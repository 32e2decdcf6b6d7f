/*
 * Drives the first-person player's hands each frame: it reads input to highlight and pick up
 * weapons or press world buttons, to block, to jab, punch, kick, stab or swing, to charge and
 * throw or drop the held weapon, and in sniping mode to fire finger-gun smites at enemies. Update
 * decides which action starts and launches a coroutine for it. The coroutines advance the shared
 * weaponAnimationT and weaponAnimationState, and LateUpdate reads that state to interpolate the
 * weapon between anchor transforms before passing the pose to the held weapon. While isAttacking
 * or isSniping is true, Update takes no new action input and instead times out bare-hand attacks
 * and handles sniping. Bare-hand attacks also toggle limb renderers and colliders and swap the
 * motion-effect culling mask, and glow copies of the limb meshes show the rage effect.
 */
using System.Collections;
using UnityEngine;

public class WeaponAttack : MonoBehaviour
{
    /// <summary>
    /// FIRE1 held longer than this many seconds counts as a held attack (swing or punch); a release
    /// before then counts as a tap (stab or jab). For example, a release after 0.1 s stabs, while
    /// still holding at 0.25 s starts a swing.
    /// </summary>
    private const float StabAttackReleaseTime = 0.2f;
    private const float AnimationSpeed = 1.5f;
    private const float JabAnimationSpeed = 1.75f;

    private const float AttackExitTransitionDuration = 0.1f;
    /// <summary>
    /// Rate of the timeBlocking blend per second, so blocking fully in or out takes 1 / 5 = 0.2 s.
    /// </summary>
    private const float BlockSpeed = 5f;

    /// <summary>
    /// Durations in seconds that Update compares against timeSinceJab, timeSincePunch and
    /// timeSinceKick to decide when a bare-hand attack has ended.
    /// </summary>
    private const float JabLength = 0.4045714f;
    private const float PunchLength = 0.6666667f;
    private const float KickLength = 0.61333334f;

    /// <summary>
    /// Delays in seconds between triggering a bare-hand attack and enabling that limb's hit
    /// detection, waited out by the attack coroutines.
    /// </summary>
    private const float JabDamageStart = 0.033333335f;
    private const float PunchDamageStart = 0.16666667f;
    private const float KickDamageStart = 0.23333333f;

    /// <summary>
    /// Random.value above 0.1 picks the normal punch, so roughly one held punch in ten plays the
    /// uppercut.
    /// </summary>
    private const float UppercutChance = 0.1f;

    /// <summary>
    /// A smitten enemy with health at or below this value is killed outright; otherwise it takes at
    /// least this much damage.
    /// </summary>
    private const float MaxHealthForSniperKill = 1.5f;
    /// <summary>
    /// Minimum seconds between smites on one enemy, and also the base of the beam delay inside
    /// Smite.
    /// </summary>
    private const float TimeBetweenSmites = 1f;

    /// <summary>
    /// Throw force is lerped by throwCharge: a charge of 0.5 gives 20 times the weapon's
    /// throwForceMod along the camera's forward direction.
    /// </summary>
    private const float ThrowWeaponForceMin = 10f;
    private const float ThrowWeaponForceMax = 30f;

    /// <summary>
    /// Throw damage multiplier, lerped by the same charge: 0.5 gives 0.65.
    /// </summary>
    private const float ThrowDamageMultiplierMin = 0.3f;
    private const float ThrowDamageMultiplierMax = 1f;

    /// <summary>
    /// throwCharge rises by this much per second, so holding THROW reaches full charge in about
    /// 0.77 s.
    /// </summary>
    private const float ThrowChargeSpeed = 1.3f;

    /// <summary>
    /// Names of animator parameters and states; most are hashed in Awake, while Idle, RiseUp and
    /// Berserk are compared by state name.
    /// </summary>
    private const string AnimationBlock = "Block";
    private const string AnimationJab = "Jab";
    private const string AnimationPunch = "Punch";
    private const string AnimationUppercut = "Uppercut";
    private const string AnimationKick = "Kick";
    private const string AnimationIdle = "Idle";
    private const string AnimationShoot = "Shoot";
    private const string AnimationFlex = "Flex";
    private const string AnimationBerserk = "Berserk";
    private const string AnimationSmiteHandDrop = "SmiteHandDrop";
    private const string AnimationSmiteFinished = "SmiteFinished";
    private const string AnimationRiseUp = "RiseUp";
    private const string AnimationLowerDown = "LowerDown";

    /// <summary>
    /// Hashes filled in Awake so the per-frame SetTrigger and SetBool calls avoid hashing strings.
    /// </summary>
    private int animationHashBlock;
    private int animationHashJab;
    private int animationHashPunch;
    private int animationHashUppercut;
    private int animationHashKick;
    private int animationHashShoot;
    private int animationHashFlex;
    private int animationHashBerserk;
    private int animationHashSmiteHandDrop;
    private int animationHashSmiteFinished;
    private int animationHashRiseUp;
    private int animationHashLowerDown;

    /// <summary>
    /// weaponHold is the resting pose; the stab, swing and overhead transforms are keyframes that
    /// LateUpdate interpolates between, and blockPoint is the blocking pose.
    /// </summary>
    public Transform weaponHold;
    public Transform stab1;
    public Transform stab2;
    public Transform swing1;
    public Transform swing2;
    public Transform swing3;
    /// <summary>
    /// Set when a swing starts if the player is jumping or recently crouched; it selects the
    /// overhead keyframes and speeds in Swing and LateUpdate.
    /// </summary>
    bool overheadSwing;
    public Transform overhead1;
    public Transform overhead2;
    public Transform overhead3;
    public Transform blockPoint;
    public WeaponBase currentWeapon;
    public GameObject hands;
    /// <summary>
    /// Limb renderers whose meshes are cloned for the glow effect and toggled together with the
    /// limb colliders.
    /// </summary>
    public Renderer[] feetRenderers;
    public Renderer[] armRenderers;

    public Collider[] feetColliders;
    public Collider[] armColliders;
    public Animator handsAnimator;
    /// <summary>
    /// armsWeapon handles jabs, punchWeapon handles punches, and footWeapon handles kicks.
    /// </summary>
    public ArmsWeapon armsWeapon;
    public ArmsWeapon punchWeapon;
    public ArmsWeapon footWeapon;
    /// <summary>
    /// Glow clones of the arm meshes followed by those of the feet, built once by
    /// InitGlowRenderers.
    /// </summary>
    Renderer[] glowRenderers;

    public GameObject fingerGun;
    public Animator fingerGunAnimator;

    public Material glowInner;
    public Material glowOuter;

    /// <summary>
    /// Copies of glowOuter created at runtime whose intensity SetGlowRenderers drives; OnDestroy
    /// frees them.
    /// </summary>
    Material[] glowOuterInstances;

    int GlowIntensityProperty;

    /// <summary>
    /// Weapon pose computed in LateUpdate and handed to the weapon; the stab and swing coroutines
    /// also snapshot it at the start of their recovery phase.
    /// </summary>
    private Vector3 weaponPosition = new Vector3();
    private Vector3 weaponForward = Vector3.forward;
    private Vector3 weaponUp = Vector3.up;

    /// <summary>
    /// Phase of the current stab or swing, which LateUpdate uses to choose the pair of poses to
    /// blend; None keeps the weapon at weaponHold.
    /// </summary>
    private const int WeaponAnimationState_None = 0;
    private const int WeaponAnimationState_Stab1 = 1;
    private const int WeaponAnimationState_Stab2 = 2;
    private const int WeaponAnimationState_Stab3 = 3;
    private const int WeaponAnimationState_Swing1 = 4;
    private const int WeaponAnimationState_Swing2 = 5;
    private const int WeaponAnimationState_Swing3 = 6;
    private const int WeaponAnimationState_Swing4 = 7;

    /// <summary>
    /// Shader properties copied from each highlight material onto the matching glow copy.
    /// </summary>
    const string _GrowVectorXS = "_GrowVectorX";
    const string _GrowVectorYS = "_GrowVectorY";
    const string _GrowVectorZS = "_GrowVectorZ";
    const float MinDistanceForFixPosition = 0.3f;
    const float MinDistanceForFixPositionSqr = 0.3f;

    public Transform weaponParent;

    /// <summary>
    /// weaponPickupMask serves the main targeting ray and most sphere casts; weaponOnlyPickupMask
    /// serves the first sphere cast, whose hit is then confirmed against weaponPickupMask.
    /// </summary>
    public LayerMask weaponPickupMask;
    public LayerMask weaponOnlyPickupMask;

    /// <summary>
    /// isAttacking blocks new action input in Update and moves the weapon off its resting pose in
    /// LateUpdate; isKicking makes the kick time out on its own timer.
    /// </summary>
    private bool isAttacking;
    private bool isKicking;

    /// <summary>
    /// True only during the thrust phase of Stab.
    /// </summary>
    [System.NonSerialized]
    public bool isStabbing;

    /// <summary>
    /// True from the start of a swing until its recovery finishes.
    /// </summary>
    [System.NonSerialized]
    public bool isSwinging;

    /// <summary>
    /// Set through HitSomething; the thrust and swing phases stop early once it is true.
    /// </summary>
    public bool hitSomething;
    public bool dontSetLayer;

    private bool isSniping;

    private Camera mainCamera;

    /// <summary>
    /// Progress from 0 to 1 within the current phase, reset at the start of each phase.
    /// </summary>
    private int weaponAnimationState;
    private float weaponAnimationT;

    /// <summary>
    /// Real time of the last FIRE1 press, so the hold length ignores time scale.
    /// </summary>
    private float attackStartTime;
    /// <summary>
    /// Seconds since the last jab, punch and kick, advanced at the end of every Update.
    /// </summary>
    private float timeSinceJab;
    private float timeSincePunch;
    private float timeSinceKick;

    /// <summary>
    /// Static, so all instances share them; Awake resets them, and timeSinceSwing advances with
    /// unscaled time.
    /// </summary>
    public static int timesSwung = 0;
    public static float timeSinceSwing = 0;

    /// <summary>
    /// Blend from 0 to 1 toward blockPoint.
    /// </summary>
    private float timeBlocking;

    /// <summary>
    /// Throw strength from 0 to 1, built up while THROW is held.
    /// </summary>
    [System.NonSerialized]
    public float throwCharge;

    /// <summary>
    /// The punching mask replaces the normal one while a bare-hand attack runs and is restored when
    /// it times out.
    /// </summary>
    public LayerMask amplifyMotionEffectMaskNormal;
    public LayerMask amplifyMotionEffectMaskPunching;

    AmplifyMotionEffect amplifyMotionEffect;

    private void Awake()
    {
        // Awake runs before OnEnable and Start, so the hashes are ready before any animator call.
        animationHashBlock = Animator.StringToHash(AnimationBlock);
        animationHashJab = Animator.StringToHash(AnimationJab);
        animationHashPunch = Animator.StringToHash(AnimationPunch);
        animationHashUppercut = Animator.StringToHash(AnimationUppercut);
        animationHashKick = Animator.StringToHash(AnimationKick);
        animationHashShoot = Animator.StringToHash(AnimationShoot);
        animationHashFlex = Animator.StringToHash(AnimationFlex);
        animationHashBerserk = Animator.StringToHash(AnimationBerserk);
        animationHashRiseUp = Animator.StringToHash(AnimationRiseUp);
        animationHashLowerDown = Animator.StringToHash(AnimationLowerDown);
        animationHashSmiteHandDrop = Animator.StringToHash(AnimationSmiteHandDrop);
        animationHashSmiteFinished = Animator.StringToHash(AnimationSmiteFinished);

        GlowIntensityProperty = Shader.PropertyToID("_Intensity");

        // Resets the shared swing counters for each new instance.
        timeSinceSwing = 0f;
        timesSwung = 0;
    }

    private void OnEnable()
    {
        // Caches the main camera and its motion effect, which Update and the attack coroutines
        // use.
        mainCamera = Camera.main;
        amplifyMotionEffect = mainCamera.GetComponentInChildren<AmplifyMotionEffect>();

        // Limbs start hidden; Start shows the arms if no weapon is held.
        SetArmVisibility(false);
        SetLegVisibility(false);
        fingerGun.SetActive(false);

        footWeapon.isKick = true;
        // dontSetLayer lets the object keep its own layer.
        if (!dontSetLayer)
        {
            gameObject.layer = LayerMask.NameToLayer("VoxelWeapon");
        }

        // Glow clones are built only on the first enable, so re-enabling does not add duplicates.
        if (glowRenderers == null)
        {
            InitGlowRenderers();
        }
    }

    /// <summary>
    /// Frees the runtime material copies, which are not released together with the GameObject.
    /// </summary>
    private void OnDestroy()
    {
        if (glowOuterInstances != null && glowOuterInstances.Length > 0)
        {
            for (int i = 0; i < glowOuterInstances.Length; i++)
            {
                DestroyImmediate(glowOuterInstances[i]);
            }
        }
    }

    /// <summary>
    /// Builds one material list parallel to EntityManager.Instance.HightlightMaterials: each slot
    /// except the last becomes a fresh copy of glowOuter carrying the grow values of the matching
    /// highlight material with intensity 0, and the last slot reuses the highlight material itself.
    /// With three highlight materials, for example, slots 0 and 1 are copies and slot 2 is shared.
    /// Each arm and foot renderer then gets a disabled child that draws the same mesh with that
    /// list.
    /// </summary>
    private void InitGlowRenderers()
    {
        int growXPropertyID = Shader.PropertyToID(_GrowVectorXS);
        int growYPropertyID = Shader.PropertyToID(_GrowVectorYS);
        int growZPropertyID = Shader.PropertyToID(_GrowVectorZS);

        Material[] materialList = new Material[EntityManager.Instance.HightlightMaterials.Length];
        int materialCount = materialList.Length;

        int instanceLastIndex = materialCount - 1;

        glowOuterInstances = new Material[instanceLastIndex];
        for (int m = 0; m < instanceLastIndex; m++)
        {
            Material glowOuterOriginal = EntityManager.Instance.HightlightMaterials[m];
            glowOuterInstances[m] = new Material(this.glowOuter);
            glowOuterInstances[m].SetFloat(growXPropertyID, glowOuterOriginal.GetFloat(growXPropertyID));
            glowOuterInstances[m].SetFloat(growYPropertyID, glowOuterOriginal.GetFloat(growYPropertyID));
            glowOuterInstances[m].SetFloat(growZPropertyID, glowOuterOriginal.GetFloat(growZPropertyID));
            glowOuterInstances[m].SetFloat(GlowIntensityProperty, 0f);
            materialList[m] = glowOuterInstances[m];
        }
        // The final slot is shared, not copied, so SetGlowRenderers leaves its intensity alone.
        materialList[materialCount - 1] = EntityManager.Instance.HightlightMaterials[materialCount - 1];

        int armRendererCount = this.armRenderers.Length;
        int feetRendererCount = this.feetRenderers.Length;

        glowRenderers = new Renderer[armRendererCount + feetRendererCount];

        for (int i = 0; i < armRendererCount; i++)
        {
            // The child sits at zero local offset and rotation under the limb, so it overlays the
            // limb mesh and follows it.
            GameObject glowGameObject = new GameObject();
            glowGameObject.layer = LayerManager.WeaponHighlightLayer;
            glowGameObject.transform.parent = armRenderers[i].transform;
            glowGameObject.transform.localPosition = new Vector3();
            glowGameObject.transform.localRotation = Quaternion.identity;

            MeshFilter childMeshFilter = glowGameObject.AddComponent<MeshFilter>();
            childMeshFilter.sharedMesh = armRenderers[i].GetComponent<MeshFilter>().sharedMesh;

            MeshRenderer childMeshRenderer = glowGameObject.AddComponent<MeshRenderer>();
            childMeshRenderer.sharedMaterials = materialList;
            childMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            childMeshRenderer.receiveShadows = false;
            childMeshRenderer.useLightProbes = false;
            // Stays hidden until SetGlowRenderers is called with a positive intensity.
            childMeshRenderer.enabled = false;

            glowRenderers[i] = childMeshRenderer;
        }

        for (int i = 0; i < feetRendererCount; i++)
        {
            GameObject glowGameObject = new GameObject();
            glowGameObject.layer = LayerManager.WeaponHighlightLayer;
            glowGameObject.transform.parent = feetRenderers[i].transform;
            glowGameObject.transform.localPosition = new Vector3();
            glowGameObject.transform.localRotation = Quaternion.identity;

            MeshFilter childMeshFilter = glowGameObject.AddComponent<MeshFilter>();
            childMeshFilter.sharedMesh = feetRenderers[i].GetComponent<MeshFilter>().sharedMesh;

            MeshRenderer childMeshRenderer = glowGameObject.AddComponent<MeshRenderer>();
            childMeshRenderer.sharedMaterials = materialList;
            childMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            childMeshRenderer.receiveShadows = false;
            childMeshRenderer.useLightProbes = false;
            childMeshRenderer.enabled = false;

            // Foot clones are stored after all the arm clones.
            glowRenderers[i + armRendererCount] = childMeshRenderer;
        }
    }

    /// <summary>
    /// Clears currentWeapon first so that PickUpWeapon takes its empty-handed path (hiding the
    /// limbs) instead of calling Drop on the weapon it is about to pick up.
    /// </summary>
    private IEnumerator Start()
    {
        if (currentWeapon)
        {
            WeaponBase newWeapon = currentWeapon;
            currentWeapon = null;
            PickUpWeapon(newWeapon);
        }
        else
        {
            SetArmVisibility(true);
        }
        yield return null;
    }

    /// <summary>
    /// Together with numPickUpDowns, this keeps one PICK_UP press from picking up twice. A pickup
    /// on press records the press count, so the release of that same press is ignored; a release
    /// whose press picked nothing, for example a press before aiming at a weapon, still picks it
    /// up.
    /// </summary>
    int lastPickUpDownCount = -1;

    int numPickUpDowns;

    private void Update()
    {
        // Pickup help is hidden at the start of every frame.
        EntityManager.HidePickupHelp();

		// Records the press time so the hold length can be measured later.
		if (InputSystem.GetButtonDown(InputInfo.FIRE1))
        {
            attackStartTime = Time.realtimeSinceStartup;
        }

        bool pickUpDown = InputSystem.GetButtonDown(InputInfo.PICK_UP);

        if (pickUpDown)
        {
            numPickUpDowns++;
        }
        if (!isAttacking && !isSniping)
        {
            // Targeting of weapons and buttons is skipped while raging.
            if (!isSniping && !EntityManager.MainPlayer.raging)
            {
                bool somethingHighlit = false;

                RaycastHit colliderHit;
                WeaponChild weaponChild = null;
                WorldButton worldButton = null;
                // Screen centre at the near plane, so the ray follows the crosshair.
                screenPos.x = Screen.width * 0.5f;
                screenPos.y = Screen.height * 0.5f;
                screenPos.z = mainCamera.nearClipPlane;

                Ray ray = mainCamera.ScreenPointToRay(screenPos);

                // First try a straight 3-unit ray; a WorldButton is checked only if the hit has no
                // WeaponChild.
                if (Physics.Raycast(ray, out colliderHit, 3f, weaponPickupMask))
                {
                    weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                    if (!weaponChild)
                    {
                        worldButton = colliderHit.collider.GetComponent<WorldButton>();
                    }
                }

                if (worldButton == null)
                {
                    // If no weapon was found, progressively wider fallbacks run. A 0.1 sphere cast
                    // against the weapon-only mask is confirmed by re-aiming a ray at the closest
                    // point on that collider's bounds; if the ray's first hit on the full pickup
                    // mask is not a weapon, such as a wall in front, the weapon is dropped. Then
                    // sphere casts of radius 0.05, 0.1 and 0.2 run until one yields a weapon with
                    // a parent.
                    if (weaponChild == null || weaponChild.parentWeapon == null)
                    {
                        if (weaponChild == null || weaponChild.parentWeapon == null)
                        {
                            if (Physics.SphereCast(ray, 0.1f, out colliderHit, 3f, weaponOnlyPickupMask))
                            {
                                weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                                if (weaponChild)
                                {
                                    // This redirected direction carries into the later sphere
                                    // casts because the ray is reused.
                                    ray.direction = (colliderHit.collider.ClosestPointOnBounds(ray.origin) - ray.origin).normalized;
                                    if (Physics.Raycast(ray, out colliderHit, 3f, weaponPickupMask))
                                    {
                                        weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                                    }
                                    else
                                    {
                                        weaponChild = null;
                                    }
                                }
                            }
                        }
                        if (weaponChild == null || weaponChild.parentWeapon == null)
                        {
                            if (Physics.SphereCast(ray, 0.05f, out colliderHit, 3f, weaponPickupMask))
                            {
                                weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                            }
                        }
                        if (weaponChild == null || weaponChild.parentWeapon == null)
                        {
                            if (Physics.SphereCast(ray, 0.1f, out colliderHit, 3f, weaponPickupMask))
                            {
                                weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                            }
                        }
                        if (weaponChild == null || weaponChild.parentWeapon == null)
                        {
                            if (Physics.SphereCast(ray, 0.2f, out colliderHit, 3f, weaponPickupMask))
                            {
                                weaponChild = colliderHit.collider.GetComponent<WeaponChild>();
                            }
                        }
                    }
                }

                // Weapons flagged mustBePickedUpByEnemyFirst are never targeted.
                if (weaponChild != null && weaponChild.parentWeapon != null && !weaponChild.parentWeapon.mustBePickedUpByEnemyFirst)
                {
                    bool pickupUp = InputSystem.GetButtonUp(InputInfo.PICK_UP);

                    // A press picks up at once; a release picks up only if its press was not
                    // already used for a pickup.
                    if (pickUpDown || pickupUp)
                    {
                        if (pickUpDown)
                        {
                            lastPickUpDownCount = numPickUpDowns;
                            PickUpWeapon(weaponChild.parentWeapon);
                        }
                        else if (pickupUp && lastPickUpDownCount != numPickUpDowns)
                        {
                            PickUpWeapon(weaponChild.parentWeapon);
                        }
                    }
                    else
                    {
                        // With no pickup input the weapon is only highlighted.
                        somethingHighlit = true;

                        EntityManager.HighlightWeapon(weaponChild.parentWeapon);
                    }
                }
                else if (worldButton)
                {
                    // World buttons react only to the press, not the release.
                    if (InputSystem.GetButtonDown(InputInfo.PICK_UP))
                    {
                        worldButton.PressButton();
                    }
                    else
                    {
                        somethingHighlit = true;
                        EntityManager.HighlightButton(worldButton);
                    }
                }

                // Clears any highlight left from an earlier frame.
                if (!somethingHighlit)
                {
                    EntityManager.HighlightWeapon(null);
                    EntityManager.HighlightButton(null);
                }
            }

            bool blockButton = InputSystem.GetButton(InputInfo.BLOCK);

            if (blockButton && timeBlocking < 1f)
            {
                timeBlocking += Time.deltaTime * BlockSpeed;
            }
            else if (!blockButton && timeBlocking > 0f)
            {
                timeBlocking -= Time.deltaTime * BlockSpeed;
            }
            timeBlocking = Mathf.Clamp01(timeBlocking);

            // The blocking flag follows the button at once, while the pose blends over 0.2 s.
            EntityManager.MainPlayer.blocking = blockButton;

            handsAnimator.SetBool(animationHashBlock, blockButton);

            // Attacks and throws start only once block is released and the blend is back at zero,
            // so none can start during the 0.2 s unblock ramp.
            if (!blockButton && timeBlocking == 0f)
            {
                float attackHoldTime = Time.realtimeSinceStartup - attackStartTime;
                // A hold that is still down after StabAttackReleaseTime triggers every idle frame,
                // so keeping FIRE1 held repeats swings or punches as each one ends; a tap triggers
                // once on release.
                bool attackStillHeld = (attackHoldTime > StabAttackReleaseTime && InputSystem.GetButton(InputInfo.FIRE1));
                if (attackStillHeld || InputSystem.GetButtonUp(InputInfo.FIRE1))
                {
                    if (currentWeapon != null)
                    {
                        // Guns start attacking on either a tap or a hold; other weapons stab on a
                        // tap and swing on a hold.
                        if (currentWeapon is WeaponGun)
                        {
                            currentWeapon.StartAttacking();
                        }
                        else if (!attackStillHeld)
                        {
                            StartCoroutine(Stab());
                        }
                        else
                        {
                            ++timesSwung;
                            timeSinceSwing = 0f;
                            overheadSwing = (EntityManager.MainPlayer.IsJumping() || EntityManager.MainPlayer.RecentCrouch());
                            StartCoroutine(Swing());
                        }
                    }
                    else
                    {
                        // Set here because the coroutine yields before its hit detection begins,
                        // and Update's timeout keeps the flag true until the attack's length has
                        // passed.
                        isAttacking = true;
                        if (!attackStillHeld)
                        {
                            timeSinceJab = 0f;

                            handsAnimator.SetTrigger(animationHashJab);
                            StartCoroutine(JabAttack());
                        }
                        else
                        {
                            ++timesSwung;
                            timeSinceSwing = 0f;
                            timeSincePunch = 0f;
                            handsAnimator.SetTrigger(UnityEngine.Random.value > UppercutChance ? animationHashPunch : animationHashUppercut);
                            StartCoroutine(PunchAttack());
                        }
                    }
                }
                else if (currentWeapon != null && InputSystem.GetButton(InputInfo.THROW))
                {
                    throwCharge += Time.deltaTime * ThrowChargeSpeed;
                    if (throwCharge > 1f)
                    {
                        throwCharge = 1f;
                    }
                }
                else if (currentWeapon != null && InputSystem.GetButtonDown(InputInfo.DROP))
                {
                    DropWeapon();
                }
                else if (currentWeapon != null && throwCharge > 0f && !InputSystem.GetButton(InputInfo.THROW))
                {
                    ThrowWeapon(mainCamera.transform.forward * Mathf.Lerp(ThrowWeaponForceMin, ThrowWeaponForceMax, throwCharge) * currentWeapon.throwForceMod, Mathf.Lerp(ThrowDamageMultiplierMin, ThrowDamageMultiplierMax, throwCharge));
                    throwCharge = 0f;
                }
                else if (InputSystem.GetButton(InputInfo.KICK))
                {
                    // isKicking switches the timeout to KickLength, and the legs are shown for the
                    // kick.
                    isAttacking = true;
                    isKicking = true;
                    timeSinceKick = 0f;
                    SetLegVisibility(true);
                    handsAnimator.SetTrigger(animationHashKick);
                    StartCoroutine(FootAttack());
                }
                
                // Clears the charge without a weapon, so a later pickup does not start partly
                // charged.
                if (currentWeapon == null)
                {
                    throwCharge = 0f;
                }
            }
        }
        else
        {
            // No highlight is shown during attacks or sniping.
            EntityManager.HighlightWeapon(null);
            // Ends bare-hand attacks by time: isAttacking stays true while either the jab or the
            // punch timer is under its length, then hit detection stops and the normal culling
            // mask returns. Weapon attacks skip this because their coroutines clear isAttacking.
            if (!isKicking && currentWeapon == null)
            {
                bool wasAttacking = isAttacking;
                isAttacking = (timeSinceJab < JabLength || timeSincePunch < PunchLength);
                if (wasAttacking && !isAttacking)
                {
                    armsWeapon.StopAttacking();
                    punchWeapon.StopAttacking();
                    if (amplifyMotionEffect)
                    {
                        amplifyMotionEffect.CullingMask = amplifyMotionEffectMaskNormal;
                    }
                }
            }
            // Kicks end on their own timer and hide the legs again.
            if (isKicking)
            {
                bool wasAttacking = isAttacking;
                isAttacking = (timeSinceKick < KickLength);
                if (wasAttacking && !isAttacking)
                {
                    isKicking = false;
                    footWeapon.StopAttacking();
                    SetLegVisibility(false);
                    if (amplifyMotionEffect)
                    {
                        amplifyMotionEffect.CullingMask = amplifyMotionEffectMaskNormal;
                    }
                }
            }

            // A smite fires only on a fresh FIRE1 press while the finger gun rests in its Idle
            // state.
            if (isSniping && InputSystem.GetButtonDown(InputInfo.FIRE1) && FingerGunIsIdle())
            {
                screenPos.x = Screen.width * 0.5f;
                screenPos.y = Screen.height * 0.5f;
                screenPos.z = mainCamera.nearClipPlane;

                RaycastHit colliderHit;

                Ray ray = mainCamera.ScreenPointToRay(screenPos);
                if (Physics.Raycast(ray, out colliderHit, 100f, EntityManager.MainPlayer.snipeLayerMask))
                {
                    Enemy enemy = colliderHit.collider.GetComponentInParent<Enemy>();
                    // The enemy must be alive and not smitten within the last TimeBetweenSmites
                    // seconds.
                    if (enemy && !enemy.IsDeadOrWillDie() && enemy.lastSmiteTime < Time.time - TimeBetweenSmites)
                    {
                        fingerGunAnimator.SetTrigger(animationHashShoot);
                        StartCoroutine(Smite(enemy));
                    }
                }
            }
        }

        // Timers advance after the checks, so a timer reset this frame starts counting from the
        // next frame's checks.
        timeSinceJab += Time.deltaTime;
        timeSincePunch += Time.deltaTime;
        timeSinceKick += Time.deltaTime;
        timeSinceSwing += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Checks layer 0's current state only; during a transition that is still the source state.
    /// </summary>
    public bool FingerGunIsIdle() {
        return (fingerGunAnimator.GetCurrentAnimatorStateInfo(0).IsName(AnimationIdle));
    }

    public bool FingerGunRisingUp() {
        return (fingerGunAnimator.GetCurrentAnimatorStateInfo(0).IsName(AnimationRiseUp));
    }

    public bool BerserkAnimationPlaying() {
        return (handsAnimator.GetCurrentAnimatorStateInfo(0).IsName(AnimationBerserk));
    }

    /// <summary>
    /// Freezes the enemy, stamps its smite time and spawns a beam parented to it, waits
    /// TimeBetweenSmites times Beam.SmiteSpeedRecip seconds of scaled time, then resolves the hit.
    /// Low-health enemies are killed and exploded at the position captured at the start; others
    /// take the larger of 1.5 and 30% of original health, for example 3 for an original health of
    /// 10, and may move again.
    /// </summary>
    private IEnumerator Smite(Enemy enemy)
    {
        enemy.canMove = false;
        enemy.lastSmiteTime = Time.time;

        Vector3 enemyPosition = enemy.transform.position;
        JALVIRIOSoundManager.PlayOneShot("SmiteBeam", enemyPosition, null, 1f, 200f, 0.5f, false, JALVIRIOSoundManager.SoundType.Effect);

        Vector3 beamLookDir = transform.position - enemyPosition;
        // Flattening the direction keeps the beam upright while facing the player.
        beamLookDir.y = 0f;
        GameObject smiteBeamOb = Instantiate(EntityManager.Instance.smiteBeam, enemyPosition, Quaternion.LookRotation(beamLookDir));
        smiteBeamOb.transform.parent = enemy.transform;

        float t = TimeBetweenSmites * Beam.SmiteSpeedRecip;
        
        while (t > 0f)
        {
            yield return null;
            t -= Time.deltaTime;
        }
        if (enemy.health <= MaxHealthForSniperKill)
        {
            enemy.Kill();
            enemy.Explode(500f, 500f, enemyPosition,  UnityEngine.Random.value > 0.5f, false, 1f, 0f);
        }
        else
        {
            enemy.Damage(Mathf.Max(MaxHealthForSniperKill, enemy.originalHealth * 0.3f), enemy.transform.position, JALVIRIOMath.Vector3Zero, CharacterManager.player);
            enemy.canMove = true;
        }
    }

    /// <summary>
    /// Triggers for power animations, called from outside this class.
    /// </summary>
    public void Power1Animation()
    {
        handsAnimator.SetTrigger(animationHashFlex);
    }

    public void Power2Animation()
    {
        handsAnimator.SetTrigger(animationHashBerserk);
    }
    public void Power3Animation()
    {
    }

    /// <summary>
    /// Switches the culling mask and plays the swing sound at once, then enables hit detection
    /// after the delay; Update's timeout stops it later. PunchAttack and FootAttack follow the same
    /// pattern.
    /// </summary>
    private IEnumerator JabAttack()
    {
        if (amplifyMotionEffect)
        {
            amplifyMotionEffect.CullingMask = amplifyMotionEffectMaskPunching;
        }
        armsWeapon.PlayWooshSound();
        yield return new WaitForSeconds(JabDamageStart);
        armsWeapon.StartAttacking();
    }

    private IEnumerator PunchAttack()
    {
        if (amplifyMotionEffect)
        {
            amplifyMotionEffect.CullingMask = amplifyMotionEffectMaskPunching;
        }
        punchWeapon.PlayWooshSound();
        yield return new WaitForSeconds(PunchDamageStart);
        punchWeapon.StartAttacking();
    }

    private IEnumerator FootAttack()
    {
        if (amplifyMotionEffect)
        {
            amplifyMotionEffect.CullingMask = amplifyMotionEffectMaskPunching;
        }
        footWeapon.PlayWooshSound();
        yield return new WaitForSeconds(KickDamageStart);
        footWeapon.StartAttacking();
    }

    /// <summary>
    /// Zeroes the intensity of every glow copy and hides all glow clones.
    /// </summary>
    public void HideGlowRenderers()
    {
        int outerCount = glowOuterInstances.Length;
        for (int i = 0; i < outerCount; i++)
        {
            glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
        }

        int count = glowRenderers.Length;
        for (int i = 0; i < count; i++)
        {
            glowRenderers[i].enabled = false;
        }
    }

    /// <summary>
    /// The clones draw only above 0.0001, so an intensity fading toward zero stops drawing them.
    /// </summary>
    public void SetGlowRenderers(float intensity)
    {
        int outerCount = glowOuterInstances.Length;
        for (int i = 0; i < outerCount; i++)
        {
            glowOuterInstances[i].SetFloat(GlowIntensityProperty, intensity);
        }

        int count = glowRenderers.Length;
        for (int i = 0; i < count; i++)
        {
            glowRenderers[i].enabled = (intensity > 0.0001f);
        }
    }

    /// <summary>
    /// Runs after Update and the coroutines have advanced this frame's state, so the pose it
    /// computes is current.
    /// </summary>
    private void LateUpdate()
    {
        if (currentWeapon == null)
        {
            // While raging bare-handed, rageIntensity to the tenth power keeps the glow near zero
            // until rage is almost full: 0.9 gives about 0.35, so the glow is about 70. Below full
            // rage the flash factor is a steady 1; at full rage PingPong pulses it once per
            // second, and cubing sharpens the pulse.
            if (EntityManager.MainPlayer.raging)
            {
                float rageIntensity = EntityManager.MainPlayer.rageIntensity;
                rageIntensity = Mathf.Pow(rageIntensity, 10f);
                float flashIntensity = rageIntensity < 1f ? 1f : Mathf.PingPong((Time.time - EntityManager.MainPlayer.rageTime) * 2f, 1f);
                flashIntensity = Mathf.Pow(flashIntensity, 3f);
                SetGlowRenderers(flashIntensity * 200f * rageIntensity);
            }
        }
        else
        {
            // Kicking or idle without blocking keeps the weapon at its rest pose.
            if (isKicking || (!isAttacking && timeBlocking == 0f && weaponAnimationState == WeaponAnimationState_None))
            {
                SetWeaponPosition(weaponHold.position, weaponHold.forward, weaponHold.up);
            }
            else if (timeBlocking > 0f)
            {
                LerpHandHoldPosition(weaponHold, blockPoint, timeBlocking);
            }
            else
            {
                if (weaponAnimationState == WeaponAnimationState_Stab1)
                {
                    LerpHandHoldPosition(weaponHold, stab1, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Stab2)
                {
                    LerpHandHoldPosition(stab1, stab2, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Stab3)
                {
                    // Stab3 and Swing4 blend from the pose snapshotted when the attack phase
                    // ended, which may be mid-phase after a hit, back to weaponHold.
                    LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponHold, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Swing1)
                {
                    LerpHandHoldPosition(weaponHold, overheadSwing ? overhead1 : swing1, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Swing2)
                {
                    if (!overheadSwing) LerpHandHoldPosition(swing1, swing2, weaponAnimationT);
                    else LerpHandHoldPosition(overhead1, overhead2, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Swing3)
                {
                    if (!overheadSwing) LerpHandHoldPosition(swing2, swing3, weaponAnimationT);
                    else LerpHandHoldPosition(overhead2, overhead3, weaponAnimationT);
                }
                else if (weaponAnimationState == WeaponAnimationState_Swing4)
                {
                    LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponHold, weaponAnimationT);
                }
            }
            // Sends the pose to the held weapon on every LateUpdate while one is held.
            currentWeapon.SetHandHoldPosition(weaponPosition, weaponForward, weaponUp);
        }
    }

    /// <summary>
    /// Called on contact; the current thrust or swing phase ends on its next step.
    /// </summary>
    public void HitSomething()
    {
        hitSomething = true;
    }

    /// <summary>
    /// Renderers and colliders are toggled together, so hidden limbs do not collide.
    /// </summary>
    public void SetArmVisibility(bool show)
    {
        int count = armRenderers.Length;
        for (int i = 0; i < count; ++i)
        {
            armRenderers[i].enabled = show;
        }
        count = armColliders.Length;
        for (int i = 0; i < count; ++i)
        {
            armColliders[i].enabled = show;
        }
    }
    public void SetLegVisibility(bool show)
    {
        int count = feetRenderers.Length;
        for (int i = 0; i < count; ++i)
        {
            feetRenderers[i].enabled = show;
        }
        count = feetColliders.Length;
        for (int i = 0; i < count; ++i)
        {
            feetColliders[i].enabled = show;
        }
    }

    /// <summary>
    /// Drops any weapon first; isSniping then keeps Update from taking normal action input.
    /// </summary>
    public void StartSniping()
    {
        DropWeapon();
        isSniping = true;
        StartCoroutine(StartSnipingRoutine());
    }

    /// <summary>
    /// Drops the hand, waits one second of scaled time, then raises the finger gun and hides the
    /// limbs. The animator is stepped by Epsilon so the trigger is processed at once, and the smite
    /// countdown is allowed to start one frame later.
    /// </summary>
    private IEnumerator StartSnipingRoutine()
    {
        handsAnimator.SetBool(animationHashSmiteFinished, false);
        handsAnimator.SetTrigger(animationHashSmiteHandDrop);

        float t = 1f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }
        fingerGun.SetActive(true);
        fingerGunAnimator.SetTrigger(animationHashRiseUp);
        fingerGunAnimator.Update(Mathf.Epsilon);
        SetArmVisibility(false);
        SetLegVisibility(false);

        yield return null;

        EntityManager.MainPlayer.smiteCanStartCountingDown = true;
    }

    public void StopSniping()
    {
        // Cleared at once, so normal input resumes while the finger gun is still lowering.
        isSniping = false;
        StartCoroutine(StopSnipingRoutine());
    }

    /// <summary>
    /// Lowers the finger gun for 0.35 s, then hides it, shows the arms and marks the smite as
    /// finished on the hands animator.
    /// </summary>
    private IEnumerator StopSnipingRoutine()
    {
        fingerGunAnimator.SetTrigger(animationHashLowerDown);
        float t = 0.35f;
        while (t > 0)
        {
            t -= Time.deltaTime;
            yield return null;
        }
        fingerGun.SetActive(false);
        SetArmVisibility(true);
        handsAnimator.Update(Mathf.Epsilon);
        handsAnimator.SetBool(animationHashSmiteFinished, true);
    }

    /// <summary>
    /// Replacing a held weapon drops the old one; picking up with empty hands hides the limbs
    /// instead.
    /// </summary>
    public void PickUpWeapon(WeaponBase weapon)
    {
        if (currentWeapon != null)
        {
            currentWeapon.Drop();
        }
        else
        {
            SetArmVisibility(false);
            SetLegVisibility(false);
        }

        currentWeapon = weapon;
        weapon.PickUp(CharacterManager.player, weaponParent, this, false);

        EntityManager.ShowWeaponHelp();
    }

    /// <summary>
    /// Does nothing when empty-handed; otherwise releases the weapon and shows the bare arms.
    /// </summary>
    public void DropWeapon()
    {
        if (currentWeapon == null)
        {
            return;
        }

        currentWeapon.Drop();
        currentWeapon = null;

        SetArmVisibility(true);
        SetLegVisibility(false);

        EntityManager.HideWeaponHelp();
    }

    /// <summary>
    /// Only called from Update after checking that a weapon is held.
    /// </summary>
    private void ThrowWeapon(Vector3 force, float damageMultiplier)
    {
        currentWeapon.Throw(force, damageMultiplier);
        currentWeapon = null;

        SetArmVisibility(true);
        SetLegVisibility(false);

        EntityManager.HideWeaponHelp();
    }

    /// <summary>
    /// Hands the weapon off into another object and returns to bare hands.
    /// </summary>
    public void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
    {
        if (currentWeapon)
        {
            currentWeapon.StabInto(otherTransform, hitOffset, normal, hitPoint, hitFromPoint);
            currentWeapon = null;
        }

        SetArmVisibility(true);
        SetLegVisibility(false);

        EntityManager.HideWeaponHelp();
    }

    /// <summary>
    /// Runs three phases: a wind-up to stab1 at 4.5 per second (about 0.22 s) with the swing sound
    /// at 0.55, a thrust to stab2 at 6 per second with hit detection that ends early on a hit, and
    /// a recovery at 5 per second (0.2 s). A final 0.15 s pause follows before isAttacking clears.
    /// If the weapon is gone after a phase, the flags reset and the coroutine ends early.
    /// </summary>
    private IEnumerator Stab()
    {
        isAttacking = true;
        hitSomething = false;

        bool startedWoosh = false;

        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            weaponAnimationT += Time.deltaTime * 4.5f;
            if (!startedWoosh && weaponAnimationT > 0.55f)
            {
                startedWoosh = true;
                if (currentWeapon != null)
                {
                    currentWeapon.PlayWooshSound();
                }
            }

            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Stab1;
            yield return null;
        }

        isStabbing = true;

        if (currentWeapon == null)
        {
            isStabbing = false;
            isAttacking = false;
            weaponAnimationState = WeaponAnimationState_None;
            yield break;
        }
        else
        {
            // Plays the sound here if the wind-up finished within a single frame before reaching
            // 0.55.
            if (!startedWoosh)
            {
                currentWeapon.PlayWooshSound();
            }
        }
        currentWeapon.StartAttacking();
        hitSomething = false;

        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            if (hitSomething)
            {
                break;
            }
            weaponAnimationT += Time.deltaTime * 6f;
            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Stab2;
            yield return null;
        }

        if (currentWeapon == null)
        {
            isStabbing = false;
            isAttacking = false;
            weaponAnimationState = WeaponAnimationState_None;
            yield break;
        }
        else
        {
            currentWeapon.StopAttacking();
        }

        // Snapshot of the pose when the thrust ended, the starting point for the recovery blend.
        weaponLerpFromPos = weaponPosition;
        weaponLerpFromForward = weaponForward;
        weaponLerpFromUp = weaponUp;

        hitSomething = false;
        isStabbing = false;
        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            weaponAnimationT += Time.deltaTime * 5f;
            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Stab3;
            yield return null;
        }

        float t = 0.15f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        isAttacking = false;
        weaponAnimationState = WeaponAnimationState_None;
    }

    /// <summary>
    /// Same structure as Stab with four phases. The normal speeds are 4.5, 10, 8 and 5, about 0.8 s
    /// with the final 0.15 s pause; overhead swings use 6 for the first three phases, about 0.85 s.
    /// A hit ends the second phase, and because hitSomething stays true it also skips the third.
    /// </summary>
    private IEnumerator Swing()
    {
        isAttacking = true;
        isSwinging = true;
        hitSomething = false;

        bool startedWoosh = false;

        weaponAnimationT = 0f;
        float speed = overheadSwing ? 6 : 4.5f;
        while (weaponAnimationT < 1f)
        {
            weaponAnimationT += Time.deltaTime * speed;
            if (!startedWoosh && weaponAnimationT > 0.55f)
            {
                startedWoosh = true;
                if (currentWeapon != null)
                {
                    currentWeapon.PlayWooshSound();
                }
            }

            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Swing1;
            yield return null;
        }

        if (currentWeapon == null)
        {
            isSwinging = false;
            isAttacking = false;
            weaponAnimationState = WeaponAnimationState_None;
            yield break;
        }
        else
        {
            if (!startedWoosh)
            {
                currentWeapon.PlayWooshSound();
            }
        }
        currentWeapon.StartAttacking();
        hitSomething = false;

        speed = overheadSwing ? 6 : 10;
        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            if (hitSomething)
            {
                break;
            }
            weaponAnimationT += Time.deltaTime * speed;
            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Swing2;
            yield return null;
        }

        speed = overheadSwing ? 6 : 8;
        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            if (hitSomething)
            {
                break;
            }
            weaponAnimationT += Time.deltaTime * speed;
            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Swing3;
            yield return null;
        }

        if (currentWeapon == null)
        {
            isSwinging = false;
            isAttacking = false;
            weaponAnimationState = WeaponAnimationState_None;
            yield break;
        }
        else
        {
            currentWeapon.StopAttacking();
        }

        weaponLerpFromPos = weaponPosition;
        weaponLerpFromForward = weaponForward;
        weaponLerpFromUp = weaponUp;

        hitSomething = false;

        speed = overheadSwing ? 5 : 5;
        weaponAnimationT = 0f;
        while (weaponAnimationT < 1f)
        {
            weaponAnimationT += Time.deltaTime * speed;
            if (weaponAnimationT > 1f)
            {
                weaponAnimationT = 1f;
            }
            weaponAnimationState = WeaponAnimationState_Swing4;
            yield return null;
        }

        float t = 0.15f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        isSwinging = false;
        isAttacking = false;
        weaponAnimationState = WeaponAnimationState_None;
    }

    /// <summary>
    /// Lerps position, forward and up separately; the direction vectors are not renormalised.
    /// </summary>
    private void LerpHandHoldPosition(Transform t1, Transform t2, float t)
    {
        SetWeaponPosition(Vector3.Lerp(t1.position, t2.position, t),
            Vector3.Lerp(t1.forward, t2.forward, t),
            Vector3.Lerp(t1.up, t2.up, t));
    }

    private void LerpHandHoldPosition(Vector3 t1pos, Vector3 t1for, Vector3 t1up, Transform t2, float t)
    {
        SetWeaponPosition(Vector3.Lerp(t1pos, t2.position, t),
            Vector3.Lerp(t1for, t2.forward, t),
            Vector3.Lerp(t1up, t2.up, t));
    }

    /// <summary>
    /// Starting pose for the recovery phases, set by Stab and Swing.
    /// </summary>
    Vector3 weaponLerpFromPos = new Vector3();
    Vector3 weaponLerpFromForward = new Vector3();
    Vector3 weaponLerpFromUp = new Vector3();

    /// <summary>
    /// Reused buffer for the screen-centre point.
    /// </summary>
    Vector3 screenPos = new Vector3();

    /// <summary>
    /// Only stores the pose; LateUpdate passes it to the weapon.
    /// </summary>
    private void SetWeaponPosition(Vector3 position, Vector3 forward, Vector3 up)
    {
        weaponPosition = position;
        weaponForward = forward;
        weaponUp = up;
    }
}
