/*
 * Drives enemy behaviour through a simulated engine loop, advancing it in fixed 0.02 s ticks and
 * asserting on health, animator booleans, targets, renderers and manager statics. Each test builds
 * its own level from hand-assembled GameObjects: the managers, a player whose scripts stay
 * disabled, enemies with voxel body parts, and weapons. Helpers share the `assets` holder, which
 * keeps template objects inactive, and the `player` and `entities` fields that Level fills, so
 * helpers such as Land need Level to have run first. FreshStatics runs on construction and on
 * Dispose, so static game state can't carry from one test into the next. Animation events and
 * state-machine callbacks are fired by hand through SendMessage and fresh ScriptableObject
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Analytics;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class EnemyTests : GameTest
{
    /// <summary>
    /// Fixed step for every EngineLoop call; RunUntil's default 10 s allows about 500 of these
    /// steps.
    /// </summary>
    const float Dt = 0.02f;
    /// <summary>
    /// Children of this inactive holder stay inactive in the hierarchy, so templates parented here
    /// (the enemy prefab, held-weapon templates, blood, hat, glass) never run their own updates and
    /// aren't found by FindObjectsOfType.
    /// </summary>
    readonly Transform assets;
    /// <summary>
    /// Set by Level; Land and the trigger-zone messages read it.
    /// </summary>
    Player player;
    /// <summary>
    /// Set by Level; its enemyPrefab is what TestEnemySpawn clones.
    /// </summary>
    EntityManager entities;

    public EnemyTests()
    {
        // Statics are reset before any object is built, so a component's Awake never sees a
        // previous test's lists or flags.
        FreshStatics();
        var holder = new GameObject("Assets");
        holder.SetActive(false);
        assets = holder.transform;
    }

    public override void Dispose()
    {
        // Statics are reset again before the base class tears the scene down, so the next test
        // starts from defaults even if this one failed midway.
        FreshStatics();
        base.Dispose();
    }

    // The game's statics that outlive EngineLoop.Reset, as a fresh start of the program has them.
    static void FreshStatics()
    {
        // Both lists are replaced with new instances by reflection rather than cleared, so nothing
        // a previous test still holds can reach them.
        SetStatic(typeof(CharacterManager), "enemies", new List<Enemy>());
        SetStatic(typeof(CharacterManager), "attacking", new List<Enemy>());
        CharacterManager.ForcedCombat = false;
        CharacterManager.EnemiesKilled = 0;
        CheatsManager.ResetToDefaults();
        EntityManager.EveryoneIsAngry = false;
        GameManager.HasWon = false;
        SetStatic(typeof(CameraManager), "mainCamera", null);
        SetStatic(typeof(Ragdoll), "HasStoredPhysics", false);
        PhysicsStorage.StoredRigidbodySettings.Clear();
        PhysicsStorage.StoredCharacterJointSettings.Clear();
        // Both fields go to null, so the culling manager sets itself up again with the next
        // camera.
        foreach (var f in new[] { "cullingGroup", "referenceCamera" }) SetStatic(typeof(LODCullingManager), f, null);
        // The callback table keeps its fixed size of MaxLODObjects; only its contents are dropped.
        SetStatic(typeof(LODCullingManager), "callbacks", new LODCullingManager.LODStateChanged[LODCullingManager.MaxLODObjects]);
        // Together with the next line, this makes the emptied callback table look unused.
        SetStatic(typeof(LODCullingManager), "registeredCount", 0);
        SetStatic(typeof(LODCullingManager), "usedSlots", 0);
    }

    // The level's managers and the player (whose own scripts stay idle: only its body and health take part).
    void Level(bool sound = false)
    {
        // The input system is created before the player and managers that may read it when they
        // start.
        Make<InputSystem>();
        GameObject blood = Asset(new GameObject("Blood"));
        // The enemy prefab is built under the inactive holder, so it exists as a template without
        // ever joining the level's enemies.
        entities = Make<EntityManager>(m => { m.bluntHitParticles = m.bluntHitMinorParticles = blood; m.enemyPrefab = MakeEnemy(Vector3.zero, null, assets); });
        player = Make<Player>(p =>
        {
            // The player stands at (0, 1, 0); the distance checks in the combat test are measured
            // against this point.
            p.transform.position = Vector3.up;
            // Tests pass this collider to OnTriggerEnter when the player walks into a trigger zone
            // or the level exit.
            p.gameObject.AddComponent<BoxCollider>();
            p.colourGrading = p.gameObject.AddComponent<AmplifyColorEffect>();
            p.bloodOverlay = p.gameObject.AddComponent<ScreenOverlay>();
            p.gameObject.AddComponent<VignetteAndChromaticAberration>();
            p.disableWhenDead = new Behaviour[0];
            // The attack component is disabled and given empty arrays, so it holds references
            // without playing any part.
            var attack = p.gameObject.AddComponent<WeaponAttack>();
            attack.enabled = false;
            attack.armRenderers = attack.feetRenderers = new Renderer[0];
            attack.armColliders = attack.feetColliders = new Collider[0];
            // One ArmsWeapon fills all three weapon slots, and its empty sound names stop hits
            // from playing any clip.
            attack.armsWeapon = attack.punchWeapon = attack.footWeapon = p.gameObject.AddComponent<ArmsWeapon>();
            attack.armsWeapon.hitSound = attack.armsWeapon.hitHeadSound = attack.armsWeapon.hitKnockdownSound = "";
            attack.armsWeapon.voxelWeapons = new VoxelWeapon[0];
        });
        // With Player disabled, its per-frame logic never runs; its health and power still change
        // when enemies hit it or die.
        player.enabled = false;
        // Only tests that ask for sound get this manager; the others run without one.
        if (sound)
            Make<JALVIRIOSoundManager>(s =>
            {
                s.defaultAudioMixerGroup = new AudioMixerGroup(new AudioMixer(), "Master");
                s.soundTypeMixers = new AudioMixerGroup[3];
                // One flesh impact entry holds a single 100-sample clip at 1000 Hz, which is
                // enough to have something to play.
                s.impactSounds = new[] { new JALVIRIOSoundManager.ImpactSoundArray(0, JALVIRIOSoundManager.SurfaceType.Flesh, new[] { AudioClip.Create("Thud", 100, 1, 1000, false) }, 1f) };
            });
    }

    /// <summary>
    /// Passing false to SetParent keeps the local transform unchanged, so the object sits at the
    /// holder's origin offset.
    /// </summary>
    GameObject Asset(GameObject go) { go.transform.SetParent(assets, false); return go; }

    /// <summary>
    /// With blocks &gt; 0 the part becomes a hittable voxel body part. Its box collider has side
    /// blocks × 0.05, so 4 blocks give 0.2 and 2 give 0.1, and blockOffset is −blocks × 0.025, half
    /// that side, which centres the voxel grid on the collider. With blocks = 0 the part is a bare
    /// transform, as used for feet, the Arms holder, fists and blades. head picks BodyPartHead over
    /// Bodypart.
    /// </summary>
    static Transform Part(string name, Transform parent, Vector3 local, int blocks = 0, bool head = false)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        if (blocks > 0)
        {
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = Vector3.one * blocks * 0.05f;
            go.AddComponent<MeshRenderer>();
            VoxelObject v = go.AddComponent<VoxelObject>();
            v.width = v.height = v.depth = blocks;
            v.blockOffset = Vector3.one * (-blocks * 0.025f);
            if (head) go.AddComponent<BodyPartHead>(); else go.AddComponent<Bodypart>();
        }
        return go.transform;
    }

    /// <summary>
    /// The material name is what Face and the button checks read back, such as "Wince", "Dead" and
    /// "On".
    /// </summary>
    static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

    // The enemy prefab: root with body, animator, agent, ragdoll; voxel hips, head and hands; fists on the hands.
    static Enemy MakeEnemy(Vector3 at, Action<Enemy> setup = null, Transform parent = null)
    {
        var root = new GameObject("Enemy");
        // The root stays inactive while parts and fields are filled in, so Enemy's startup code
        // only runs at SetActive(true) with everything assigned.
        root.SetActive(false);
        // The prefab goes under the asset holder here, so its final SetActive(true) still leaves
        // it inactive in the hierarchy.
        if (parent) root.transform.SetParent(parent, false);
        root.transform.position = at;
        root.AddComponent<Rigidbody>();
        root.AddComponent<BoxCollider>().center = Vector3.up;
        Animator animator = root.AddComponent<Animator>();
        root.AddComponent<NavMeshAgent>();
        // The hips sit 1 up from the root, the head 0.6 above the hips (1.6 in world), and the
        // hands 0.3 out, up and forward from the hips.
        Transform hips = Part("Hips", root.transform, Vector3.up, 4);
        Transform head = Part("Head", hips, new Vector3(0f, 0.6f, 0f), 4, true);
        Transform left = Part("LeftHand", hips, new Vector3(-0.3f, 0.3f, 0.3f), 2);
        Transform right = Part("RightHand", hips, new Vector3(0.3f, 0.3f, 0.3f), 2);
        // Filling the animator's bone table lets enemy code look up hips, head, hands and feet by
        // HumanBodyBones.
        var bones = animator.boneTransforms;
        bones[HumanBodyBones.Hips] = hips;
        bones[HumanBodyBones.Head] = head;
        bones[HumanBodyBones.LeftHand] = left;
        bones[HumanBodyBones.RightHand] = right;
        bones[HumanBodyBones.LeftFoot] = Part("LeftFoot", hips, new Vector3(-0.15f, -0.9f, 0f));
        bones[HumanBodyBones.RightFoot] = Part("RightFoot", hips, new Vector3(0.15f, -0.9f, 0f));
        var arms = Part("Arms", root.transform, Vector3.zero).gameObject.AddComponent<ArmsWeapon>();
        arms.hitSound = arms.hitHeadSound = arms.hitKnockdownSound = "";
        // Making min and max equal fixes a fist hit at 0.2, so one enemy fist swing takes 1 down
        // to 0.8.
        arms.minDamage = arms.maxDamage = 0.2f;
        // Each hand gets one fist, so voxelWeapons[0] is the left fist and [1] is the right.
        arms.voxelWeapons = new[] { left, right }.Select(h => Part("Fist", h, Vector3.zero).gameObject.AddComponent<VoxelWeapon>()).ToArray();
        foreach (VoxelWeapon fist in arms.voxelWeapons) fist.damageRadius = 0.1f;
        Ragdoll ragdoll = root.AddComponent<Ragdoll>();
        // The ragdoll covers the four voxel parts plus the root, each through its Rigidbody; the
        // feet have none, so they aren't in the list.
        ragdoll.ragdollRigidbodies = new[] { hips, head, left, right, root.transform }.Select(t => t.GetComponent<Rigidbody>()).ToArray();
        ragdoll.ignoreCollisionWithColliders = ragdoll.enableCollidersOnRagdoll = new Collider[0];
        Enemy enemy = root.AddComponent<Enemy>();
        enemy.leftHandPunchWeapon = arms;
        enemy.hips = hips.gameObject;
        enemy.headTransform = head;
        enemy.bodyPartHead = head.GetComponent<BodyPartHead>();
        enemy.handTransformLeft = enemy.fingerTransformLeft = left;
        enemy.handTransformRight = enemy.fingerTransformRight = right;
        // Head, body and LOD renderers are kept apart; the culling test checks each group at
        // different camera distances.
        enemy.headRenderers = new Renderer[] { head.GetComponent<MeshRenderer>() };
        enemy.bodyRenderers = new Renderer[] { hips.GetComponent<MeshRenderer>() };
        enemy.lodRenderers = new Renderer[] { left.GetComponent<MeshRenderer>(), right.GetComponent<MeshRenderer>() };
        enemy.bodyNonVoxelRenderers = new Renderer[0];
        // Only one head group exists, so whichever group the enemy picks, its face materials carry
        // these known names.
        enemy.randomHeadMaterials = new[] { new Enemy.HeadMaterialGroup { face = Mat("Face"), faceWince = Mat("Wince"), faceDead = Mat("Dead"), faceMad = Mat("Mad"), faceBlink = Mat("Blink") } };
        enemy.randomBodyMaterials = new Enemy.BodyMaterialGroup[0];
        enemy.overrideHeadMaterial = new Enemy.HeadMaterialGroup[0];
        enemy.extraObjects = new Enemy.ExtraObject[0];
        enemy.enterCombatWithOthers = new Enemy[0];
        enemy.enterCombatWhenWeaponPickedUp = new Weapon[0];
        // Per-test overrides such as health, boxer or nonCombatAnimaton are applied while the root
        // is still inactive, so startup already sees them.
        setup?.Invoke(enemy);
        root.SetActive(true);
        return enemy;
    }

    /// <summary>
    /// Reads one animator bool by name; the tests use it to see which triggers the enemy code has
    /// set.
    /// </summary>
    static bool Trigger(Enemy e, string name) { return e.GetComponent<Animator>().GetBool(name); }

    /// <summary>
    /// done is checked before every step, so nothing runs if it already holds. t grows by Dt per
    /// step and the assert fails once t reaches seconds; for example, seconds = 2 allows about 100
    /// steps.
    /// </summary>
    static void RunUntil(Func<bool> done, float seconds = 10f)
    {
        for (float t = 0f; !done(); t += Dt)
        {
            Assert.True(t < seconds, "timed out");
            EngineLoop.Step(Dt);
        }
    }

    // Waits for the enemy's next attack and lands it (the animation's DoAttackDamage event); returns the player's loss.
    float Land(Enemy e)
    {
        // Stale bools from an earlier attack are cleared first, so the wait below only ends once a
        // fresh attack is chosen.
        foreach (string t in new[] { "Attack", "AttackType1", "AttackType2" }) e.GetComponent<Animator>().SetBool(t, false);
        RunUntil(() => Trigger(e, "Attack"));
        float before = player.health;
        // The animation event's float argument is 1.
        e.SendMessage("DoAttackDamage", 1f);
        EngineLoop.Step(Dt);
        // The result is 0 when the attack hurt someone other than the player, as when an enemy
        // fights another enemy.
        return before - player.health;
    }

    Weapon MakeWeapon(Vector3 at, Action<Weapon> setup = null, bool asset = false)
    {
        var go = new GameObject("Bat");
        // The weapon stays inactive until setup has run; with asset = true it becomes a dormant
        // template under the holder, positioned relative to it.
        go.SetActive(false);
        if (asset) Asset(go);
        go.transform.position = at;
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.8f);
        Weapon w = go.AddComponent<Weapon>();
        w.hitSound = w.hitHeadSound = w.hitKnockdownSound = w.breakSound = "";
        w.rendererObjects = new GameObject[0];
        // One VoxelWeapon sits on a bare child 0.3 forward, near the tip of the 0.8-long collider;
        // tests swing this piece.
        w.voxelWeapons = new[] { Part("Blade", go.transform, new Vector3(0f, 0f, 0.3f)).gameObject.AddComponent<VoxelWeapon>() };
        setup?.Invoke(w);
        go.SetActive(true);
        return w;
    }

    EnemyNonCombatAnimation Holding(Action<Weapon> setup = null)
    {
        // The new weapon becomes the animation's requiredWeapon template; an enemy given this
        // animation ends up holding a Weapon under its own hierarchy, which the tests find with
        // GetComponentInChildren.
        var holding = ScriptableObject.CreateInstance<EnemyNonCombatAnimation>();
        holding.requiredWeapon = MakeWeapon(Vector3.zero, setup, true);
        return holding;
    }

    /// <summary>
    /// The Collision reports `to` as the collider hit, with one contact at `from`'s bounds centre
    /// and an up normal.
    /// </summary>
    static Collision Contact(Collider from, Collider to) { return new Collision { collider = to, contacts = new[] { new ContactPoint(from.bounds.center, Vector3.up, from, to) } }; }

    // A swing as the animation and physics play it: the piece's hand moves into the part and the piece touches its collider.
    static void Swing(VoxelWeapon piece, Collider part)
    {
        // 0.2 s of play passes before the contact is made.
        EngineLoop.Run(0.2f, Dt);
        // Moving the hand by the gap between the piece and the part's centre puts the piece right
        // on that centre, inside any damage radius.
        piece.transform.parent.position += part.bounds.center - piece.transform.position;
        piece.SendMessage("OnCollisionEnter", Contact(piece.GetComponent<Collider>(), part));
        EngineLoop.Step(Dt);
    }

    [Fact]
    public void EnemiesInCombatChaseTheirTargetAndAttack()
    {
        Level(true);
        // With everyone angry and EnemiesKillEachother set, a and b (4 apart) pick each other and
        // not the player.
        EntityManager.EveryoneIsAngry = true;
        CheatsManager.EnemiesKillEachother = true;
        Enemy a = MakeEnemy(new Vector3(20f, 0f, 0f)), b = MakeEnemy(new Vector3(20f, 0f, 4f));
        RunUntil(() => a.Target != null && b.Target != null);
        Assert.Same(b, a.Target);
        Assert.Same(a, b.Target);
        Assert.True(a.numAttackers == 1 && b.numAttackers == 1);
        // a's attack aims at b, so the player loses nothing.
        Assert.Equal(0f, Land(a));
        RunUntil(() => Trigger(a, "Attack"));
        a.SendMessage("DoWooshSound", 1f);
        Swing(a.leftHandPunchWeapon.voxelWeapons[0], b.hips.GetComponent<Collider>());
        // One left-fist hit of 0.2 leaves b at 1 − 0.2 = 0.8.
        Assert.Equal(0.8f, b.health, 4);
        UnityEngine.Object.Destroy(a.gameObject);
        UnityEngine.Object.Destroy(b.gameObject);
        // The cheat is turned off before the second half, so the next three enemies go after the
        // player.
        CheatsManager.EnemiesKillEachother = false;

        // The template weapon is thick two-handed and deals 0.3; the armed enemy's hit later takes
        // exactly this from the player.
        EnemyNonCombatAnimation bar = Holding(w => { w.weaponHoldType = Weapon.WeaponHoldType.TwoHandedThick; w.damageAmountForEnemies = 0.3f; });
        Enemy unarmed = MakeEnemy(new Vector3(0f, 0f, 6f));
        Enemy boxer = MakeEnemy(new Vector3(6f, 0f, 0f), e => e.boxer = true);
        Enemy armed = MakeEnemy(new Vector3(-6f, 0f, 0f), e => e.nonCombatAnimaton = bar);
        RunUntil(() => unarmed.Target != null);
        Assert.Same(player, unarmed.Target);
        RunUntil(() => Trigger(unarmed, "Attack"));
        // When the attack state exits before the damage event, the event deals nothing, so health
        // stays at 1.
        ScriptableObject.CreateInstance<EnemyStopAttack>().OnStateExit(unarmed.GetComponent<Animator>(), default(AnimatorStateInfo), 0);
        unarmed.SendMessage("DoAttackDamage", 1f);
        EngineLoop.Step(Dt);
        Assert.Equal(1f, player.health);
        EngineLoop.Run(0.5f, Dt);
        // After 0.5 s the unarmed enemy has moved from z = 6 toward the player at the origin.
        Assert.True(unarmed.transform.position.z < 5.5f);
        Assert.Equal(0.1f, Land(unarmed), 4);
        // After one attack cycle it stands within 1.35 of the player in the horizontal plane.
        Assert.True(new Vector2(unarmed.transform.position.x, unarmed.transform.position.z).magnitude < 1.35f);
        float jabOrStraight = Land(boxer);
        // A boxer's blow depends on which attack type was set: 0.15 with AttackType1, otherwise
        // 0.25.
        Assert.Equal(Trigger(boxer, "AttackType1") ? 0.15f : 0.25f, jabOrStraight, 4);
        Assert.Equal(0.3f, Land(armed), 4);
        Assert.True(Trigger(armed, "HasWeapon") && Trigger(armed, "TwoHandedWeaponThick"));
    }

    /// <summary>
    /// This is the name of the material on the enemy's single head renderer, and it shows which
    /// face is worn.
    /// </summary>
    static string Face(Enemy e) { return e.headRenderers[0].sharedMaterial.name; }

    [Fact]
    public void HitsHurtProvokeAndKill()
    {
        Level(true);
        // Fixing the weapon's damage at 0.41 makes each swing below take an exact amount.
        EnemyNonCombatAnimation holding = Holding(w => w.minDamage = w.maxDamage = 0.41f);
        // enterCombatOnceHit keeps the hitter out of combat even after it hits someone.
        Enemy hitter = MakeEnemy(new Vector3(3f, 0f, 20f), e => { e.nonCombatAnimaton = holding; e.enterCombatOnceHit = true; });
        // Health 1.2304 is chosen so three 0.41 hits leave 0.8204, then 0.4104, then 0.0004, and
        // the fourth kills.
        Enemy victim = MakeEnemy(new Vector3(3f, 0f, 3f), e => e.health = 1.2304f);
        // 0.1 s lets the hitter take up the weapon from its animation before it is looked up.
        EngineLoop.Run(0.1f, Dt);
        Weapon bat = hitter.GetComponentInChildren<Weapon>();
        bat.voxelWeapons[0].damageRadius = 0.05f;
        // The bat is put in its attacking state, so the contacts below count as hits.
        bat.StartAttackingEnemy();
        var animator = victim.GetComponent<Animator>();

        Swing(bat.voxelWeapons[0], victim.hips.GetComponent<Collider>());
        Assert.Equal(0.8204f, victim.health, 4);
        // One hit is enough to put the victim in combat and make everyone angry; the hitter stays
        // out.
        Assert.True(victim.inCombat && EntityManager.EveryoneIsAngry && !hitter.inCombat);
        Assert.Same(hitter, victim.Target);
        Assert.Equal("Wince", Face(victim));
        // A body hit sets ImpactBody and not the general Impact trigger.
        Assert.True(Trigger(victim, "ImpactBody") && !Trigger(victim, "Impact"));
        Assert.Equal(1f, animator.GetLayerWeight(1));
        // Entering a body-impact state on layer 1 lets the enemy code fade that layer back to 0
        // within 0.5 s.
        animator.SetCurrentState(1, "body_impact_front_quick", 1f);
        EngineLoop.Run(0.5f, Dt);
        Assert.Equal(0f, animator.GetLayerWeight(1));

        Swing(bat.voxelWeapons[0], victim.headTransform.GetComponent<Collider>());
        Assert.Equal(0.4104f, victim.health, 4);
        // A head hit sets Impact and the two-handed face-clutch reaction.
        Assert.True(Trigger(victim, "Impact") && Trigger(victim, "FaceClutchReactionBothHands"));
        var clutch = ScriptableObject.CreateInstance<EnemyFaceClutchStartStop>();
        // While the clutch state is entered on layer 1, the victim stays in place for 0.3 s; after
        // its exit, it moves again.
        clutch.OnStateEnter(animator, default(AnimatorStateInfo), 1);
        Vector3 at = victim.transform.position;
        EngineLoop.Run(0.3f, Dt);
        Assert.Equal(at, victim.transform.position);
        clutch.OnStateExit(animator, default(AnimatorStateInfo), 1);
        EngineLoop.Run(0.3f, Dt);
        Assert.NotEqual(at, victim.transform.position);
        // After two hits the mood is still Normal; the third hit, on the hand, makes it Angry.
        Assert.Equal(Enemy.EmotionalState.Normal, victim.emotionalState);

        Swing(bat.voxelWeapons[0], victim.handTransformLeft.GetComponent<Collider>());
        Assert.Equal(0.0004f, victim.health, 4);
        Assert.Equal(Enemy.EmotionalState.Angry, victim.emotionalState);
        Assert.True(Trigger(victim, "ArmCutReactionLeft") && victim.inArmCutAnimation && !victim.leftHanded);
        // The cut left hand is detached from the body, and leftHanded stays false, so the right
        // hand remains the holding hand.
        Assert.Null(victim.handTransformLeft.parent);
        ScriptableObject.CreateInstance<EndArmCutAnimation>().OnStateExit(animator, default(AnimatorStateInfo), 1);
        Assert.False(victim.inArmCutAnimation);

        Weapon dropped = MakeWeapon(Vector3.zero);
        // AddWeapon puts the weapon in the remaining right hand.
        victim.AddWeapon(dropped);
        Assert.Same(victim.handTransformRight, dropped.transform.parent);
        Swing(bat.voxelWeapons[0], victim.hips.GetComponent<Collider>());
        // The fourth hit kills: the kill counter goes to 1 and the player's power reaches 2.
        Assert.True(victim.isDead && CharacterManager.EnemiesKilled == 1 && player.power == 2f);
        // Death drops the held weapon and then ragdolls the body, detaching the hips and setting
        // the dead face.
        Assert.True(dropped.characterHolding == null && dropped.transform.parent == null);
        Assert.Equal(Ragdoll.RagdollState.ragdolled, victim.GetComponent<Ragdoll>().state);
        Assert.Null(victim.hips.transform.parent);
        Assert.Equal("Dead", Face(victim));
        // The dead victim no longer counts as the hitter's attacker.
        Assert.Equal(0, hitter.numAttackers);
    }

    [Fact]
    public void KnockedDownEnemiesGetUpAndFlyingLimbsKnockOthersDown()
    {
        Level();
        EntityManager.EveryoneIsAngry = true;
        Enemy flung = MakeEnemy(new Vector3(5f, 0f, 5f));
        // The hat template carries a VoxelObject and belongs on the head; chance 1 means the enemy
        // always wears a copy.
        var hat = Asset(new GameObject("Hat")).AddComponent<ExtraEnemyObject>();
        hat.gameObject.AddComponent<VoxelObject>();
        hat.bodypart = ExtraEnemyObject.BodyPart.Head;
        Enemy hit = MakeEnemy(new Vector3(5f, 0f, 7f), e =>
        {
            e.nonCombatAnimaton = Holding();
            e.extraObjects = new[] { new Enemy.ExtraObject { extraEnemyObject = hat, chance = 1f } };
        });
        EngineLoop.Run(0.1f, Dt);
        Weapon bat = hit.GetComponentInChildren<Weapon>();
        // The worn copy is found under the head by its instance name.
        Transform worn = hit.headTransform.Find("Hat(Clone)");
        // The agent is read from Enemy's private field, so the check sees the same instance the
        // enemy switches on and off.
        var agent = GetField<NavMeshAgent>(hit, "navMeshAgent");
        var ragdoll = hit.GetComponent<Ragdoll>();

        Assert.True(flung.Knockdown(Vector3.up * 10f, flung.transform.position));
        EngineLoop.Step(Dt);
        Rigidbody limb = flung.handTransformLeft.GetComponent<Rigidbody>();
        // The flung enemy's left hand moves at 8 forward and touches hit's hips, so a flying limb
        // knocks the second enemy down.
        limb.velocity = Vector3.forward * 8f;
        limb.SendMessage("OnCollisionEnter", Contact(limb.GetComponent<Collider>(), hit.hips.GetComponent<Collider>()));
        // The knock-down time drawn for that case lies between 4 and 7 s.
        Assert.True(hit.IsKnockedDown && hit.knockedDownTime >= 4f && hit.knockedDownTime <= 7f);
        EngineLoop.Step(Dt);
        Assert.Equal(Ragdoll.RagdollState.ragdolled, ragdoll.state);
        Assert.True(bat.characterHolding == null && !agent.enabled && !hit.GetComponent<Animator>().enabled);
        // While ragdolled, the hips and the hat come loose from the hierarchy, and the hat becomes
        // a free physics body.
        Assert.True(hit.hips.transform.parent == null && worn.parent == null && !worn.GetComponent<Rigidbody>().isKinematic);

        EngineLoop.Run(2f, Dt);
        // A second knock-down 2 s in restarts the clock: recovery begins within 0.1 s after the
        // new time runs out, counted from this call.
        hit.Knockdown(Vector3.zero, hit.transform.position);
        float down = hit.knockedDownTime, downAt = Time.time;
        RunUntil(() => ragdoll.state != Ragdoll.RagdollState.ragdolled);
        Assert.InRange(Time.time - downAt, down, down + 0.1f);
        Assert.True(Trigger(hit, "GetUpFromBelly") && hit.GetComponent<Animator>().enabled);
        // Recovery reattaches the hips to the root and starts the getting-up animation.
        Assert.Same(hit.transform, hit.hips.transform.parent);
        RunUntil(() => ragdoll.state == Ragdoll.RagdollState.animated, 2f);
        // The agent stays off for a while after the ragdoll is back to animated; 1.6 s later it is
        // on and the enemy is no longer knocked down.
        Assert.False(agent.enabled);
        EngineLoop.Run(1.6f, Dt);
        Assert.True(agent.enabled && !hit.IsKnockedDown);
    }

    [Fact]
    public void EnemiesClaimTheBestWeaponPickItUpAndDropIt()
    {
        Level();
        EntityManager.EveryoneIsAngry = true;
        // From (10, 0, 10), near is 1 away and far is about 2.24 away.
        Weapon near = MakeWeapon(new Vector3(11f, 0f, 10f)), far = MakeWeapon(new Vector3(10f, 0f, 12f));
        // Angry enemies that can't move stay at their spawn, so their choice of weapon depends on
        // distance and claims alone.
        Action<Enemy> angry = e => { e.emotionalState = Enemy.EmotionalState.Angry; e.canMove = false; };
        Enemy first = MakeEnemy(new Vector3(10f, 0f, 10f), angry);
        RunUntil(() => first.weaponToPickUp != null, 20f);
        // The nearer weapon is claimed first.
        Assert.True(near.claimed && !far.claimed);
        Assert.Same(near, first.weaponToPickUp);
        Enemy second = MakeEnemy(new Vector3(10f, 0f, 10f), angry);
        RunUntil(() => second.weaponToPickUp != null, 20f);
        // The second enemy at the same spot skips the claimed near weapon and takes the far one.
        Assert.Same(far, second.weaponToPickUp);

        RunUntil(() => near.characterHolding != null);
        Assert.Same(first, near.characterHolding);
        // A picked-up weapon hangs from the enemy's hand transform and sets the low pick-up and
        // HasWeapon triggers.
        Assert.Same(first.HandTransform, near.transform.parent);
        Assert.True(near.held && Trigger(first, "PickUpLow") && Trigger(first, "HasWeapon"));
        first.Kill();
        EngineLoop.Step(Dt);
        // Death releases everything: holder, claim, held flag and parent.
        Assert.True(near.characterHolding == null && !near.claimed && !near.held && near.transform.parent == null);

        // A weapon destroyed during the pickup animation: the enemy goes on to pick up the next one.
        Weapon gone = MakeWeapon(new Vector3(31f, 0f, 30f));
        Enemy third = MakeEnemy(new Vector3(30f, 0f, 30f), angry);
        RunUntil(() => Trigger(third, "PickUpLow"), 20f);
        // The weapon is destroyed after the pick-up animation has started.
        UnityEngine.Object.Destroy(gone.gameObject);
        EngineLoop.Run(1f, Dt);
        Weapon next = MakeWeapon(new Vector3(30f, 0f, 31f));
        RunUntil(() => next.characterHolding != null, 20f);
        // The enemy picks up a weapon placed after that, so the lost pick-up doesn't leave it
        // stuck.
        Assert.Same(third, next.characterHolding);
    }

    /// <summary>
    /// Creates a non-combat animation asset of the given subtype and lets the caller fill its
    /// fields.
    /// </summary>
    static T Anim<T>(Action<T> setup = null) where T : EnemyNonCombatAnimation
    {
        T anim = ScriptableObject.CreateInstance<T>();
        setup?.Invoke(anim);
        return anim;
    }

    [Fact]
    public void IdleEnemiesAnimateUntilSomethingStartsTheirFight()
    {
        Level();
        // The glass is a template; the bar enemy gets a copy in its right hand.
        GameObject glass = Asset(new GameObject("Glass"));
        Enemy bar = MakeEnemy(new Vector3(0f, 0f, 10f), e => e.nonCombatAnimaton = Anim<EnemyNonCombatAnimation>(a =>
        {
            a.mainAnimation = EnemyNonCombatAnimation.AnimationTriggers.NCBarLeanDrink;
            a.additiveAnimation = EnemyNonCombatAnimation.AdditiveAnimationTriggers.NCADrink;
            // handednessDependant = false keeps the prop in the right hand whatever the enemy's
            // handedness.
            a.rightHandProp = new EnemyNonCombatAnimation.HandProp { prop = glass, handednessDependant = false };
        }));
        Enemy dancer = MakeEnemy(new Vector3(2f, 0f, 10f), e => e.nonCombatAnimaton = Anim<EnemyDanceAnimation>(a => a.danciness = EnemyDanceAnimation.Danciness.Travolta));
        Enemy dj = MakeEnemy(new Vector3(4f, 0f, 10f), e => e.nonCombatAnimaton = Anim<EnemyDJAnimation>());
        Enemy band = MakeEnemy(new Vector3(6f, 0f, 10f), e => e.nonCombatAnimaton = Anim<EnemyRandomAnimation>(a => a.randomAnimations = new[] { EnemyNonCombatAnimation.AnimationTriggers.NCGuitar, EnemyNonCombatAnimation.AnimationTriggers.NCDrums }));
        Weapon chair = MakeWeapon(new Vector3(8f, 0f, 10f)), bottle = MakeWeapon(new Vector3(10f, 0f, 12f));
        Action<Enemy> onlyWhenHit = e => e.enterCombatOnceHit = true;
        // The seated enemy joins the fight only when hit or when its chair is disturbed, as shown
        // further down.
        Enemy seated = MakeEnemy(new Vector3(8f, 0f, 10f), e => { onlyWhenHit(e); e.sittingOnWeapon = chair; });
        // The guard also enters combat when the bottle is picked up.
        Enemy guard = MakeEnemy(new Vector3(10f, 0f, 10f), e => { onlyWhenHit(e); e.enterCombatWhenWeaponPickedUp = new[] { bottle }; });
        Enemy hitOnly = MakeEnemy(new Vector3(12f, 0f, 10f), onlyWhenHit);
        Enemy z1 = MakeEnemy(new Vector3(0f, 0f, 20f)), z2 = MakeEnemy(new Vector3(2f, 0f, 20f));
        // friend is linked to z1, so it joins the fight when z1 does.
        Enemy friend = MakeEnemy(new Vector3(4f, 0f, 20f), e => { onlyWhenHit(e); e.enterCombatWithOthers = new[] { z1 }; });
        EnemyTriggerZone zone = Make<EnemyTriggerZone>(z => z.enemies = new[] { z1, z2 });
        Enemy[] all = { bar, dancer, dj, band, seated, guard, hitOnly, z1, z2, friend };
        // True when the enemy has at least one of the named animator bools set.
        Func<Enemy, string[], bool> any = (e, names) => names.Any(n => Trigger(e, n));

        EngineLoop.Step(Dt);
        Assert.True(Trigger(bar, "NCBarLeanDrink") && Trigger(dancer, "NCDanceIdle") && Trigger(dj, "NCDJScratch") && any(band, new[] { "NCGuitar", "NCDrums" }));
        Assert.Same(bar.handTransformRight, bar.GetComponentsInChildren<Transform>().First(t => t.name == "Glass(Clone)").parent);
        // Layer 2 carries the non-combat animations and is at full weight while enemies idle.
        Assert.Equal(1f, bar.GetComponent<Animator>().GetLayerWeight(2));
        // DJScratch is cleared so that, after 5.2 s, a set DJ bool shows the DJ has chosen again.
        dj.GetComponent<Animator>().SetBool("NCDJScratch", false);
        EngineLoop.Run(5.2f, Dt);
        Assert.True(Trigger(bar, "NCADrink") && any(dj, new[] { "NCDJScratch", "NCDJCheer", "NCDJAdjust" }));
        Assert.True(any(dancer, new[] { "NCDancePointLeft", "NCDancePointRight", "NCDanceSpinLeft", "NCDanceSpinRight", "NCDanceHandCircles", "NCDanceSideSwipes" }));
        // The zone marks z1 as waiting for the trigger and adds z1 to z2's combat links.
        Assert.True(all.All(e => !e.inCombat) && z1.waitForTrigger && z2.enterCombatWithOthers.Contains(z1));
        var look = ScriptableObject.CreateInstance<StopHeadLookAnimation>();
        // Entering the state on layer 2 turns head-look off, and its exit turns it back on.
        look.OnStateEnter(guard.GetComponent<Animator>(), default(AnimatorStateInfo), 2);
        Assert.False(guard.AllowHeadLook);
        look.OnStateExit(guard.GetComponent<Animator>(), default(AnimatorStateInfo), 2);
        Assert.True(guard.AllowHeadLook);
        // TransitionToCombat's exit only fades layer 2 out within 0.4 s; it doesn't start combat.
        ScriptableObject.CreateInstance<TransitionToCombat>().OnStateExit(hitOnly.GetComponent<Animator>(), default(AnimatorStateInfo), 2);
        EngineLoop.Run(0.4f, Dt);
        Assert.True(hitOnly.GetComponent<Animator>().GetLayerWeight(2) == 0f && !hitOnly.inCombat);

        // Moving the chair 0.5 out from under the seated enemy knocks it down and starts the fight
        // for it and for everyone.
        chair.transform.position += Vector3.right * 0.5f;
        EngineLoop.Run(0.5f, Dt);
        Assert.True(seated.inCombat && seated.IsKnockedDown && EntityManager.EveryoneIsAngry);
        // Enemies without a start condition join in; those that need a hit, the bottle, the zone
        // or a linked enemy stay out.
        Assert.True(new[] { bar, dancer, dj, band }.All(e => e.inCombat) && new[] { guard, hitOnly, z1, z2, friend }.All(e => !e.inCombat));
        Assert.Equal(0f, bar.GetComponent<Animator>().GetLayerWeight(2));
        // Combat ends the idle animation, so the glass copy is dropped from the hand.
        Assert.Null(GameObject.Find("Glass(Clone)").transform.parent);

        zone.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        EngineLoop.Step(Dt);
        // The player entering the zone brings in z1, z2 and, through its link to z1, friend; after
        // that the zone is destroyed, and Unity's overloaded equality then reports it as null.
        Assert.True(z1.inCombat && z2.inCombat && friend.inCombat && zone == null);
        bottle.PickUp(player, player.transform, null, true);
        // A direct Bodypart hit counts as being hit for an enemy that only fights once hit.
        hitOnly.hips.GetComponent<Bodypart>().Hit(0.1f, Vector3.zero, hitOnly.hips.transform.position, Vector3.forward, 1f, 1f, null);
        EngineLoop.Step(Dt);
        Assert.True(guard.inCombat && hitOnly.inCombat);
    }

    [Fact]
    public void DistantEnemiesTurnTheirRenderersOffByBand()
    {
        // The culling code finds the camera by the MainCamera tag.
        Camera view = Make<Camera>(c => c.gameObject.tag = "MainCamera");
        Enemy e = MakeEnemy(Vector3.zero);
        // Moves the camera to (0, 1, z), runs 0.1 s and checks the body and head renderers against
        // body and the LOD renderers against detail; a null detail skips that check.
        Action<float, bool, bool?> at = (z, body, detail) =>
        {
            view.transform.position = new Vector3(0f, 1f, z);
            EngineLoop.Run(0.1f, Dt);
            Assert.True(body == e.bodyRenderers[0].enabled && body == e.headRenderers[0].enabled);
            if (detail.HasValue) Assert.True(e.lodRenderers.All(r => r.enabled == detail.Value));
        };
        at(5f, true, true);
        // Within 25 the body stays on but the LOD detail goes off; at 70 the body goes off too.
        // Going 70 → 35 → 5 turns them back on, so the bands work in both directions.
        at(25f, true, false);
        at(5f, true, true);
        at(70f, false, null);
        at(35f, true, false);
        at(5f, true, true);
        e.transform.position = new Vector3(0f, 0f, 100f);
        // With the enemy 95 away but out of combat, everything stays on; once StartCombat is
        // called, the same distance turns the body off.
        at(5f, true, true);
        e.StartCombat();
        at(5f, false, null);
    }

    static Enemy.EnemyInstanceSettings Settings(float health)
    {
        // Instance settings with the given health and empty lists for every array field.
        return new Enemy.EnemyInstanceSettings { health = health, overrideHeadMaterial = new Enemy.HeadMaterialGroup[0], enterCombatWithOthers = new Enemy[0], enterCombatWhenWeaponPickedUp = new Weapon[0], extraObjects = new Enemy.ExtraObject[0] };
    }

    static Transform Point(float x, float z) { var t = new GameObject("Point").transform; t.position = new Vector3(x, 0f, z); return t; }

    /// <summary>
    /// FindObjectsOfType doesn't return inactive objects, so the prefab under the asset holder
    /// isn't counted, and dead enemies are filtered out.
    /// </summary>
    static Enemy[] Living() { return UnityEngine.Object.FindObjectsOfType<Enemy>().Where(e => !e.isDead).ToArray(); }

    [Fact]
    public void LevelStagesStartOnTimeKillsOrAnotherStageAndTheExitWins()
    {
        Level();
        Camera view = Make<Camera>(c => c.gameObject.tag = "MainCamera");
        Action<Enemy> onlyWhenHit = e => e.enterCombatOnceHit = true;
        // Two of the enemies only fight once hit, so only the stages and the zone can bring them
        // into combat.
        Enemy first = MakeEnemy(new Vector3(0f, 0f, 10f), onlyWhenHit), later = MakeEnemy(new Vector3(3f, 0f, 10f), onlyWhenHit), zoned = MakeEnemy(new Vector3(6f, 0f, 10f));
        EnemyTriggerZone zone = Make<EnemyTriggerZone>(z => z.enemies = new[] { zoned });
        Transform[] points = { Point(-5f, 20f), Point(5f, 20f) };
        LevelProgression level = Make<LevelProgression>(l =>
        {
            // The stages are: Start at 1 s with first and the zone; then 2 s after Start with
            // later; then, at half the enemies killed, a wave of 3 at two points with health 2.
            l.stages = new[]
            {
                new LevelProgression.ProgressStage { stageName = "Start", time = 1f, enemies = new[] { first }, zones = new[] { zone } },
                new LevelProgression.ProgressStage { triggerAfterStage = "Start", timeAfterStage = 2f, enemies = new[] { later } },
                new LevelProgression.ProgressStage { kills = 0.5f, waves = new[] { new LevelProgression.Wave { spawnPoints = points, numEnemies = 3, enemySettings = Settings(2f) } } },
            };
            l.levelCompleteCameraPositions = points;
        });
        LevelExitZone exit = Make<LevelExitZone>(x => { x.gameObject.AddComponent<MeshRenderer>(); x.gameObject.AddComponent<BoxCollider>().isTrigger = true; });
        EngineLoop.Run(2f, Dt);
        // Six enemies in total: the three placed ones plus the wave of 3.
        Assert.Equal(6, level.totalEnemies);
        // 2 s without combat trigger nothing, so stage time only counts once combat has started;
        // the exit stays hidden and disabled.
        Assert.True(!first.inCombat && !level.stages[0].hasTriggered && !exit.GetComponent<Renderer>().enabled && !exit.GetComponent<Collider>().enabled);

        EntityManager.StartCombat();
        EngineLoop.Run(1.1f, Dt);
        // 1.1 s after combat starts, Start has brought in first, and its zone has brought in zoned
        // and then been destroyed.
        Assert.True(first.inCombat && zoned.inCombat && zone == null && !later.inCombat);
        EngineLoop.Run(2f, Dt);
        Assert.True(later.inCombat);

        // Killing the three placed enemies makes 3/6 = 0.5, which reaches the kill stage.
        first.Kill();
        later.Kill();
        zoned.Kill();
        // The wave adds one enemy per step.
        for (int spawned = 1; spawned <= 3; spawned++)
        {
            EngineLoop.Step(Dt);
            Assert.Equal(spawned, Living().Length);
        }
        Enemy[] wave = Living();
        // Spawn points are used in turn: 0, 1, then back to 0.
        Assert.Equal(new[] { points[0].position, points[1].position, points[0].position }, wave.Select(e => e.transform.position).ToArray());
        Assert.All(wave, e => Assert.Equal(2f, e.health));
        Assert.False(exit.GetComponent<Renderer>().enabled);

        foreach (Enemy e in wave) e.Kill();
        EngineLoop.Step(Dt);
        // With every enemy dead, the exit appears and becomes enterable.
        Assert.True(exit.GetComponent<Renderer>().enabled && exit.GetComponent<Collider>().enabled);
        exit.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        EngineLoop.Step(Dt);
        Assert.True(GameManager.HasWon && !exit.GetComponent<Collider>().enabled);
        // Winning moves the camera to the first completion position, and 5 s later to the second.
        Assert.Equal(points[0].position, view.transform.position);
        EngineLoop.Run(5f, Dt);
        Assert.Equal(points[1].position, view.transform.position);
        // Two "LevelWon" analytics events are recorded.
        Assert.Equal(new[] { "LevelWon", "LevelWon" }, Analytics.RecordedEvents.Select(r => r.name).ToArray());
    }

    [Fact]
    public void ALevelOpensWithTheIntroOnANewRunAndWithCombatOnARestart()
    {
        AudioSource ambient = null, heartbeat = null, music = null;
        UnityEngine.UI.Text intro = null;
        GameObject phone = null;
        GameObject[] messages = null;
        // The registered scene builder creates the sounds, intro text, phone and the EntityManager
        // whenever "AttackTest" loads.
        EngineLoop.AddScene("AttackTest", () =>
        {
            // 60000 samples at 1000 Hz is a 60 s loop, long enough that no source stops on its own
            // during the test.
            AudioClip loop = AudioClip.Create("Loop", 60000, 1, 1000, false);
            Func<AudioSource> source = () => { var a = new GameObject("Sound").AddComponent<AudioSource>(); a.clip = loop; return a; };
            ambient = source();
            heartbeat = source();
            music = source();
            intro = Make<UnityEngine.UI.Text>();
            phone = new GameObject("Phone");
            messages = new[] { new GameObject("1"), new GameObject("2"), new GameObject("3") };
            Make<Phone>(p => { p.phone = phone; p.messages = messages; });
            Make<EntityManager>(m => { m.introText = intro; m.ambientSound = ambient; m.heartbeatSound = heartbeat; m.musicSound = m.musicSound2 = music; });
        });
        // The flag is set beforehand so the check below shows that starting the game clears it.
        EntityManager.EveryoneIsLooking = true;
        Make<Menu>().StartGame();
        EngineLoop.Run(0.04f, Dt);
        // Two steps in, the first run has begun: ambient sound at 0.4 and the intro text fully
        // shown.
        Assert.True(!EntityManager.FirstRun && !EntityManager.EveryoneIsLooking && ambient.isPlaying && ambient.volume == 0.4f && intro.color.a == 1f);
        EngineLoop.Run(3.5f, Dt);
        // About 3.5 s in, the intro text is fading.
        Assert.InRange(intro.color.a, 0.4f, 0.6f);
        EngineLoop.Run(5.6f, Dt);
        // About 9 s in, the text is gone and the first phone message shows while the phone itself
        // is still hidden.
        Assert.True(intro.color.a == 0f && messages[0].activeSelf && !messages[1].activeSelf && !phone.activeSelf);
        EngineLoop.Run(1f, Dt);
        // About 10 s in, the phone is up, the heartbeat rises and the ambient sound is lowered.
        Assert.True(phone.activeSelf && heartbeat.volume > 0f && ambient.volume < 0.4f);
        EngineLoop.Run(8f, Dt);
        // About 18 s in, all messages have shown, the phone is away, everyone is looking, and
        // music hasn't started.
        Assert.True(messages.All(m => m.activeSelf) && !phone.activeSelf && EntityManager.EveryoneIsLooking && !EntityManager.EveryoneIsAngry && !music.isPlaying);
        EngineLoop.Run(5f, Dt);
        // About 23 s in, the fight starts: music plays at 0.6 and the heartbeat is silenced.
        Assert.True(EntityManager.EveryoneIsAngry && !intro.enabled && music.isPlaying && music.volume == 0.6f && heartbeat.volume == 0f);

        // Reloading the same scene stands for a restart after the first run.
        Application.LoadLevel("AttackTest");
        EngineLoop.Step(Dt);
        EntityManager.NewLevel(); // as GameManager.OnLevelWasLoaded does
        EngineLoop.Step(Dt);
        // A restart goes straight to combat: anger and music without the ambient intro or the
        // phone messages.
        Assert.True(EntityManager.EveryoneIsAngry && !intro.enabled && music.isPlaying && !ambient.isPlaying && messages.All(m => !m.activeSelf));
    }

    static SimpleTextMesh TextMesh(Transform parent = null)
    {
        // A text mesh needs a MeshFilter for the vertex check in the sandbox test.
        return Make<SimpleTextMesh>(t => t.gameObject.AddComponent<MeshFilter>(), parent);
    }

    /// <summary>
    /// The label is the action type's name, and the action component is added by Type; setup
    /// receives that component for configuration. stayPressed decides whether the cap stays down
    /// after a press.
    /// </summary>
    static WorldButton Button(Type action, bool stayPressed = true, Action<Component> setup = null)
    {
        return Make<WorldButton>(b =>
        {
            b.button = new GameObject("Cap").transform;
            b.button.SetParent(b.transform, false);
            b.buttonRenderers = new Renderer[] { b.button.gameObject.AddComponent<MeshRenderer>() };
            b.buttonOffMaterials = new[] { Mat("Off") };
            b.buttonOnMaterials = new[] { Mat("On") };
            b.renderersToHighlight = new Renderer[0];
            b.pressedPositionOffset = Vector3.down * 0.05f;
            b.stayPressed = stayPressed;
            b.label = action.Name;
            TextMesh(b.transform);
            Component a = b.gameObject.AddComponent(action);
            setup?.Invoke(a);
        });
    }

    [Fact]
    public void SandboxButtonsToggleCheatsAndObjectsAndSpawnUpToTheCaps()
    {
        Level();
        // Maps each cheat button type to a reader of the flag it should toggle.
        var cheats = new Dictionary<Type, Func<bool>>
        {
            { typeof(WorldButtonAlwaysKOKick), () => CheatsManager.AlwaysKOKick },
            { typeof(WorldButtonEnemiesIgnorePlayer), () => CheatsManager.EnemiesIgnorePlayer },
            { typeof(WorldButtonEnemiesKillEachother), () => CheatsManager.EnemiesKillEachother },
            { typeof(WorldButtonInvincibility), () => CheatsManager.Invincibility },
            { typeof(WorldButtonUnbreakableWeapons), () => CheatsManager.UnbreakableWeapons },
            { typeof(WorldButtonUnlimitedPower), () => CheatsManager.UnlimitedPower },
        };
        GameObject shown = new GameObject("Shown");
        // One button is made per cheat, plus an object toggle that shows or hides `shown`.
        WorldButton[] buttons = cheats.Keys.Select(t => Button(t)).Append(Button(typeof(WorldButtonObjectActiveToggle), true, a => ((WorldButtonObjectActiveToggle)a).objectToToggle = shown)).ToArray();
        Assert.False(shown.activeSelf);
        Assert.Equal("WorldButtonInvincibility", buttons[3].GetComponentInChildren<SimpleTextMesh>().text);
        // The label "WorldButtonInvincibility" has 24 characters, and each becomes a 4-vertex
        // quad: 4 × 24 = 96 vertices.
        Assert.Equal(4 * 24, buttons[3].GetComponentInChildren<MeshFilter>().sharedMesh.vertices.Length);
        foreach (WorldButton b in buttons) b.PressButton();
        // 0.3 s after the press nothing has changed yet; by 0.6 s every cheat is on and the object
        // is shown.
        EngineLoop.Run(0.3f, Dt);
        Assert.True(cheats.Values.All(on => !on()) && !shown.activeSelf);
        EngineLoop.Run(0.3f, Dt);
        Assert.True(cheats.Values.All(on => on()) && shown.activeSelf);
        // A pressed button holds its cap 0.05 down and shows the "On" material.
        Assert.True(buttons.All(b => b.pressed && b.button.localPosition == Vector3.down * 0.05f && b.buttonRenderers[0].sharedMaterial.name == "On"));
        // A second press turns everything off again and raises the caps.
        foreach (WorldButton b in buttons) b.PressButton();
        EngineLoop.Run(0.6f, Dt);
        Assert.True(cheats.Values.All(on => !on()) && !shown.activeSelf && buttons.All(b => b.button.localPosition == Vector3.zero));

        // The spawn counters are static, so they are reset here.
        WorldButtonSpawner.SpawnedEnemyCount = WorldButtonSpawner.SpawnedWeaponCount = 0;
        SpawnArea area = Make<SpawnArea>(a => { a.gameObject.AddComponent<MeshRenderer>(); a.transform.position = new Vector3(10f, 0f, 10f); });
        Weapon bat = MakeWeapon(Vector3.zero, null, true);
        WorldButton spawner = Button(typeof(WorldButtonSpawner), false, a =>
        {
            var w = (WorldButtonSpawner)a;
            w.spawnArea = area;
            w.weapons = new[] { bat };
            w.enemyTypes = new[] { Settings(3f) };
            // Each press spawns up to 2 weapons and 2 enemies.
            w.numWeaponsToSpawn = w.numEnemiesToSpawn = 2;
        });
        SimpleTextMesh enemiesText = TextMesh(), weaponsText = TextMesh();
        Make<SandboxLevel>(l => { l.enemiesSpawnedText = enemiesText; l.weaponsSpawnedText = weaponsText; });
        Func<int> weapons = () => UnityEngine.Object.FindObjectsOfType<Weapon>().Length;
        spawner.PressButton();
        EngineLoop.Run(1.1f, Dt);
        // A button without stayPressed pops back up after its press.
        Assert.True(!spawner.pressed && spawner.button.localPosition == Vector3.zero);
        // The bat template is inactive under the asset holder, so the two weapons counted are the
        // spawned ones.
        Assert.True(Living().Length == 2 && weapons() == 2 && Living().All(e => e.health == 3f));
        // Spawns land within 0.5 of the spawn area's centre in x and z.
        Assert.True(Living().All(e => Mathf.Abs(e.transform.position.x - 10f) <= 0.5f && Mathf.Abs(e.transform.position.z - 10f) <= 0.5f));
        Assert.Equal("2/100 ENEMIES SPAWNED\nRESTART LEVEL TO RESET ", enemiesText.text);
        // Starting at 99, each later press can add only one more of each before reaching the cap
        // of 100.
        WorldButtonSpawner.SpawnedEnemyCount = WorldButtonSpawner.SpawnedWeaponCount = 99;
        spawner.PressButton();
        EngineLoop.Run(1.1f, Dt);
        spawner.PressButton();
        EngineLoop.Run(1.1f, Dt);
        Assert.True(Living().Length == 3 && weapons() == 3 && WorldButtonSpawner.SpawnedEnemyCount == 100);
        Assert.Equal("100/100 WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", weaponsText.text);
    }

    [Fact]
    public void ZonesDoorsNearbyEnemiesAndDebugSpawners()
    {
        Level();
        var door = new GameObject("Door") { layer = LayerMask.NameToLayer("Door") };
        door.transform.position = Vector3.right;
        Rigidbody hinge = door.AddComponent<Rigidbody>();
        Rigidbody crate = new GameObject("Crate").AddComponent<Rigidbody>();
        DoorForceTrigger push = Make<DoorForceTrigger>();
        push.SendMessage("OnTriggerEnter", door.AddComponent<BoxCollider>());
        push.SendMessage("OnTriggerEnter", crate.gameObject.AddComponent<BoxCollider>());
        // The Door-layer body gets an x velocity of 1 on entry, and staying adds 0.04; the crate,
        // not on that layer, isn't pushed.
        Assert.Equal(1f, hinge.velocity.x, 4);
        push.SendMessage("OnTriggerStay", door.GetComponent<Collider>());
        Assert.Equal(1.04f, hinge.velocity.x, 4);
        Assert.Equal(Vector3.zero, crate.velocity);
        // The cleanup zone destroys the crate by the next step.
        Make<CleanupZone>().SendMessage("OnTriggerEnter", crate.GetComponent<Collider>());

        EntityManager.EveryoneIsAngry = true;
        CheatsManager.EnemiesKillEachother = true;
        Enemy[] enemies = Enumerable.Range(0, 5).Select(i => MakeEnemy(new Vector3(3f * i, 0f, 30f))).ToArray();
        Enemy a = enemies[0], b = enemies[1];
        // A level with no stages only tracks kills, for the killsP check below.
        LevelProgression level = Make<LevelProgression>(l => l.stages = new LevelProgression.ProgressStage[0]);
        NearbyEnemyTrigger nearby = Make<NearbyEnemyTrigger>(t => t.player = player);
        // Returns whether, while a is inside the nearby trigger, a's target becomes the player.
        Func<bool> enterAndLeave = () =>
        {
            nearby.SendMessage("OnTriggerEnter", a.GetComponent<Collider>());
            bool sent = a.Target == (IEnemyTarget)player;
            nearby.SendMessage("OnTriggerExit", a.GetComponent<Collider>());
            return sent;
        };
        EngineLoop.Step(Dt);
        Assert.True(crate == null);
        nearby.SendMessage("OnTriggerEnter", a.GetComponent<Collider>());
        // Any collider of an enemy counts, root or head; leaving by the head collider removes that
        // enemy.
        nearby.SendMessage("OnTriggerEnter", b.headTransform.GetComponent<Collider>());
        Assert.True(player.nearbyEnemies.SetEquals(new[] { a, b }));
        nearby.SendMessage("OnTriggerExit", b.headTransform.GetComponent<Collider>());
        Assert.True(player.nearbyEnemies.SetEquals(new[] { a }));
        // With no kills yet, 20 tries never turn a toward the player.
        Assert.DoesNotContain(true, Enumerable.Range(0, 20).Select(i => enterAndLeave()).ToArray());
        foreach (Enemy e in enemies.Skip(2)) e.Kill();
        nearby.SendMessage("OnTriggerEnter", enemies[4].GetComponent<Collider>());
        // A dead enemy isn't added to the nearby set.
        Assert.DoesNotContain(enemies[4], player.nearbyEnemies);
        EngineLoop.Step(Dt);
        // 3 of 5 killed gives 0.6.
        Assert.Equal(0.6f, level.killsP, 4);
        // After those kills, at least one of 20 tries turns a toward the player.
        Assert.Contains(true, Enumerable.Range(0, 20).Select(i => enterAndLeave()).ToArray());

        EntityManager.StopCombat();
        TestEnemySpawn spawner = Make<TestEnemySpawn>(t => { t.enemy = entities.enemyPrefab.gameObject; t.transform.position = new Vector3(0f, 0f, -20f); });
        int before = Living().Length;
        // Holding 0 for 0.1 s spawns once; releasing it and pressing again spawns a second, so
        // both spawns come from key presses, not from the key being held.
        EngineLoop.SetKey(KeyCode.Alpha0, true);
        EngineLoop.Run(0.1f, Dt);
        EngineLoop.SetKey(KeyCode.Alpha0, false);
        EngineLoop.Step(Dt);
        EngineLoop.SetKey(KeyCode.Alpha0, true);
        EngineLoop.Step(Dt);
        Assert.Equal(before + 2, Living().Length);
        Assert.Equal(2, Living().Count(e => e.transform.position == spawner.transform.position));

        TestAgent agent = Make<TestAgent>(t => { t.gameObject.AddComponent<Animator>(); t.gameObject.AddComponent<NavMeshAgent>(); });
        EngineLoop.Step(Dt);
        Vector3 goal = agent.GetComponent<NavMeshAgent>().destination;
        Assert.Equal(1.5f, agent.GetComponent<Animator>().GetFloat("Velocity"));
        // The agent picks a random destination on the ground within ±10 in x and z, other than the
        // origin.
        Assert.True(goal.y == 0f && Mathf.Abs(goal.x) <= 10f && Mathf.Abs(goal.z) <= 10f && goal != Vector3.zero);
        EngineLoop.Run(1f, Dt);
        // At 3.5 per second toward the goal, the distance left after 1 s is |goal| − 3.5, floored
        // at 0; for example, a goal 8 away leaves 4.5, give or take 0.2.
        Assert.Equal(Mathf.Max(0f, goal.magnitude - 3.5f), (agent.transform.position - goal).magnitude, 0.2f);
        EngineLoop.Run(6f, Dt);
        // Within 6 s the agent has chosen a new destination.
        Assert.NotEqual(goal, agent.GetComponent<NavMeshAgent>().destination);
    }

    [Fact]
    public void EnemiesTargetHostilesInCombatAndTheCheatsChangeWho()
    {
        Level();
        // Forced combat makes every enemy take part without any other start condition.
        CharacterManager.ForcedCombat = true;
        Enemy e = MakeEnemy(Vector3.zero), x = MakeEnemy(new Vector3(2f, 0f, 0f)), y = MakeEnemy(new Vector3(4f, 0f, 0f));
        // The rival belongs to another faction, so it is hostile to e; x and y share e's faction.
        Enemy rival = MakeEnemy(new Vector3(8f, 0f, 0f), r => r.faction = 1);
        EngineLoop.Step(Dt);
        Func<IEnemyTarget> find = () => { CharacterManager.FindTargetForEnemy(e); return e.Target; };
        var picks = Enumerable.Range(0, 20).Select(i => find()).ToArray();
        Assert.Contains(player, picks);
        Assert.Contains(rival, picks);
        // In 20 picks e goes after both the player and the rival, and after no one else.
        Assert.Equal(2, picks.Distinct().Count());
        rival.StopCombat();
        Assert.Same(player, find());
        CheatsManager.EnemiesIgnorePlayer = true;
        // Once the player is ignored and the rival is out of combat, no target is left.
        Assert.Null(find());
        Assert.False(CharacterManager.RandomShouldEnemyGoAfterPlayer());
        rival.StartCombat();
        Assert.Same(rival, find());
        // Choosing the rival records e as its one attacker.
        Assert.Equal(1, rival.numAttackers);

        CheatsManager.EnemiesIgnorePlayer = false;
        CheatsManager.EnemiesKillEachother = true;
        Assert.Same(x, find());
        Assert.Same(x, find());
        // x is chosen as the nearest (2 away); choosing it again doesn't add a second attacker,
        // and the rival is released.
        Assert.True(x.numAttackers == 1 && rival.numAttackers == 0);
        CharacterManager.SetEnemyTarget(y, x);
        // With y now attacking x, e's next pick is y instead of x.
        Assert.Same(y, find());
        Assert.True(x.numAttackers == 1 && y.numAttackers == 1);
        UnityEngine.Object.Destroy(y.gameObject);
        EngineLoop.Step(Dt);
        Assert.Same(x, find());
        // Once y is destroyed, e goes back to x, and y's attacker count returns to 0.
        Assert.True(x.numAttackers == 1 && y.numAttackers == 0);
    }
}
