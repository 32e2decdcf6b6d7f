/*
 * Runs a physical weapon through its life: lying in the world, held by the player or an enemy,
 * attacking, thrown, stuck into a body part, and broken into pieces. OnEnable caches the
 * rigidbody, the hand-hold rotations and the child colliders, and links each WeaponChild and
 * VoxelWeapon back to this weapon. PickUp, Drop, Throw and Reparent each change the physics layer,
 * the rigidbody settings and the voxel children to match the new state. Hit handles a strike on a
 * body part: DamageWeapon wears the weapon down, then health-scaled rolls decide whether it sticks
 * in (StabInto) or breaks (CheckForBreak, which ends in Break). FixedUpdate turns a slowed thrown
 * weapon back into an unused one and ends the no-collide window that Drop starts.
 */
using UnityEngine;

public class Weapon : WeaponBase {
    public enum WeaponHoldType {
        OneHanded, TwoHandedThin, TwoHandedThick
    }

    /// <summary>
    /// Hit compares Random.value against this for hits by non-player holders, so about one such hit
    /// in two shows the minor wound effect.
    /// </summary>
    public const float NonPlayerBloodChance = 0.5f;

    /// <summary>
    /// Lower bound on the divisor in Throw, so light weapons don't launch too fast: force 10 on
    /// mass 0.2 gives speed 10 / 0.8 = 12.5, not 50.
    /// </summary>
    private const float MinThrowMass = 0.8f;
    /// <summary>
    /// Cooldown in seconds between environment collisions that may run a break check in
    /// OnCollisionEnter.
    /// </summary>
    private const float MinTimeBetweenHitBreakChecks = 1;

    /// <summary>
    /// StabInto pulls the weapon toward the hit point until it is this far away; a weapon already
    /// closer is not moved.
    /// </summary>
    private const float MinDistanceForFixPosition = 0.2f;
    /// <summary>
    /// Squared form, so StabInto can compare against sqrMagnitude without taking a square root
    /// first.
    /// </summary>
    private const float MinDistanceForFixPositionSqr = MinDistanceForFixPosition * MinDistanceForFixPosition;

    /// <summary>
    /// Grip points. OnEnable fills in any that are null: handHold falls back to the weapon's own
    /// transform, and the other two fall back to handHold.
    /// </summary>
    public Transform handHold;
    public Transform handHoldEnemy;
    public Transform handHoldNonCombat;

    /// <summary>
    /// Grip chosen by SetHandHold and read by SetHandHoldPosition to place that point in the hand.
    /// </summary>
    private Transform useHandHold;

    /// <summary>
    /// Inverse local rotations of the three grips, cached in OnEnable so SetHandHoldPosition can
    /// cancel a grip's tilt relative to the weapon root.
    /// </summary>
    private Quaternion handHoldLocalRotationInverse;
    private Quaternion handHoldEnemyLocalRotationInverse;
    private Quaternion handHoldNonCombatLocalRotationInverse;
    /// <summary>
    /// Copy of whichever inverse matches useHandHold; SetHandHold keeps the two in step.
    /// </summary>
    private Quaternion useHandHoldLocalRotationInverse;

    public WeaponHoldType weaponHoldType;

    /// <summary>
    /// Hit interpolates from these values toward the FullHealth values using the curved health
    /// percent, so a healthier weapon rolls nearer the FullHealth chance.
    /// </summary>
    public float stickInChanceOnThrust;
    public float stickInChanceOnSwing;
    public float stickInChanceOnThrow;
    public float stickInChanceOnThrustFullHealth;
    public float stickInChanceOnSwingFullHealth;
    public float stickInChanceOnThrowFullHealth;

    /// <summary>
    /// DamageWeapon takes no health until hitCount (or blockCount for blocks) has reached these
    /// counts.
    /// </summary>
    public int numHitsBeforeDamage;
    public int numBlocksBeforeDamage;

    [Header("Breaking and Sticking In")]
    public float breakChanceOnThrust;
    public float breakChanceOnSwing;
    public float breakChanceOnThrow;
    public float breakChanceOnBlock;
    public float breakChanceOnThrustFullHealth;
    public float breakChanceOnSwingFullHealth;
    public float breakChanceOnThrowFullHealth;
    public float breakChanceOnBlockFullHealth;


    /// <summary>
    /// Used when another weapon's hit runs a break check while this weapon is not stabbing,
    /// swinging or thrown; the chance is drawn uniformly between the two and does not depend on
    /// health.
    /// </summary>
    public float breakChanceWhenHitFromOtherWeaponMin;
    public float breakChanceWhenHitFromOtherWeaponMax;

    /// <summary>
    /// Probability that a break spawns replaceWithOnBreak, unless the caller passes
    /// ignoreReplaceChance.
    /// </summary>
    public float breakReplaceChance;
    public bool canBreakOnHitFromWeapon = false;
    public string breakSound;
    /// <summary>
    /// Set in OnEnable only when breakSound names a clip that SoundLibrary finds; Break plays the
    /// sound only when this is true.
    /// </summary>
    private bool hasBreakSound = false;
    /// <summary>
    /// Prefab spawned where the weapon breaks, facing along the break force.
    /// </summary>
    public GameObject createOnBreak;
    /// <summary>
    /// Besides being spawned on break, a non-null value turns on break checks for environment hits
    /// in OnCollisionEnter and forces a successful result in Hit.
    /// </summary>
    public Weapon replaceWithOnBreak;

