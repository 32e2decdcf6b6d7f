/*
 * Integration tests that build a small level in code and drive the game's combat, movement, pickup
 * and power features through a stepped engine loop, then check health, voxel blocks, layers,
 * sounds and physics. Each test calls World first, which puts back the static managers and cheats
 * that would otherwise carry over from earlier tests; only then are the player, enemies and
 * weapons built with the factory helpers. Input reaches the game as key and axis states set on
 * EngineLoop and read through the Rewired maps that World installs. Collisions, controller hits,
 * trigger entries and animation events are delivered with SendMessage and hand-built data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;
using Xunit;
using static InputSystem;

public class CombatTests : GameTest
{
    Player player;
    WeaponAttack attack;
    Camera cam;
    Transform prefabs;

    /// <summary>
    /// One fixed frame of 0.02 s, 50 per second; Run(s) advances s seconds in such frames, so
    /// Run(0.5f) is 25 frames, and every time and distance checked below is counted in these steps.
    /// </summary>
    static void Step() { EngineLoop.Step(0.02f); }
    static void Run(float s) { EngineLoop.Run(s, 0.02f); }
    static void Key(KeyCode k, bool down) { EngineLoop.SetKey(k, down); }
    /// <summary>
    /// Press and release each take a frame, so the game sees the key down in one frame and up in
    /// the next.
    /// </summary>
    static void Tap(KeyCode k) { Key(k, true); Step(); Key(k, false); Step(); }
    /// <summary>
    /// Steps until the condition holds, at most 500 frames (10 s of game time); at the limit it
    /// returns without failing, so a condition that never comes true shows up only in the asserts
    /// that follow.
    /// </summary>
    static void Until(Func<bool> done) { for (int i = 0; i < 500 && !done(); i++) Step(); }
    static ActionElementMap K(int action, KeyCode k) { return new ActionElementMap(action, k.ToString(), k); }
    /// <summary>
    /// Clips are named after their sound library entries in World, so a sound counts as played once
    /// any AudioSource in the scene holds a clip of that name.
    /// </summary>
    static bool Played(string sound) { return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.clip && a.clip.name == sound); }
    /// <summary>
    /// A block value above zero is solid and zero is empty; the tests also count specific values
    /// such as VoxelObject.BlockBone and BlockBrain.
    /// </summary>
    static int Solid(VoxelObject v) { return v.blocks.Count(b => b > 0); }
    /// <summary>
    /// Blocks are stored x-major: index = x·height·depth + y·depth + z, so in a 10-cube, block (3,
    /// 5, 4) is 3·100 + 5·10 + 4 = 354.
    /// </summary>
    static byte Block(VoxelObject v, int x, int y, int z) { return v.blocks[x * v.heightTimesDepth + y * v.depth + z]; }

    /// <summary>The level's managers: input with its maps, sound, entities; cheats and combat state as a level load leaves them.</summary>
    void World(params string[] sounds)
    {
        // These statics persist across tests in the same process, so each is put back to what a
        // fresh level load leaves before anything is built.
        CheatsManager.ResetToDefaults();
        GameManager.Paused = GameManager.IsDead = GameManager.HasWon = false;
        CharacterManager.player = null;
        EntityManager.MainPlayer = null;
        LevelSetup.Instance = null;
        // The enemy lists are swapped for fresh empty lists through reflection.
        SetStatic(typeof(CharacterManager), "enemies", new List<Enemy>());
        SetStatic(typeof(CharacterManager), "attacking", new List<Enemy>());
        EntityManager.HighlightedWeapon = null;
        EntityManager.HighlightedWeapons.Clear();
        EntityManager.HighlightedWeaponsObjects.Clear();
        EntityManager.NewLevel();
        TimeScaleManager.SetTimeScale(1f);

        // Default maps for player 0: keys for movement and actions, mouse buttons for attack and
        // block, and the mouse axes for looking. Keys the tests press that are not bound here are
        // G and Alpha1 to Alpha3.
        var maps = ReInput.players.GetPlayer(0).controllers.maps;
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, MapDefault, true, K(ActionMoveForward, KeyCode.W), K(ActionRun, KeyCode.LeftShift),
            K(ActionJump, KeyCode.Space), K(ActionCrouch, KeyCode.LeftControl), K(ActionPickUp, KeyCode.E), K(ActionDrop, KeyCode.Q),
            K(ActionThrow, KeyCode.R), K(ActionKick, KeyCode.F), K(InputSystem.Key.ShowCloseWeapons, KeyCode.Z)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Mouse, MapDefault, true, K(ActionAttack, KeyCode.Mouse0), K(ActionBlock, KeyCode.Mouse1),
            new ActionElementMap(ActionLookLeftRight, "Mouse X", ControllerElementType.Axis, 0), new ActionElementMap(ActionLookUpDown, "Mouse Y", ControllerElementType.Axis, 1)));
        new GameObject("Input", typeof(InputSystem));

        // "Hit" is always added because Strings sets every test weapon's hit sound to it. Each
        // sound gets one mono clip of 4410 samples at 44100 Hz (0.1 s), named after the sound so
        // that Played can find it.
        var library = ScriptableObject.CreateInstance<SoundLibrary>();
        library.sounds = sounds.Concat(new[] { "Hit" }).Select(n => new SoundLibrary.Sound { name = n, clips = new[] { AudioClip.Create(n, 4410, 1, 44100, false) } }).ToArray();
        Make<JALVIRIOSoundManager>(m =>
        {
            m.defaultAudioMixerGroup = new AudioMixerGroup(new AudioMixer(), "Master");
            m.soundTypeMixers = new AudioMixerGroup[3];
            m.impactSounds = new JALVIRIOSoundManager.ImpactSoundArray[0];
            m.soundLibrary = library;
        });
        // The prefab root is inactive, so objects made with Prefab are inactive in the hierarchy
        // and serve only as templates; the break test finds their copies by the "(Clone)" suffix.
        var prefabRoot = new GameObject("Prefabs");
        prefabRoot.SetActive(false);
        prefabs = prefabRoot.transform;
        // One highlight material serves all three highlight kinds. The help-text objects are bare
        // GameObjects whose activeSelf the pickup test reads, and the effect prefabs are empty
        // templates under the inactive root.
        Make<EntityManager>(e =>
        {
            e.HightlightMaterials = e.HightlightMaterialsNearby = e.HightlightMaterialsButton = new[] { new Material(Shader.Find("Standard")) };
            e.helpTextThrow = new GameObject("ThrowHelp");
            e.helpTextDrop = new GameObject("DropHelp");
            e.bluntHitParticles = e.bluntHitMinorParticles = Prefab("Blood");
            e.pushEffect = Prefab("Push");
            e.smiteBeam = Prefab("Beam");
        });
    }

    GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs);
        return go;
    }

    /// <summary>
    /// The hit sound names the one entry World always adds to the library; every other sound name
    /// is left empty.
    /// </summary>
    static void Strings(WeaponBase w)
    {
        w.hitSound = "Hit";
        w.hitHeadSound = w.hitKnockdownSound = "";
        if (w is Weapon weapon) weapon.breakSound = "";
    }

    /// <summary>A fist, foot or test blade: an ArmsWeapon over its voxel pieces.</summary>
    static ArmsWeapon Limb(Transform parent, int pieces = 1, float damage = 0.3f)
    {
        // Each voxel piece is a child VoxelWeapon, and with min and max damage equal every hit
        // does exactly the given damage (0.3 by default). For example, two kicks take an enemy
        // from 1 to 1 − 2·0.3 = 0.4.
        return Make<ArmsWeapon>(w =>
        {
            Strings(w);
            w.minDamage = w.maxDamage = damage;
            w.voxelWeapons = Enumerable.Range(0, pieces).Select(i => Make<VoxelWeapon>(null, w.transform)).ToArray();
        }, parent);
    }

    /// <summary>A cube of n³ flesh blocks of 5 cm centred on its origin, with its collider.</summary>
    static VoxelObject Voxels(Transform parent, int n, Action<VoxelObject> setup = null)
    {
        // blockOffset is minus half the side, which centres the cube on the origin: for n = 10 the
        // side is 0.5 m, the offset is −0.25 on each axis, and block 0 spans −0.25 to −0.20. The
        // collider has the same 0.5 m size. setup runs afterwards, so it can overwrite blocks or
        // add components.
        return Make<VoxelObject>(v =>
        {
            v.width = v.height = v.depth = n;
            v.blockOffset = Vector3.one * (-0.025f * n);
            v.gameObject.AddComponent<BoxCollider>().size = Vector3.one * (0.05f * n);
            setup?.Invoke(v);
        }, parent);
    }

    /// <summary>An unarmed enemy whose torso (a 0.5 m voxel cube) is centred on its root.</summary>
    static Enemy MakeEnemy(Vector3 at, float health = 1f, float yaw = 180f)
    {
        // The enemy is built inactive and switched on only at the end, so its components start
        // with every field below already set, because Unity runs Awake on an inactive object only
        // once it is activated.
        var go = new GameObject("Enemy");
        go.SetActive(false);
        go.transform.position = at;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        var body = go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>();
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<BoxCollider>();
        var ragdoll = go.AddComponent<Ragdoll>();
        ragdoll.ragdollRigidbodies = new[] { body };
        ragdoll.ignoreCollisionWithColliders = ragdoll.enableCollidersOnRagdoll = new Collider[0];
        var e = go.AddComponent<Enemy>();
        e.health = health;
        // A near-zero speed keeps the enemy where the test put it, so the distances the tests rely
        // on do not drift.
        e.overrideSpeed = 1e-4f;
        e.attackSpeedMultiplier = 10f;
        e.canPickUpWeapons = false;
        e.extraObjects = new Enemy.ExtraObject[0];
        e.headRenderers = e.bodyRenderers = e.bodyNonVoxelRenderers = e.lodRenderers = new Renderer[0];
        e.leftHandPunchWeapon = Limb(go.transform, 2);
        // The torso is a 10-cube, 0.5 m across, centred on the root and carrying Bodypart, which
        // Torso uses to find its collider. With the root at (0, 1, 0) it spans y 0.75 to 1.25.
        Voxels(go.transform, 10, v => v.gameObject.AddComponent<Bodypart>()).name = "Torso";
        go.SetActive(true);
        return e;
    }

    /// <summary>The player prefab on a floor, facing +z; a weapon given is the one the scene puts in its hand.</summary>
    void MakePlayer(WeaponBase held = null, SoundSurface.SurfaceType floor = SoundSurface.SurfaceType.Default)
    {
        // A floor 40 m by 40 m and 1 m thick, with its top face at y = 0. The movement test
        // expects its SoundSurface type Carpet to choose FootstepCarpet, JumpCarpet and
        // LandCarpet.
        Make<BoxCollider>(f => { f.size = new Vector3(40f, 1f, 40f); f.center = new Vector3(0f, -0.5f, 0f); f.gameObject.AddComponent<SoundSurface>().surfaceType = floor; });
        var go = new GameObject("Player");
        go.SetActive(false);
        // A 1.7 m capsule centred at y 0.85 rests its feet on the floor top at 0, which is the
        // standing height the tests check. The head node 0.6 m above the centre puts the camera at
        // y 1.45, the height of targets placed dead ahead.
        go.transform.position = new Vector3(0f, 0.85f, 0f);
        go.AddComponent<CharacterController>().height = 1.7f;
        Transform Node(string name, Transform parent, float x, float y, float z)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, z);
            return t;
        }
        Transform head = Node("Head", go.transform, 0f, 0.6f, 0f);
        cam = Make<Camera>(c =>
        {
            c.tag = "MainCamera";
            c.gameObject.AddComponent<MeshCollider>().enabled = false;
            c.gameObject.AddComponent<VignetteAndChromaticAberration>();
            c.gameObject.AddComponent<CameraEffects>();
        }, head);
        Renderer Mesh() { var r = Node("Mesh", cam.transform, 0f, 0f, 0f).gameObject; r.AddComponent<MeshFilter>(); return r.AddComponent<MeshRenderer>(); }

        var controller = go.AddComponent<PTTRFirstPersonController>();
        // The speeds are set through reflection by field name. Walking at 4 m/s and running at 8
        // m/s give the 2 m and 6 m the movement test reaches after 0.5 s of each.
        foreach (var (field, value) in new[] { ("m_WalkSpeed", 4f), ("m_RunSpeed", 8f), ("m_JumpSpeed", 5f), ("m_StickToGroundForce", 10f), ("m_GravityMultiplier", 2f), ("m_StepInterval", 5f), ("m_RunstepLenghten", 0.7f) })
            SetField(controller, field, value);
        controller.m_UseHeadBob = true;
        controller.headJoint = head;
        controller.leftFoot = Node("LeftFoot", go.transform, -0.1f, -0.8f, 0f);
        controller.rightFoot = Node("RightFoot", go.transform, 0.1f, -0.8f, 0f);
        controller.soundSurfaceLayerMask = controller.groundingLayerMask = LayerMask.GetMask("Default");

        attack = go.AddComponent<WeaponAttack>();
        // The hold and attack pose nodes are children of the camera, placed ahead of it in local
        // space, so they turn with the view.
        attack.weaponHold = attack.weaponParent = Node("Hold", cam.transform, 0.2f, -0.2f, 0.5f);
        attack.stab1 = Node("Stab1", cam.transform, 0f, -0.2f, 0.6f);
        attack.stab2 = Node("Stab2", cam.transform, 0f, -0.2f, 1f);
        attack.swing1 = Node("Swing1", cam.transform, -0.1f, -0.2f, 0.9f);
        attack.swing2 = Node("Swing2", cam.transform, 0.1f, -0.2f, 0.9f);
        attack.swing3 = Node("Swing3", cam.transform, 0.1f, -0.2f, 0.8f);
        attack.overhead1 = Node("Overhead1", cam.transform, 0f, 0f, 0.9f);
        attack.overhead2 = Node("Overhead2", cam.transform, 0f, -0.2f, 0.9f);
        attack.overhead3 = Node("Overhead3", cam.transform, 0f, -0.3f, 0.8f);
        attack.blockPoint = Node("Block", cam.transform, 0f, 0f, 0.4f);
        attack.armRenderers = new[] { Mesh() };
        attack.feetRenderers = new[] { Mesh() };
        attack.armColliders = attack.feetColliders = new Collider[0];
        attack.handsAnimator = head.gameObject.AddComponent<Animator>();
        attack.fingerGun = Node("FingerGun", cam.transform, 0f, 0f, 0f).gameObject;
        attack.fingerGunAnimator = attack.fingerGun.AddComponent<Animator>();
        attack.glowOuter = new Material(Shader.Find("Standard"));
        // The arms, punch and foot weapons are separate limbs, each with one voxel piece doing 0.3
        // damage. The foot sits 0.9 m ahead of the camera and 0.3 m below it.
        attack.armsWeapon = Limb(cam.transform);
        attack.punchWeapon = Limb(cam.transform);
        attack.footWeapon = Limb(Node("Foot", cam.transform, 0f, -0.3f, 0.9f));
        attack.weaponPickupMask = LayerMask.GetMask("Default", "UnusedWeapon");
        attack.weaponOnlyPickupMask = LayerMask.GetMask("UnusedWeapon");
        // A weapon passed in starts as the current weapon without going through a pickup; tests
        // that need a real pickup call PickUpWeapon or press E.
        attack.currentWeapon = held;

        player = go.AddComponent<Player>();
        player.mainCamera = cam;
        player.lookAtTransform = head;
        player.bloodOverlay = cam.gameObject.AddComponent<ScreenOverlay>();
        player.colourGrading = cam.gameObject.AddComponent<AmplifyColorEffect>();
        player.hitUpTex = new Texture2D(1, 1);
        player.hitDownTex = new Texture2D(1, 1);
        player.hitLeftTex = new Texture2D(1, 1);
        player.hitRightTex = new Texture2D(1, 1);
        // The controller is listed here, and the death check expects it to be disabled once the
        // player dies.
        player.disableWhenDead = new Behaviour[] { controller };
        player.snipeLayerMask = LayerMask.GetMask("Default");
        // The nearby-enemy trigger is a child of the player; the powers test finds it with
        // GetComponentInChildren and sends it trigger entries.
        Make<NearbyEnemyTrigger>(t => t.player = player, go.transform);
        go.SetActive(true);
    }

    /// <summary>A melee weapon prefab: rigidbody root, a handle (collider and mesh) that breaks off, and one voxel blade piece.</summary>
    static Weapon MakeWeapon(Action<Weapon> setup = null, Transform parent = null)
    {
        // The handle is the only renderer object and the only break child: a box 0.8 m long along
        // z, which the break test expects to come off with its own rigidbody. The blade is one
        // VoxelWeapon with a 0.1 m damage radius, and equal min and max damage fix every hit at
        // 0.5. setup runs last, so tests can override any of this.
        return Make<Weapon>(w =>
        {
            Strings(w);
            w.gameObject.AddComponent<Rigidbody>();
            var handle = Make<BoxCollider>(b => { b.size = new Vector3(0.1f, 0.1f, 0.8f); b.gameObject.AddComponent<MeshFilter>(); }, w.transform);
            w.rendererObjects = new[] { handle.gameObject };
            w.breakChildren = new[] { handle.transform };
            w.voxelWeapons = new[] { Make<VoxelWeapon>(p => p.damageRadius = 0.1f, w.transform) };
            w.minDamage = w.maxDamage = 0.5f;
            setup?.Invoke(w);
        }, parent);
    }

    /// <summary>Holds attack until a swing is under way, then reports the blade touching the enemy's torso.</summary>
    void SwingAt(Enemy target)
    {
        // The button is held until the swing is under way and the weapon is attacking, so the
        // touch lands inside the attack. Releasing and waiting for the swing to end leaves the
        // player ready for the next action.
        Key(KeyCode.Mouse0, true);
        Until(() => attack.isSwinging && attack.currentWeapon.isAttacking);
        Touch(attack.currentWeapon.voxelWeapons[0], Torso(target));
        Step();
        Key(KeyCode.Mouse0, false);
        Until(() => !attack.isSwinging);
    }

    /// <summary>One punch of the enemy at the player: the attack starts, then its animation's damage event and the attack state's exit.</summary>
    static void Punch(Enemy e)
    {
        // Waits until the enemy is waiting for its damage event, then sends that event the way its
        // animation would. Finally it runs the attack state's exit, with a default state info and
        // layer 0, so that the enemy's next attack can begin.
        Until(() => GetField<bool>(e, "waitingForAttackDamage"));
        e.SendMessage("DoAttackDamage", 1f);
        Step();
        ScriptableObject.CreateInstance<EnemyStopAttack>().OnStateExit(e.GetComponent<Animator>(), default(AnimatorStateInfo), 0);
    }

    static Collider Torso(Enemy e) { return e.GetComponentInChildren<Bodypart>().GetComponent<Collider>(); }

    /// <summary>The physics engine's report of a weapon piece touching another collider.</summary>
    static void Touch(Component piece, Collider other)
    {
        // Builds a Collision with one contact at the other collider's position, normal up, between
        // the piece's collider and the other collider, and sends it to every OnCollisionEnter
        // handler on the piece's GameObject.
        piece.SendMessage("OnCollisionEnter", new Collision
        {
            collider = other,
            contacts = new[] { new ContactPoint(other.transform.position, Vector3.up, piece.GetComponent<Collider>(), other) }
        });
    }

    [Fact]
    public void WeaponPieceSweptThroughABodyPartCutsItsPathAndTheHitReachesTheEnemy()
    {
        World();
        Enemy enemy = MakeEnemy(new Vector3(0f, 1f, 0f));
        VoxelObject torso = enemy.GetComponentInChildren<VoxelObject>();
        ArmsWeapon blade = Limb(null);
        VoxelWeapon piece = blade.voxelWeapons[0];
        piece.damageRadius = 0.05f;
        // The blade starts 0.4 m to one side of the torso centre and moves 0.4 m past it to the
        // other, so its path runs along x straight through the cube's centre.
        blade.transform.position = new Vector3(-0.4f, 1f, 0f);
        blade.StartAttacking();
        Run(0.2f);

        blade.transform.position = new Vector3(0.4f, 1f, 0f);
        Touch(piece, Torso(enemy));
        Step();

        // One 0.3 hit takes health from 1 to 0.7. The centre lies on the boundary between indices
        // 4 and 5 in y and z, so a 5 cm radius clears the cells (4,4), (4,5), (5,4) and (5,5) in
        // each of the 10 x columns: 4 × 10 = 40 of the 1000 blocks, while row 3 stays.
        Assert.Equal(0.7f, enemy.health, 4);
        Assert.True(Played("Hit"));
        Assert.Equal(1000 - 40, Solid(torso));
        for (int x = 0; x < 10; x++)
        {
            Assert.Equal(0, Block(torso, x, 4, 5) + Block(torso, x, 5, 4));
            Assert.Equal(1, Block(torso, x, 3, 5));
        }
    }

    [Fact]
    public void SlicingToolsCutByOnePlaneOnSpaceAndBySeveralAtOnceOnG()
    {
        World();
        VoxelObject v = Voxels(null, 10);
        VoxelSlicePlane Plane(Vector3 at, Vector3 up)
        {
            return Make<VoxelSlicePlane>(p => { p.testVoxelObject = v; p.transform.position = at; p.transform.up = up; });
        }
        // The plane sits at y = 0.1 facing up. In the 0.5 m cube of 5 cm blocks that is index (0.1
        // + 0.25) / 0.05 = 7, so Space clears layers 7 to 9, which is 300 blocks and leaves 700.
        Plane(new Vector3(0f, 0.1f, 0f), Vector3.up);
        Tap(KeyCode.Space);
        Assert.Equal(700, Solid(v));
        Assert.Equal(0, Block(v, 0, 7, 0));
        Assert.Equal(1, Block(v, 9, 6, 9));

        // Two planes at 0.1 face +x and +z. G clears only blocks on the upper side of both: x 7 to
        // 9 and z 7 to 9 across the 7 remaining layers, 3·3·7 = 63. Corners beyond just one of the
        // planes stay.
        Make<SlicePlaneTest>(t =>
        {
            t.voxelObject = v;
            t.cutPlanes = new[] { Plane(new Vector3(0.1f, 0f, 0f), Vector3.right), Plane(new Vector3(0f, 0f, 0.1f), Vector3.forward) };
        });
        Tap(KeyCode.G);
        Assert.Equal(700 - 3 * 3 * 7, Solid(v));
        Assert.Equal(0, Block(v, 9, 0, 9));
        Assert.Equal(2, Block(v, 9, 0, 0) + Block(v, 0, 0, 9));
    }

    [Fact]
    public void ExplodingIntoChunksKeepsWhatItIsToldToKeep()
    {
        World();
        // Column x = 0: bone at y 0-1, brain at y 2; the rest flesh.
        Func<VoxelObject> body = () => Voxels(null, 4, v => v.blocks = Enumerable.Range(0, 64).Select(i => (byte)(i < 8 ? 2 : i < 12 ? 3 : 1)).ToArray());
        VoxelObject skeleton = body();
        GameObject hat = Prefab("Hat");
        hat.AddComponent<VoxelObject>();
        // The hat template is inactive and has a chance of 1, so after one frame exactly one copy
        // is worn, parented to the body.
        skeleton.extraObjects = new List<Enemy.ExtraObject> { new Enemy.ExtraObject { extraEnemyObject = hat.AddComponent<ExtraEnemyObject>(), chance = 1f } };
        Step();
        GameObject worn = skeleton.extraObjectInstances.Single();
        Assert.Same(skeleton.transform, worn.transform.parent);
        // The centre given is the origin, and every chunk's velocity points away from it. The
        // flags here keep bone, so only the 8 bone blocks remain, and the worn hat is released as
        // a loose, non-kinematic body.
        skeleton.ExplodeIntoChunks(100f, 200f, Vector3.zero, true, false, 1f, 0f);
        Assert.Null(worn.transform.parent);
        Assert.False(worn.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(8, Solid(skeleton));
        Assert.Equal(8, skeleton.blocks.Count(b => b == VoxelObject.BlockBone));
        Rigidbody[] chunks = UnityEngine.Object.FindObjectsOfType<Rigidbody>().Where(r => r.name.EndsWith("Chunk")).ToArray();
        Assert.NotEmpty(chunks);
        Assert.All(chunks, c => Assert.True(Vector3.Dot(c.velocity, c.transform.position) > 0f));

        VoxelObject half = body();
        // This body keeps its brain instead. The 4 brain blocks stay, and 30 of the other 60
        // blocks are left; the far corner (3,3,3) is cleared and block (0,3,0) stays.
        half.ExplodeIntoChunks(100f, 200f, new Vector3(0.1f, 0.1f, 0.1f), false, true, 1f, 0.5f);
        Assert.Equal(4, half.blocks.Count(b => b == VoxelObject.BlockBrain));
        Assert.Equal(4 + 30, Solid(half));
        Assert.Equal(0, Block(half, 3, 3, 3));
        Assert.Equal(1, Block(half, 0, 3, 0));
    }

    [Fact]
    public void MovingInFirstPersonWalksRunsJumpsCrouchesAndStepsBySurface()
    {
        World("FootstepCarpet", "JumpCarpet", "LandCarpet");
        MakePlayer(floor: SoundSurface.SurfaceType.Carpet);
        Transform body = player.transform;
        var capsule = player.GetComponent<CharacterController>();
        // Dropped from 2 m, after a second the player rests with its centre at 0.85, half the
        // capsule height above the floor, and the carpet landing sound has played.
        body.position = new Vector3(0f, 2f, 0f);
        Run(1f);
        Assert.Equal(0.85f, body.position.y, 3);
        Assert.True(Played("LandCarpet"));

        Key(KeyCode.W, true);
        Run(0.5f);
        // Walking at 4 m/s for 0.5 s covers 2 m, and head bob has moved the camera sideways.
        Assert.Equal(2f, body.position.z, 1);
        Assert.True(Played("FootstepCarpet"));
        Assert.NotEqual(0f, cam.transform.localPosition.x);
        // Walking into a loose crate on the floor pushes it (the engine reports the side contact).
        var crate = Make<BoxCollider>(b => { b.gameObject.AddComponent<Rigidbody>(); b.transform.position = body.position + new Vector3(0f, -0.35f, 1f); });
        // The reported point is on the crate's near face, 0.5 m back from its centre, with the
        // normal pointing back toward the player.
        player.SendMessage("OnControllerColliderHit", new ControllerColliderHit { collider = crate, point = crate.transform.position + new Vector3(0f, 0f, -0.5f), normal = Vector3.back });
        Assert.True(crate.attachedRigidbody.velocity.z > 0.3f);
        UnityEngine.Object.Destroy(crate.gameObject);
        Key(KeyCode.LeftShift, true);
        Run(0.5f);
        // Running adds 8 m/s × 0.5 s = 4 m, reaching 6 m.
        Assert.Equal(6f, body.position.z, 1);
        Key(KeyCode.LeftShift, false);
        Key(KeyCode.W, false);

        Tap(KeyCode.Space);
        Run(0.1f);
        Assert.True(player.IsJumping());
        Assert.True(body.position.y > 1f);
        Assert.True(Played("JumpCarpet"));
        Run(1f);
        Assert.False(player.IsJumping());
        Assert.Equal(0.85f, body.position.y, 3);

        // After 0.16 s of crouch the capsule is still 1.7 m; by 0.66 s it is 1.4 m. The head node
        // drops from 0.6 to 0.3, lowering the eye by the same 0.3 m that the capsule shrank.
        Key(KeyCode.LeftControl, true);
        Run(0.16f);
        Assert.Equal(1.7f, capsule.height, 3);
        Run(0.5f);
        Assert.True(player.IsCrouching());
        Assert.Equal(1.4f, capsule.height, 3);
        Assert.Equal(0.3f, cam.transform.parent.localPosition.y, 3);
    }

    [Fact]
    public void AimHighlightsAndPicksUpWeaponsAndButtonsAndShowsCloseWeapons()
    {
        World();
        // The camera is at y 1.45 looking along +z, so this weapon is dead ahead at 1.5 m. The
        // other two lie behind on the floor, 2 m and 5 m away.
        Weapon ahead = MakeWeapon(w => w.transform.position = new Vector3(0f, 1.45f, 1.5f));
        Weapon behind = MakeWeapon(w => w.transform.position = new Vector3(0f, 0.2f, -2f));
        Weapon far = MakeWeapon(w => w.transform.position = new Vector3(0f, 0.2f, -5f));
        MakePlayer();
        Step();
        Assert.Same(ahead, EntityManager.HighlightedWeapon);
        Tap(KeyCode.E);
        Assert.Same(ahead, attack.currentWeapon);
        Assert.True(ahead.held);
        Assert.Same(attack.weaponParent, ahead.transform.parent);
        Assert.Equal(LayerManager.HeldWeaponLayer, ahead.gameObject.layer);
        Assert.False(attack.armRenderers[0].enabled);
        Assert.True(EntityManager.Instance.helpTextThrow.activeSelf);

        var button = Make<WorldButton>(b =>
        {
            b.button = b.transform;
            b.renderersToHighlight = b.buttonRenderers = new Renderer[0];
            b.gameObject.AddComponent<BoxCollider>();
            b.transform.position = new Vector3(0f, 1.45f, 1.5f);
        });
        Step();
        Assert.Same(button, EntityManager.HighlightedButton);
        Tap(KeyCode.E);
        Assert.True(button.pressed);

        // Holding Z for 0.3 s highlights close weapons only: the one 2 m behind is highlighted and
        // the one 5 m away is not. Releasing clears the list.
        Key(KeyCode.Z, true);
        Run(0.3f);
        Assert.True(behind.isHighlighted);
        Assert.False(far.isHighlighted);
        Assert.Equal(new WeaponBase[] { behind }, EntityManager.HighlightedWeapons);
        Key(KeyCode.Z, false);
        Run(0.3f);
        Assert.False(behind.isHighlighted);
        Assert.Empty(EntityManager.HighlightedWeapons);

        Transform head = cam.transform.parent;
        head.gameObject.AddComponent<SimpleMouseRotator>();
        // Each call applies one frame of mouse input, X 0.3 and Y 0.2, and checks the accumulated
        // angles. At the start that is 5° per unit, so yaw goes to 1.5 and pitch to −1. With Y
        // inverted the pitch step is +1, bringing pitch back to 0 with yaw at 3. With sensitivity
        // 2 both steps double to +2 and +3, giving 2 and 6.
        void Turns(float pitch, float yaw)
        {
            EngineLoop.SetAxis("Mouse X", 0.3f);
            EngineLoop.SetAxis("Mouse Y", 0.2f);
            Step();
            EngineLoop.SetAxis("Mouse X", 0f);
            EngineLoop.SetAxis("Mouse Y", 0f);
            Assert.Equal(pitch, Mathf.DeltaAngle(0f, head.localEulerAngles.x), 3);
            Assert.Equal(yaw, Mathf.DeltaAngle(0f, head.localEulerAngles.y), 3);
        }
        Turns(-1f, 1.5f);
        Make<InputMenuButtonInvertYLook>(b => b.tickImage = b.gameObject.AddComponent<UnityEngine.UI.Image>()).ButtonPressed();
        Turns(0f, 3f);
        SettingsManager.SaveSetting(SettingMouseSensitivity, 2f);
        Turns(2f, 6f);
    }

    [Fact]
    public void UnarmedJabPunchAndKickHurtThroughTheBodyPartAndTheKickCooldownFollowsTheCheat()
    {
        World();
        MakePlayer();
        Enemy enemy = MakeEnemy(new Vector3(0f, 1.15f, 0.9f));
        Animator hands = attack.handsAnimator;
        // A tap gives a jab. Holding for 0.5 s gives a punch or an uppercut, and exactly one of
        // the two.
        Tap(KeyCode.Mouse0);
        Assert.True(hands.GetBool("Jab"));
        Run(0.1f);
        Assert.True(attack.armsWeapon.isAttacking);
        Run(0.7f);
        Assert.False(attack.armsWeapon.isAttacking);
        Key(KeyCode.Mouse0, true);
        Run(0.5f);
        Key(KeyCode.Mouse0, false);
        Assert.True(hands.GetBool("Punch") ^ hands.GetBool("Uppercut"));
        Assert.True(attack.punchWeapon.isAttacking);
        Run(0.7f);

        // The kicks are the only touches in this test, so health falls only by the foot's 0.3 per
        // kick: 1 − 2 × 0.3 = 0.4.
        attack.footWeapon.knockdownChance = 1f;
        CheatsManager.AlwaysKOKick = true;
        // The first kick runs with the always-knockout cheat on and must leave a cooldown of 1.
        // The second runs with it off and leaves 0.
        for (int kick = 0; kick < 2; kick++)
        {
            Key(KeyCode.F, true);
            Until(() => attack.footWeapon.isAttacking);
            Key(KeyCode.F, false);
            Assert.True(hands.GetBool("Kick"));
            Touch(attack.footWeapon.voxelWeapons[0], Torso(enemy));
            Step();
            Assert.True(enemy.IsKnockedDown);
            Assert.Equal(kick == 0 ? 1f : 0f, player.kickCooldown);
            CheatsManager.AlwaysKOKick = false;
            enemy.transform.position += new Vector3(0.2f, 0f, 0f); // the ragdoll slides aside, so the next kick meets whole blocks
            Run(0.6f);
        }
        Assert.Equal(0.4f, enemy.health, 4);
    }

    [Fact]
    public void MeleeStabBurstsADyingEnemyAndASwingSticksInAndOverheadWhenCrouched()
    {
        World();
        Weapon weapon = MakeWeapon(w => { w.explodeVoxelChance = 1f; w.stickInChanceOnSwing = w.stickInChanceOnSwingFullHealth = 1f; });
        MakePlayer(weapon);
        Vector3 reach = new Vector3(0f, 1.25f, 0.9f);
        // The dying enemy has 0.2 health, below the weapon's 0.5, so the stab kills it. With an
        // explode chance of 1 its torso bursts completely, and the weapon's health falls from 1 to
        // 0.8.
        Enemy dying = MakeEnemy(reach, 0.2f), standing = MakeEnemy(reach);
        VoxelObject burst = dying.GetComponentInChildren<VoxelObject>();

        Tap(KeyCode.Mouse0);
        Until(() => attack.isStabbing);
        Assert.False(attack.isSwinging);
        Touch(weapon.voxelWeapons[0], burst.GetComponent<Collider>());
        Step();
        Assert.True(dying.isDead);
        Assert.Equal(0, Solid(burst));
        Assert.Equal(0.8f, GetField<float>(weapon, "health"), 4);
        Until(() => !attack.isStabbing);
        Run(0.5f);

        // The swing takes 0.5 of 1 health. With a stick-in chance of 1 the weapon stays in the
        // torso, leaving the player unarmed with the arms shown.
        SwingAt(standing);
        Assert.Equal(0.5f, standing.health, 4);
        Assert.Null(attack.currentWeapon);
        Assert.Same(Torso(standing).transform, weapon.transform.parent);
        Assert.True(attack.armRenderers[0].enabled);
        Assert.False(attack.isSwinging);

        // Crouching while attacking with a fresh weapon gives the overhead swing.
        attack.PickUpWeapon(MakeWeapon());
        Key(KeyCode.LeftControl, true);
        Key(KeyCode.Mouse0, true);
        Until(() => attack.isSwinging);
        Assert.True(GetField<bool>(attack, "overheadSwing"));
    }

    [Fact]
    public void BlockingInTheConeTakesLessDamageAndWearsTheWeapon()
    {
        World();
        EntityManager.StartCombat();
        Weapon weapon = MakeWeapon(w => { w.blockStrength = 0.5f; w.weaponDamageAmountOnBlock = 0.3f; });
        MakePlayer(weapon);
        // The enemy is 1 m ahead at floor level, inside the blocking cone while the player faces
        // +z.
        Enemy enemy = MakeEnemy(new Vector3(0f, 0f, 1f));
        Key(KeyCode.Mouse1, true);
        Punch(enemy);
        Assert.True(player.blocking);
        // An unblocked punch does 0.1, as the enemy hit test shows. Block strength 0.5 halves that
        // to 0.05, so health goes from 1 to 0.95, and the weapon loses its 0.3 block wear, going
        // from 1 to 0.7.
        Assert.Equal(0.95f, player.health, 4);
        Assert.Equal(0.7f, GetField<float>(weapon, "health"), 4);
        Assert.Equal(1, weapon.blockCount);
        Assert.Same(player.hitUpTex, player.bloodOverlay.texture);

        // Facing away puts the enemy outside the cone. The full 0.1 lands (0.95 → 0.85), the
        // weapon is not worn, and the overlay shows hitDownTex.
        player.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Punch(enemy);
        Assert.Equal(0.85f, player.health, 4);
        Assert.Equal(0.7f, GetField<float>(weapon, "health"), 4);
        Assert.Same(player.hitDownTex, player.bloodOverlay.texture);
    }

    [Fact]
    public void DropLetsTheWeaponFallAndAChargedThrowFliesUntilItSlows()
    {
        World();
        Weapon weapon = MakeWeapon();
        MakePlayer(weapon);
        Step();
        // Dropping unparents the weapon, gives it to physics and puts it on the unused no-collide
        // layer.
        Tap(KeyCode.Q);
        var body = weapon.GetComponent<Rigidbody>();
        Assert.Null(attack.currentWeapon);
        Assert.False(weapon.held);
        Assert.Null(weapon.transform.parent);
        Assert.True(body.useGravity && !body.isKinematic);
        Assert.Equal(LayerManager.UnusedWeaponNoCollideLayer, weapon.gameObject.layer);
        Assert.True(attack.armRenderers[0].enabled);

        attack.PickUpWeapon(weapon);
        Key(KeyCode.R, true);
        Run(0.4f);
        // After 0.4 s on R the charge is 0.52. On release the weapon flies along +z at Lerp(10,
        // 30, 0.52) = 20.4 m/s on the player weapon layer.
        Assert.Equal(0.52f, player.ThrowCharge(), 3);
        Key(KeyCode.R, false);
        Step();
        Assert.True(weapon.thrown);
        Assert.Null(attack.currentWeapon);
        Assert.Equal(Mathf.Lerp(10f, 30f, 0.52f), body.velocity.z, 2);
        Assert.Equal(LayerManager.PlayerWeaponLayer, weapon.gameObject.layer);
        Run(0.6f);
        Assert.True(weapon.thrown);
        // The weapon stays thrown while it moves. Once its velocity is zero, one frame ends the
        // throw and returns it to the unused weapon layer.
        body.velocity = Vector3.zero;
        Step();
        Assert.False(weapon.thrown);
        Assert.Equal(LayerManager.UnusedWeaponLayer, weapon.gameObject.layer);
    }

    [Fact]
    public void HitsWearTheWeaponUntilItBreaksIntoPiecesAndAReplacementUnlessUnbreakable()
    {
        World();
        GameObject effect = Prefab("BreakEffect");
        Weapon spare = MakeWeapon(null, prefabs);
        spare.name = "Spare";
        Weapon weapon = MakeWeapon(w =>
        {
            w.breakChanceOnSwing = w.breakChanceOnSwingFullHealth = w.breakReplaceChance = 1f;
            w.replaceWithOnBreak = spare;
            w.createOnBreak = effect;
        });
        Transform handle = weapon.breakChildren[0];
        MakePlayer(weapon);
        Vector3 reach = new Vector3(0f, 1.25f, 0.9f);
        // Both enemies have 5 health, so one 0.5 hit leaves 4.5 and neither dies.
        Enemy first = MakeEnemy(reach, 5f), second = MakeEnemy(reach, 5f);

        // With the unbreakable cheat on, the hit still lands, but the weapon keeps full health
        // despite a break chance of 1.
        CheatsManager.UnbreakableWeapons = true;
        SwingAt(first);
        Assert.Equal(4.5f, first.health, 4);
        Assert.Equal(1f, GetField<float>(weapon, "health"));
        Assert.Same(weapon, attack.currentWeapon);

        CheatsManager.UnbreakableWeapons = false;
        SwingAt(second);
        Assert.Equal(4.5f, second.health, 4);
        // == null uses Unity's overloaded equality, which is true for a destroyed object even
        // though the C# reference remains.
        Assert.True(weapon == null);
        Assert.Null(handle.parent);
        Assert.NotNull(handle.GetComponent<Rigidbody>());
        Assert.NotNull(GameObject.Find("BreakEffect(Clone)"));
        Assert.Equal("Spare(Clone)", attack.currentWeapon.name);
        Assert.True(attack.currentWeapon.held);
        Assert.Same(attack.weaponParent, attack.currentWeapon.transform.parent);
        // Five seconds later the broken-off handle has lost its collider and rigidbody.
        Run(5f);
        Assert.Null(handle.GetComponent<Collider>());
        Assert.Null(handle.GetComponent<Rigidbody>());
    }

    [Fact]
    public void PowersFollowTheMeterShockwaveBerserkAndSmite()
    {
        World();
        Make<PowerHUD>();
        Make<LevelSetup>(l => l.overrideEnemyMaterials = false);
        Make<TimeScaleManager>();
        MakePlayer();
        Enemy near = MakeEnemy(new Vector3(0f, 0f, 2f)), far = MakeEnemy(new Vector3(0f, 0f, 6f)), beyond = MakeEnemy(new Vector3(0f, 0f, 9f));
        // The three enemies enter the player's trigger, and a fourth is killed elsewhere; together
        // these leave exactly 2 power.
        foreach (Enemy e in new[] { near, far, beyond })
            player.GetComponentInChildren<NearbyEnemyTrigger>().SendMessage("OnTriggerEnter", e.GetComponent<Collider>());
        MakeEnemy(new Vector3(5f, 0f, 0f)).Kill();
        Assert.Equal(2f, player.power);

        // With unlimited power the meter reads 60 after one frame.
        CheatsManager.UnlimitedPower = true;
        Step();
        Assert.Equal(60f, player.power);
        // Shockwave: the enemies at 2 m and 6 m are knocked down and the one at 9 m is not; the
        // nearer one moves more than twice as fast as the farther.
        Tap(KeyCode.Alpha1);
        Run(1f);
        Assert.True(near.IsKnockedDown && far.IsKnockedDown);
        Assert.False(beyond.IsKnockedDown);
        Assert.True(near.GetComponent<Rigidbody>().velocity.z > 2f * far.GetComponent<Rigidbody>().velocity.z);

        // Berserk is running with its time scale after 2 s and drains power, and it has ended by
        // 21 s.
        Tap(KeyCode.Alpha2);
        Run(2f);
        Assert.True(player.raging);
        Assert.Equal(Player.BerserkTimeScale, Time.timeScale);
        Assert.True(player.power < 60f);
        Run(19f);
        Assert.False(player.raging);

        // Smite targets stand 3 m to either side at eye height: the weak one has 1 health and the
        // strong one 5.
        Enemy weak = MakeEnemy(new Vector3(-3f, 1.45f, 0f)), strong = MakeEnemy(new Vector3(3f, 1.45f, 0f), 5f);
        Run(1f);
        Tap(KeyCode.Alpha3);
        Run(3f);
        Assert.True(player.sniping);
        Assert.Equal(Player.SmiteTimeScale, Time.timeScale);
        attack.fingerGunAnimator.SetCurrentState(0, "Idle");
        // Facing −x aims at the weak enemy: the shot stops it moving, kills it and scatters chunks
        // away from where it stood. Facing +x then hits the strong one for 1.5 (5 → 3.5), which
        // does not stop it moving.
        player.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        Vector3 smitten = weak.transform.position;
        Tap(KeyCode.Mouse0);
        Assert.False(weak.canMove);
        Until(() => weak.isDead);
        Rigidbody[] chunks = UnityEngine.Object.FindObjectsOfType<Rigidbody>().Where(r => r.name.EndsWith("Chunk")).ToArray();
        Assert.NotEmpty(chunks);
        Assert.All(chunks, c => Assert.True(Vector3.Dot(c.velocity, c.transform.position - smitten) > 0f));
        Run(2.5f);
        player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Tap(KeyCode.Mouse0);
        Run(2.5f);
        Assert.Equal(3.5f, strong.health, 4);
        Assert.True(strong.canMove);
    }

    [Fact]
    public void EnemyHitsInRangeHurtSnapTheCameraAndShowTheSideUntilThePlayerDies()
    {
        World();
        EntityManager.StartCombat();
        MakePlayer();
        Enemy enemy = MakeEnemy(new Vector3(0f, 0f, 1f));
        // BindingFlags 40 is Static (8) | NonPublic (32), which reads CameraEffects' non-public
        // static snapEuler.
        Func<Vector3> snap = () => (Vector3)typeof(CameraEffects).GetField("snapEuler", (System.Reflection.BindingFlags)40).GetValue(null);
        // From ahead a punch does 0.1, shows hitUpTex and snaps −5° of pitch. Turned −90°, the
        // player has the enemy on its right: hitRightTex and a snap of −5° yaw with 2° of roll.
        Punch(enemy);
        Assert.Equal(0.9f, player.health, 4);
        Assert.Same(player.hitUpTex, player.bloodOverlay.texture);
        Assert.Equal(new Vector3(-5f, 0f, 0f), snap());

        player.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        Punch(enemy);
        Assert.Equal(0.8f, player.health, 4);
        Assert.Same(player.hitRightTex, player.bloodOverlay.texture);
        Assert.Equal(new Vector3(0f, -5f, 2f), snap());

        // Rage halves the hit to 0.05, and with invincibility on the punch changes nothing.
        player.raging = true;
        Punch(enemy);
        Assert.Equal(0.75f, player.health, 4);
        player.raging = false;
        CheatsManager.Invincibility = true;
        Punch(enemy);
        Assert.Equal(0.75f, player.health, 4);
        CheatsManager.Invincibility = false;

        // A 0.1 hit at 0.05 health kills the player: the camera comes off as a physics body with
        // its collider on, and the controller is disabled.
        player.health = 0.05f;
        Punch(enemy);
        Assert.True(player.IsDead());
        Assert.True(GameManager.IsDead);
        Assert.Null(cam.transform.parent);
        Assert.NotNull(cam.GetComponent<Rigidbody>());
        Assert.True(cam.GetComponent<MeshCollider>().enabled);
        Assert.False(player.GetComponent<PTTRFirstPersonController>().enabled);
    }

    [Fact]
    public void GunFiresItsBulletsInASpreadAndNunchucksFlailOnAttack()
    {
        World();
        GameObject bullet = Prefab("Bullet");
        WeaponGun gun = Make<WeaponGun>(g =>
        {
            Strings(g);
            g.voxelWeapons = new VoxelWeapon[0];
            g.bullet = bullet;
            g.numBullets = 6;
            g.spreadAngle = 10f;
            g.shootPoint = g.transform;
        });
        MakePlayer(gun);
        gun.transform.SetParent(attack.weaponParent, false);
        // Facing +x, the six bullets each leave within 10° of the shoot point's forward, where
        // 10.01 allows for float rounding, and not all of them fly the same way.
        player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Step();
        Tap(KeyCode.Mouse0);
        Transform[] shots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Bullet(Clone)").ToArray();
        Assert.Equal(6, shots.Length);
        Assert.All(shots, shot => Assert.InRange(Vector3.Angle(gun.shootPoint.forward, shot.forward), 0f, 10.01f));
        Assert.True(shots.Select(shot => shot.forward).Distinct().Count() > 1);

        Rigidbody endStick = null;
        // The end stick is a child rigidbody of the nunchucks. With the player facing +x, an
        // attack flings it along +x and not along z.
        Weapon chucks = MakeWeapon(w =>
        {
            var effect = w.gameObject.AddComponent<NunchucksWeaponEffects>();
            effect.weapon = w;
            effect.nunchucksEndStick = endStick = Make<Rigidbody>(null, w.transform);
            w.weaponEffect = effect;
        });
        attack.PickUpWeapon(chucks);
        Tap(KeyCode.Mouse0);
        Until(() => chucks.isAttacking);
        Assert.True(endStick.velocity.x > 0.5f);
        Assert.Equal(0f, endStick.velocity.z, 3);
    }
}