    //Break Stats
    public Transform breakStickInChild;
    public Transform[] breakChildren;

    [Header("Instance Stuff Below")]
    public bool mustBePickedUpByEnemyFirst;

    /// <summary>
    /// OnEnable adds a FixedJoint for this; PickUp destroys the joint and clears the flag, so
    /// re-enabling later does not add it again.
    /// </summary>
    public bool useFixedJoint;

    /// <summary>
    /// Damage range for thrown hits, scaled by the enemy's thrownDamageMultiplier.
    /// </summary>
    public float minThrowDamage = 0.5f;
    public float maxThrowDamage = 0.5f;

    public bool attemptToFixStabPosition = true;
    /// <summary>
    /// Applied only when attemptToFixStabPosition is off and a stick-in child exists, as a shift of
    /// that child in its own local space.
    /// </summary>
    public Vector3 localOffsetOnStab = new Vector3();

    [Header("Throwing")]
    public Vector3 cameraRelativePositionOffsetOnThrow = new Vector3();
    public Vector3 cameraRelativeForwardDirectionOnThrow = new Vector3();
    public Vector3 cameraRelativeUpDirectionOnThrow = new Vector3();
    public bool setToCameraRelativeRotationOnThrow;

    /// <summary>
    /// Extra offset added to every throw on top of cameraRelativePositionOffsetOnThrow.
    /// </summary>
    private static Vector3 WeaponThrowOffset = new Vector3(-0.1f, 0, 0);

    /// <summary>
    /// Throw lerps with one Random.value, so all three axes scale together: with these defaults a
    /// roll of 0.5 gives (0, 0, 0) and a roll of 1 gives (45, 45, 45).
    /// </summary>
    public Vector3 randomTorqueOnThrowMin = new Vector3(-45, -45, -45);
    public Vector3 randomTorqueOnThrowMax = new Vector3(45, 45, 45);

    /// <summary>
    /// Below this speed a thrown weapon counts as landed. The squared copy is recomputed in
    /// OnEnable; its default of 4 equals 2 squared.
    /// </summary>
    public float minThrowVelocity = 2;
    private float minThrowVelocitySqr = 4;

    /// <summary>
    /// Cached in OnEnable so a rigidbody added again after PickUp destroyed the old one gets the
    /// same mass.
    /// </summary>
    private float mass = 1;

    [System.NonSerialized]
    public bool claimed;

    [Header("Misc")]
    public NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// PickUp destroys the rigidbody only when this and the caller's removeRigidbody flag are both
    /// true.
    /// </summary>
    public bool destroyRigidbodyOnPickup = true;
    public bool canBePickedUpByEnemies = true;

    /// <summary>
    /// FixedUpdate checks for landing only once 0.5 s have passed since this time.
    /// </summary>
    private float throwTime;

    [System.NonSerialized]
    public bool existsInScene = false;

    public WeaponEffect weaponEffect;

    /// <summary>
    /// Seconds left in the no-collide window after Drop; FixedUpdate counts it down while the
    /// weapon is not held.
    /// </summary>
    private float noCollideTime;

    /// <summary>
    /// Makes StatsManager count only the first player pickup of this weapon.
    /// </summary>
    private bool hasBeenHeldByPlayer = false;
    /// <summary>
    /// Zero vector reused as the break force in StabInto.
    /// </summary>
    private static Vector3 Vector3Zero = new Vector3();

    private void OnEnable() {
        if (useFixedJoint) {
            Joint existingJoint = GetComponent<Joint>();
            // Adds a joint only when none exists, so enabling the weapon again does not stack
            // joints.
            if (!existingJoint) {
                FixedJoint joint = gameObject.AddComponent<FixedJoint>();
                joint.breakForce = 20;
            }
        }

        if (breakSound.Length > 0) {
            hasBreakSound = SoundLibrary.GetClip(breakSound);
        }

        existsInScene = true;

        // Voxel weapons point back to this weapon and start disabled; PickUp turns them on and
        // Drop and FixedUpdate turn them off.
        for (int i = 0, l = voxelWeapons.Length; i < l; i++) {
            voxelWeapons[i].parentWeapon = this;
            voxelWeapons[i].enabled = false;
        }

        impactEffects = GetComponent<ImpactEffects>();
        thisRigidbody = GetComponent<Rigidbody>();
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // Mass is read before anything can destroy the rigidbody, so Drop and Throw can restore
        // it.
        mass = thisRigidbody.mass;

        if (handHold == null) {
            handHold = transform;
        }

        if (handHoldEnemy == null) {
            handHoldEnemy = handHold;
        }

        if (handHoldNonCombat == null) {
            handHoldNonCombat = handHold;
        }

        // Cached after the null fallbacks, so a missing grip uses the rotation of the grip it fell
        // back to.
        handHoldLocalRotationInverse = Quaternion.Inverse(handHold.localRotation);
        handHoldEnemyLocalRotationInverse = Quaternion.Inverse(handHoldEnemy.localRotation);
        handHoldNonCombatLocalRotationInverse = Quaternion.Inverse(handHoldNonCombat.localRotation);

        // handHold is non-null by this point, so Unity's implicit object-to-bool conversion passes
        // true and this selects the player combat grip.
        SetHandHold(handHold, false);

        minThrowVelocitySqr = minThrowVelocity * minThrowVelocity;

        // A freshly enabled weapon starts on the unused-weapon layer, like one that has landed.
        SetLayerRecursive(gameObject, LayerManager.UnusedWeaponLayer);

        childColliders = GetComponentsInChildren<Collider>();

        // Every child collider except those with a VoxelWeapon gets a WeaponChild linked to this
        // weapon, and one is added when missing.
        for (int i = 0, l = childColliders.Length; i < l; i++) {
            VoxelWeapon voxelWeapon = childColliders[i].GetComponent<VoxelWeapon>();
            if (voxelWeapon) {
                continue;
            }

            WeaponChild weaponChild = childColliders[i].GetComponent<WeaponChild>();
            if (!weaponChild) {
                weaponChild = childColliders[i].gameObject.AddComponent<WeaponChild>();
            }
            weaponChild.Setup(this);
        }

        // Starts the loop that prunes old entries from enemyHits.
        StartCoroutine(CheckEnemyHitTimings());

        // These subscriptions are removed in OnDisable. TimeNormal runs at once, so interpolation
        // starts at None until slow time begins.
        TimeScaleManager.TimeNormalCallbacks += TimeNormal;
        TimeScaleManager.TimeSlowCallbacks += TimeSlow;
        TimeNormal();
    }

    /// <summary>
    /// Undoes the OnEnable subscriptions, so a disabled weapon gets no time-scale callbacks and
    /// enabling it again does not add the handlers twice.
    /// </summary>
    private void OnDisable() {
        TimeScaleManager.TimeNormalCallbacks -= TimeNormal;
        TimeScaleManager.TimeSlowCallbacks -= TimeSlow;
    }

    private void FixedUpdate() {
        // Thrown
        if (thrown && Time.time - throwTime > 0.5f) {
            if (thisRigidbody.velocity.sqrMagnitude < minThrowVelocitySqr) {
                SetLayerRecursive(gameObject, LayerManager.UnusedWeaponLayer);
                StopThrowSound();
                thrown = false;

                for (int i = 0, l = voxelWeapons.Length; i < l; i++) {
                    voxelWeapons[i].enabled = false;
                }

                currentHitForce = 0;
                SetChildCollision(false);
                RemoveChildRigidbodies();
                return;
            }
        }

        // Not Held
        if (!held && noCollideTime > 0) {
            noCollideTime -= Time.deltaTime;
            if (noCollideTime < 0) {
                SetLayerRecursive(gameObject, LayerManager.UnusedWeaponLayer);
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
        }
    }

    /// <summary>
    /// Interpolation smooths motion only while time is slowed. The null check covers a rigidbody
    /// that PickUp destroyed.
    /// </summary>
    public void TimeSlow() {
        if (thisRigidbody) {
            thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    public void TimeNormal() {
        if (thisRigidbody) {
            thisRigidbody.interpolation = RigidbodyInterpolation.None;
        }
    }

    /// <summary>
    /// Runs while the component is enabled, waiting 1 s plus a random start offset of 0 to 1 s
    /// between passes so weapons do not all prune on the same frame. Hits older than
    /// TimeBetweenEnemyHits are removed; i-- and the refreshed count keep the index right after
    /// each RemoveAt.
    /// </summary>
    System.Collections.IEnumerator CheckEnemyHitTimings() {
        float randomDelay = Random.Range(0, 1f);
        while (enabled) {
            yield return new WaitForSeconds(1 + randomDelay);

            int numEnemyHits = enemyHits.Count;
            for (int i = 0; i < numEnemyHits; i++) {
                if (Time.time - enemyHits[i].hitTime > TimeBetweenEnemyHits) {
                    enemyHits.RemoveAt(i);
                    i--;
                    numEnemyHits = enemyHits.Count;
                }
            }
        }
    }

    /// <summary>
    /// Moves the weapon into a hand. Player pickups add the motion component, count the first use
    /// in stats and switch to the player combat grip; enemy pickups only notify weaponEffect. Both
    /// then claim the weapon and parent it to newParent.
    /// </summary>
    public override void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody) {
        mustBePickedUpByEnemyFirst = false;

        if (useFixedJoint) {
            FixedJoint joint = gameObject.GetComponent<FixedJoint>();
            Destroy(joint);
            useFixedJoint = false;
        }

        if (characterPickingUp == CharacterManager.player) {
            AddMotionObject();
            heldByPlayer = true;
            if (!hasBeenHeldByPlayer) {
                StatsManager.CurrentLevelWeaponsUsed++;
            }

            hasBeenHeldByPlayer = true;
            wasLastHeldByPlayer = true;

            if (weaponEffect) {
                weaponEffect.PlayerPickUp();
            }

            SetHandHold(true, false);
        }
        else {
            heldByPlayer = false;
            wasLastHeldByPlayer = false;

            if (weaponEffect) {
                weaponEffect.EnemyPickUp();
            }
        }

        characterHolding = characterPickingUp;
        claimed = true;

        if (navMeshObstacle) {
            navMeshObstacle.enabled = false;
        }

        this.weaponAttack = weaponAttack;

        if (impactEffects) {
            impactEffects.enabled = false;
        }

        held = true;

        transform.parent = newParent;

        // A kept rigidbody has gravity turned off. The player's stays dynamic with continuous
        // detection, while an enemy's becomes kinematic and follows the hand.
        if (destroyRigidbodyOnPickup && removeRigidbody) {
            Destroy(thisRigidbody);
        }
        else {
            thisRigidbody.useGravity = false;
            if (heldByPlayer) {
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
            else {
                thisRigidbody.isKinematic = true;
            }
        }
        // Clears any no-collide countdown left over from an earlier Drop.
        noCollideTime = 0;

        SetLayerRecursive(gameObject, LayerManager.HeldWeaponLayer);

        // Voxel children are active only while the weapon is held.
        for (int i = 0, l = voxelWeapons.Length; i < l; i++) {
            voxelWeapons[i].enabled = true;
        }
        AddChildRigidbodies();
    }

    /// <summary>
    /// Clears the holder, turns effects back on, and puts the weapon on the no-collide layer for 5
    /// s; FixedUpdate ends that window. The rigidbody is restored and starts from rest before the
    /// weapon is unparented.
    /// </summary>
    public override void Drop() {
        weaponAttack = null;
        characterHolding = null;
        heldByPlayer = false;
        claimed = false;

        StopWooshSound();
        StopThrowSound();
        RemoveMotionObject();

        if (impactEffects) {
            impactEffects.enabled = true;
        }

        if (weaponEffect) {
            weaponEffect.Drop();
        }

        held = false;
        SetLayerRecursive(gameObject, LayerManager.UnusedWeaponNoCollideLayer);

        noCollideTime = 5;

        // PickUp may have destroyed the rigidbody, so it is added again with the cached mass.
        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
        }

        thisRigidbody.velocity = new Vector3();
        thisRigidbody.useGravity = true;
        thisRigidbody.isKinematic = false;
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        transform.parent = null;

        for (int i = 0, l = voxelWeapons.Length; i < l; i++) {
            voxelWeapons[i].enabled = false;
        }

        RemoveChildRigidbodies();
    }

    /// <summary>
    /// Attaches the weapon to another transform as scenery on the default layer, with impact
    /// effects off and no rigidbody when destroyRigidbodyOnPickup is set.
    /// </summary>
    public override void Reparent(Transform newParent) {
        weaponAttack = null;
        held = false;

        RemoveMotionObject();

        if (impactEffects) {
            impactEffects.enabled = false;
        }

        if (destroyRigidbodyOnPickup) {
            Destroy(thisRigidbody);
        }

        SetLayerRecursive(gameObject, LayerManager.DefaultLayer);

        noCollideTime = 0;

        transform.parent = newParent;
    }

    public override void Throw(Vector3 force, float damageMultiplier) {
        held = false;
        thrown = true;
        PlayThrowSound();

        noCollideTime = 0;

        // The layer is chosen before heldByPlayer is cleared below, so a player throw lands on the
        // player weapon layer.
        SetLayerRecursive(gameObject, heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);

        weaponAttack = null;
        characterHolding = null;
        heldByPlayer = false;
        claimed = false;
        RemoveMotionObject();

        if (impactEffects) {
            impactEffects.enabled = true;
        }

        if (weaponEffect) {
            weaponEffect.Throw();
        }

        throwTime = Time.time;

        transform.parent = null;

        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
        }

        thisRigidbody.useGravity = true;
        thisRigidbody.isKinematic = false;
        // Speed is force divided by mass, with mass at least MinThrowMass: force (0, 0, 12) on
        // mass 2 gives speed 6.
        thisRigidbody.velocity = force / Mathf.Max(MinThrowMass, thisRigidbody.mass);

		// The offset is changed on a local copy, so the serialized field keeps its value between
		// throws.
		Vector3 cameraRelativePositionOffsetCopy = cameraRelativePositionOffsetOnThrow;

		cameraRelativePositionOffsetCopy.x += WeaponThrowOffset.x;
		cameraRelativePositionOffsetCopy.y += WeaponThrowOffset.y;
		cameraRelativePositionOffsetCopy.z += WeaponThrowOffset.z;

		// The player's transform turns the local offset into world space, and the result moves the
		// launch point.
		transform.position += EntityManager.MainPlayerTransform.TransformVector(cameraRelativePositionOffsetCopy);

        if (setToCameraRelativeRotationOnThrow) {
            transform.rotation = Quaternion.LookRotation(CameraManager.MainCameraTransform().TransformDirection(cameraRelativeForwardDirectionOnThrow), CameraManager.MainCameraTransform().TransformDirection(cameraRelativeUpDirectionOnThrow));
        }

        // The same random torque sets the angular velocity in world space and is then added as a
        // local impulse.
        Vector3 randomTorque = Vector3.Lerp(randomTorqueOnThrowMin, randomTorqueOnThrowMax, Random.value);
        thisRigidbody.angularVelocity = transform.TransformVector(randomTorque);
        thisRigidbody.AddRelativeTorque(randomTorque, ForceMode.Impulse);

        // The weapon deals hits while thrown only when hitForce is positive, which also decides
        // child collision.
        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Needs the rigidbody, which PickUp may have destroyed.
    /// </summary>
    public override void AddTorque(Vector3 torque) {
        thisRigidbody.AddTorque(torque);
    }

    /// <summary>
    /// Destroys all weapon mechanics but keeps model in scene.  Destroy object manually later.
    /// </summary>
    public override void DestroyWeapon(bool environmentOnlyCollision = false) {
        StopWooshSound();
        StopThrowSound();

        // environmentOnlyCollision picks a layer that lets the remaining model collide only with
        // the environment.
        SetLayerRecursive(gameObject, environmentOnlyCollision ? LayerManager.EnvironmentOnlyLayer : LayerManager.DefaultLayer);

        WeaponChild[] weaponChildren = GetComponentsInChildren<WeaponChild>();
        for (int i = 0, l = weaponChildren.Length; i < l; i++) {
            Destroy(weaponChildren[i]);
        }

        for (int i = 0, l = voxelWeapons.Length; i < l; i++) {
            Destroy(voxelWeapons[i].gameObject);
        }

        // The component goes last, after the loops that still read its fields.
        Destroy(this);
    }

    /// <summary>
    /// Picks a grip and its cached inverse rotation together. The enemy flag matters only for the
    /// combat grip.
    /// </summary>
    public void SetHandHold(bool combatHold, bool enemy) {
        if (combatHold) {
            useHandHold = enemy ? handHoldEnemy : handHold;
            if (!enemy) {
                useHandHoldLocalRotationInverse.x = handHoldLocalRotationInverse.x;
                useHandHoldLocalRotationInverse.y = handHoldLocalRotationInverse.y;
                useHandHoldLocalRotationInverse.z = handHoldLocalRotationInverse.z;
                useHandHoldLocalRotationInverse.w = handHoldLocalRotationInverse.w;
            }
            else {
                useHandHoldLocalRotationInverse.x = handHoldEnemyLocalRotationInverse.x;
                useHandHoldLocalRotationInverse.y = handHoldEnemyLocalRotationInverse.y;
                useHandHoldLocalRotationInverse.z = handHoldEnemyLocalRotationInverse.z;
                useHandHoldLocalRotationInverse.w = handHoldEnemyLocalRotationInverse.w;
            }
        }
        else {
            useHandHold = handHoldNonCombat;
            useHandHoldLocalRotationInverse.x = handHoldNonCombatLocalRotationInverse.x;
            useHandHoldLocalRotationInverse.y = handHoldNonCombatLocalRotationInverse.y;
            useHandHoldLocalRotationInverse.z = handHoldNonCombatLocalRotationInverse.z;
            useHandHoldLocalRotationInverse.w = handHoldNonCombatLocalRotationInverse.w;
        }
    }

    public override void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up) {
        // The rotation is set first so that useHandHold.position below reflects the new
        // orientation. The root is then shifted by the grip's offset, so the grip lands on
        // position: a grip 0.3 above the root puts the root 0.3 below the target.
        transform.rotation = Quaternion.LookRotation(forward, up) * useHandHoldLocalRotationInverse;
        Vector3 handHoldPosition = useHandHold.position;
        Vector3 transformPosition = transform.position;
        position.x -= handHoldPosition.x - transformPosition.x;
        position.y -= handHoldPosition.y - transformPosition.y;
        position.z -= handHoldPosition.z - transformPosition.z;
        transform.position = position;
    }

    /// <summary>
    /// Moves the weapon to its attacking layer and turns on child collision when hitForce is
    /// positive. Unlike StartAttackingEnemy, this also sets isAttacking.
    /// </summary>
    public override void StartAttacking() {
        isAttacking = true;

        if (weaponEffect) {
            weaponEffect.Attack();
        }

        SetLayerRecursive(gameObject, heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);

        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    public override void StartAttackingEnemy() {
        if (weaponEffect) {
            weaponEffect.Attack();
        }

        SetLayerRecursive(gameObject, heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);

        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Returns the weapon to the held layer with no hit force. The woosh sound is stopped here only
    /// for non-player holders.
    /// </summary>
    public override void StopAttacking() {
        isAttacking = false;

        if (!heldByPlayer) {
            StopWooshSound();
        }

        SetLayerRecursive(gameObject, LayerManager.HeldWeaponLayer);

        currentHitForce = 0;
        SetChildCollision(false);
    }

    /// <summary>
    /// Starts at -10 so the first collision always passes the cooldown check.
    /// </summary>
    private float EnvironmentCollisionTime = -10;
    /// <summary>
    /// Reacts only for weapons last held by the player. Because of Mathf.Min(1, l), the loop looks
    /// at the first contact only. It runs a break check that forces replacement when the weapon is
    /// stabbing, swinging or thrown, and restarts the cooldown only when such a check runs.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        if (!wasLastHeldByPlayer) {
            return;
        }

        if (Time.time < EnvironmentCollisionTime + MinTimeBetweenHitBreakChecks) {
            return;
        }

        if (stopAttackIfHitEnvironment) {
            HitSomething();
        }

        for (int i = 0, l = collision.contacts.Length; i < Mathf.Min(1, l); i++) {
            Vector3 normal = collision.contacts[i].normal;
            if (replaceWithOnBreak && weaponAttack) {
                if ((weaponAttack.isStabbing || weaponAttack.isSwinging || thrown)) {
                    EnvironmentCollisionTime = Time.time;
                    if (CheckForBreak(-normal, true, 1, true)) {
                        break;
                    }
                }
            }
        }
    }

    public override bool DamageWeapon(float amount, bool wasBlocking = false) {
        bool weaponDamaged = false;
        if (!CheatsManager.UnbreakableWeapons) {
            // && binds tighter than ||, so this reads as (not blocking and hitCount reached) or
            // (blocking and blockCount reached). Health is clamped at 0. The result is true
            // whenever damage was applied, even an amount of 0, and false while the unbreakable
            // cheat is on.
            if (!wasBlocking && hitCount >= numHitsBeforeDamage || (wasBlocking && blockCount >= numBlocksBeforeDamage)) {
                health -= amount;
                if (health < 0) {
                    health = 0;
                }

                weaponDamaged = true;
            }
        }

        return weaponDamaged;
    }

    public override void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint) {
        if (attemptToFixStabPosition) {
            // Moves the weapon along the line to the hit point until MinDistanceForFixPosition
            // remains: from 0.5 away, distAddOn is 0.3 and the weapon moves 0.6 of the offset,
            // leaving 0.2.
            Vector3 offset = hitPoint - transform.position;
            float distSqr = offset.sqrMagnitude;
            if (distSqr > MinDistanceForFixPositionSqr) {
                float distMag = Mathf.Sqrt(distSqr);
                float distAddOn = distMag - MinDistanceForFixPosition;
                transform.position += offset * (distAddOn / distMag);
            }
        }

        // The child is saved before Break, which skips it and destroys the weapon object. Unity
        // destroys objects at the end of the frame, so moving the child to otherTransform first
        // keeps it alive, and DestroyWeapon then strips what is left.
        if (breakStickInChild) {
            Transform stickChild = breakStickInChild;
            Reparent(null);
            Break(Vector3Zero, true);
            stickChild.SetParent(otherTransform);
            DestroyWeapon();
            if (!attemptToFixStabPosition) {
                stickChild.Translate(localOffsetOnStab, Space.Self);
            }
        }
        else {
            // With no stick-in child, the whole weapon is parented to the body part and left as a
            // plain model.
            Reparent(otherTransform);
            DestroyWeapon();
        }
    }

    /// <summary>
    /// Resolves a strike on a body part: damage, wound effect, sound, stick-in and break rolls,
    /// then knockdown or explosion. Returns false when the weapon is neither held nor thrown;
    /// otherwise true unless it stuck in, and even then true when a replacement weapon is set and
    /// the attack was a stab, swing or throw.
    /// </summary>
    public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting) {
        bool successHit = false;

        if (!held && !thrown) {
            successHit = false;
        }
        else {
            bool damaged = false;
            bool stuckIn = false;
            bool weaponDamaged = false;

            StopWooshSound();
            StopThrowSound();

            // Read before the hit lands, so a killing blow still counts as hitting a living enemy
            // for weapon wear and the full break chance.
            bool enemyDead = bodyPart && bodyPart.enemy.isDead;

            if (bodyPart && HitEnemy(bodyPart.enemy)) {
                float hitDamage = thrown ? Random.Range(minThrowDamage, maxThrowDamage) * bodyPart.enemy.thrownDamageMultiplier : Random.Range(minDamage, maxDamage);
                if (playerHitting && bodyPart.enemy.IsKnockedDown) {
                    hitDamage *= damageMultiplierForDownedEnemies;
                }

                // Only player hits on living enemies wear the weapon down.
                if (playerHitting && !enemyDead) {
                    weaponDamaged = DamageWeapon(weaponDamageAmountOnHit);
                }

                // The impact animation amount varies between half and all of
                // impactAnimationAmount: a roll of 0 gives 0.5×, and a roll of 1 gives 1×.
                bodyPart.Hit(hitDamage, hitFromPoint, point, -normal, knockbackForce, impactAnimationAmount + (Random.value * 0.5f - 0.5f) * impactAnimationAmount, this);

                if (playerHitting) {
                    EntityManager.BluntWoundEffect(bodyPart.transform, point, normal);
                }
                else if (Random.value < NonPlayerBloodChance) {
                    EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal);
                }

                // A head sound takes priority, then the weapon's own hit sound, then a random
                // impact sound for this surface on flesh.
                if (hasHitHeadSound && bodyPart.isHead) {
                    JALVIRIOSoundManager.PlayOneShot(hitHeadSound, point, null, hitVolume, 50, 1, false, JALVIRIOSoundManager.SoundType.Effect);
                }
                else if (hasHitSound) {
                    JALVIRIOSoundManager.PlayOneShot(hitSound, point, null, hitVolume, 50, 1, false, JALVIRIOSoundManager.SoundType.Effect);
                }
                else {
                    JALVIRIOSoundManager.ImpactSound impactSound = JALVIRIOSoundManager.GetRandomImpactSound(surfaceType, JALVIRIOSoundManager.SurfaceType.Flesh);
                    JALVIRIOSoundManager.PlayOneShot(impactSound.audioClip, point, null, impactSound.volume, 50, 1, false, JALVIRIOSoundManager.SoundType.Effect);
                }

                if (held || thrown) {
                    if (wasLastHeldByPlayer && weaponDamaged) {
                        // Curved health: with health times healthRecip at 0.5, healthPercent = 1 −
                        // 0.5^2.5 ≈ 0.82. The skewed roll leans high (a roll of 0.5 gives about
                        // 0.65), which makes sticking in less likely than the raw chance.
                        float healthPercent = 1f - Mathf.Pow(1f - health * healthRecip, 2.5f);
                        float skewedRoll = 1f - Mathf.Pow(1 - Random.value, 1.5f);
                        float stickInBase = 0;
                        float stickInMax = 1;
                        if (weaponAttack != null && weaponAttack.isStabbing) {
                            stickInBase = Mathf.Lerp(stickInChanceOnThrust, stickInChanceOnThrustFullHealth, healthPercent);
                            stickInMax = stickInChanceOnThrustFullHealth;
                        }
                        else if (weaponAttack != null && weaponAttack.isSwinging) {
                            stickInBase = Mathf.Lerp(stickInChanceOnSwing, stickInChanceOnSwingFullHealth, healthPercent);
                            stickInMax = stickInChanceOnSwingFullHealth;
                        }
                        else if (thrown) {
                            stickInBase = Mathf.Lerp(stickInChanceOnThrow, stickInChanceOnThrowFullHealth, healthPercent);
                            stickInMax = stickInChanceOnThrowFullHealth;
                        }

                        // Rolls only when the top chance is above 0.3 or healthPercent is below
                        // 0.75. The weapon sticks in when the roll does not exceed stickInBase. A
                        // thrown weapon embeds itself; a held one goes through its WeaponAttack.
                        if (stickInMax > 0.3f || healthPercent < 0.75f) {
                            if (skewedRoll - stickInBase <= 0) {
                                stuckIn = true;
                                if (thrown) {
                                    StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
                                }
                                else {
                                    weaponAttack.StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
                                }
                            }
                        }
                    }
                }

                // A living enemy may be knocked down. A dead or dying one may have the body part
                // explode, with the extra flag set on one roll in five.
                if (!bodyPart.enemy.IsDeadOrWillDie()) {
                    float knockdownRandom = Random.value;
                    if (knockdownRandom - knockdownChance <= 0) {
                        bodyPart.enemy.Knockdown(-normal * knockbackForce, point);
                    }
                }
                else {
                    //NOTE: This code handles body part explosions when killed with a weapon
                    float bodyExplodeRandom = Random.value;
                    if (bodyExplodeRandom - explodeVoxelChance <= 0) {
                        bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, Random.value < 0.2f, false, explodeVoxelSize);
                    }
                }

                if (!stuckIn) {
                    successHit = true;
                }

                if (replaceWithOnBreak && weaponAttack) {
                    if ((weaponAttack.isStabbing || weaponAttack.isSwinging || thrown)) {
                        successHit = true;
                    }
                }

                // Breaking is checked only after a hit that wore the weapon and did not stick. A
                // chanceMod of 0.1 makes breaks rare on enemies that were already dead.
                if (weaponDamaged && !stuckIn && successHit) {
                    if (thrown || (weaponAttack && (weaponAttack.isSwinging || weaponAttack.isStabbing))) {
                        CheckForBreak(-normal, false, enemyDead ? 0.1f : 1f, false);
                    }
                }

                // Counted after DamageWeapon, so with numHitsBeforeDamage at 2 the third player
                // hit is the first one to do damage (counts 0 and 1 fail, 2 passes).
                if (playerHitting) {
                    hitCount++;
                }
            }

            if (!stuckIn) {
                successHit = true;
            }
        }

        return successHit;
    }

    /// <summary>
    /// The break chance comes from the first match among stabbing, swinging, thrown, another
    /// weapon's hit, and blocking, then is scaled by chanceMod. Example: swing values 0.1 and 0.4
    /// with healthPercent 0.82 give 0.1 + 0.3 × 0.82 ≈ 0.35. The same roll and gate as the stick-in
    /// check in Hit decide whether it breaks.
    /// </summary>
    public override bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit, float chanceMod, bool ignoreReplaceChance = false) {
        float chance = 0;
        float breakChanceMax = 1;
        float healthPercent = 1f - Mathf.Pow(1f - health * healthRecip, 2.5f);
        if (weaponAttack && weaponAttack.isStabbing) {
            chance = Mathf.Lerp(breakChanceOnThrust, breakChanceOnThrustFullHealth, healthPercent);
            breakChanceMax = breakChanceOnThrustFullHealth;
        }
        else if (weaponAttack && weaponAttack.isSwinging) {
            chance = Mathf.Lerp(breakChanceOnSwing, breakChanceOnSwingFullHealth, healthPercent);
            breakChanceMax = breakChanceOnSwingFullHealth;
        }
        else if (thrown) {
            chance = Mathf.Lerp(breakChanceOnThrow, breakChanceOnThrowFullHealth, healthPercent);
            breakChanceMax = breakChanceOnThrowFullHealth;
        }
        else if (otherWeaponHit) {
            chance = Mathf.Lerp(breakChanceWhenHitFromOtherWeaponMin, breakChanceWhenHitFromOtherWeaponMax, Random.value);
            breakChanceMax = breakChanceWhenHitFromOtherWeaponMax;
        }
        else {
            chance = Mathf.Lerp(breakChanceOnBlock, breakChanceOnBlockFullHealth, healthPercent);
            breakChanceMax = breakChanceOnBlockFullHealth;
        }

        chance *= chanceMod;
        float skewedRoll = 1f - Mathf.Pow(1 - Random.value, 1.5f);
        if (breakChanceMax > 0.3f || healthPercent < 0.75f) {
            if (skewedRoll - chance <= 0) {
                // held and weaponAttack are copied before dropping, so the replacement step still
                // sees the holder as it was before the drop.
                bool held = this.held;
                WeaponAttack weaponAttack = this.weaponAttack;
                if (held) {
                    this.weaponAttack.DropWeapon();
                }

                if (replaceWithOnBreak != null) {
                    if (ignoreReplaceChance || Random.value - breakReplaceChance <= 0) {
                        if (held && weaponAttack != null) {
                            // A held weapon's replacement goes straight into the same hand;
                            // otherwise the replacement takes this weapon's position and rotation.
                            weaponAttack.PickUpWeapon(EntityManager.CreateWeapon(replaceWithOnBreak));
                        }
                        else {
                            Weapon replaceWithWeapon = EntityManager.CreateWeapon(replaceWithOnBreak);
                            replaceWithWeapon.transform.position = transform.position;
                            replaceWithWeapon.transform.rotation = transform.rotation;
                        }
                    }
                }
                // The break direction is scaled by 200 into the force pushed on each piece.
                Break(breakDir * 200);
                return true;
            }
        }
        return false;
    }

    public override void Break(Vector3 force, bool ignoreStickInChild = false) {
        RemoveMotionObject();

        // Each break piece, except the stick-in child when told to skip it, is unparented, given a
        // rigidbody and pushed by force. Its joint is removed, its renderer is shown, and
        // RemovePhysicsAndCollision is added to it.
        for (int i = 0, l = breakChildren.Length; i < l; i++) {
            Transform breakChild = breakChildren[i];
            if (ignoreStickInChild && breakStickInChild == breakChild) {
                continue;
            }

            breakChild.parent = null;
            Rigidbody breakBody = breakChild.GetComponent<Rigidbody>();
            if (!breakBody) {
                breakBody = breakChild.gameObject.AddComponent<Rigidbody>();
            }

            breakBody.AddForce(force);

            Joint joint = breakChild.GetComponent<Joint>();
            if (joint) {
                Destroy(joint);
            }

            Renderer childRenderer = breakChild.GetComponent<Renderer>();
            if (childRenderer) {
                childRenderer.enabled = true;
            }

            breakChild.gameObject.AddComponent<RemovePhysicsAndCollision>();
        }

        if (hasBreakSound) {
            JALVIRIOSoundManager.PlayOneShot(breakSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
        }

        if (createOnBreak) {
            GameObject createdObject = Instantiate(createOnBreak, transform.position, Quaternion.LookRotation(force.normalized));
            // The spawned break object takes the shared material of the first renderer object,
            // when its WeaponBreakHandler and that renderer exist.
            if (rendererObjects != null && rendererObjects.Length > 0 && rendererObjects[0]) {
                WeaponBreakHandler breakHandler = createdObject.GetComponent<WeaponBreakHandler>();
                if (breakHandler) {
                    breakHandler.SetMaterial(rendererObjects[0].GetComponent<Renderer>().sharedMaterial);
                }
            }
        }

        if (wasLastHeldByPlayer) {
            StatsManager.CurrentLevelWeaponsBroken++;
        }

        // Destroying the object also destroys any break pieces still parented to it; the pieces
        // handled above were unparented first.
        Destroy(gameObject);
    }

    /// <summary>
    /// Added only on player pickup. RemoveMotionObject strips every instance, including those on
    /// children.
    /// </summary>
    private void AddMotionObject() {
        gameObject.AddComponent<AmplifyMotionObject>();
    }

    private void RemoveMotionObject() {
        AmplifyMotionObjectBase[] amplifyMotions = GetComponentsInChildren<AmplifyMotionObjectBase>();
        for (int i = 0, l = amplifyMotions.Length; i < l; i++) {
            Destroy(amplifyMotions[i]);
        }
    }

    /// <summary>
    /// Editor helper that records every renderer in the hierarchy, the root included, as the
    /// weapon's renderer objects.
    /// </summary>
    [ContextMenu("Find Child Renderers")]
    private void FillChildRendererArray() {
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        rendererObjects = new GameObject[childRenderers.Length];
        for (int i = 0; i < childRenderers.Length; i++) {
            rendererObjects[i] = childRenderers[i].gameObject;
        }
    }

    /// <summary>
    /// Editor helper that marks every transform holding a collider as a break piece, including the
    /// root when it has a collider.
    /// </summary>
    [ContextMenu("Find Child Breakables")]
    private void FillChildBreakablesArray() {
        Collider[] childColliders = GetComponentsInChildren<Collider>();
        breakChildren = new Transform[childColliders.Length];
        for (int i = 0; i < childColliders.Length; i++) {
            breakChildren[i] = childColliders[i].transform;
        }
    }
}
