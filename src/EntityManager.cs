/*
 * Central scene singleton for one level: it holds effect, enemy and weapon prefabs, caches the
 * player, spawns effects, weapons, enemies and sniper shots, and runs the intro sequence that
 * leads into combat. Every static helper reads prefabs and settings through Instance, so an
 * EntityManager must have run Awake in the loaded scene before any of them is called. Highlighting
 * adds child overlay objects that share each part's mesh and carry highlight materials. One main
 * weapon or button highlight is tracked in HighlightObjects, while any number of nearby-weapon
 * overlays live in two parallel lists. NewLevel resets the shared static flags and counters on
 * each scene load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EntityManager : MonoBehaviour
{
    /// <summary>
    /// Filled by SetPlayer so other code can read the player, its transform and its collider
    /// without looking them up.
    /// </summary>
    public static Player MainPlayer;
    public static Transform MainPlayerTransform;
    public static Collider MainPlayerCollider;

    public GameObject bluntHitParticles;
    public GameObject bluntHitMinorParticles;
    public GameObject mouthBloodParticles;

    public GameObject bloodExplosionHead;
    public GameObject bloodExplosion;

    public GameObject bloodExplosionHeadDirectional;
    public GameObject bloodExplosionDirectional;

    public Enemy enemyPrefab;

    public GameObject sniperBullet;

    public GameObject pushEffect;

    public GameObject smiteBeam;

    /// <summary>
    /// Material sets given to overlay renderers: the first for the current main weapon, the second
    /// for a highlighted world button, the third for nearby weapons.
    /// </summary>
    public Material[] HightlightMaterials;
    public Material[] HightlightMaterialsButton;
    public Material[] HightlightMaterialsNearby;

    /// <summary>
    /// Pools that CreateWeapon picks from when no weapon is passed; whichever pool is used must
    /// hold at least one prefab.
    /// </summary>
    public Weapon[] easyWeapons;
    public Weapon[] hardWeapons;

    /// <summary>
    /// FirstRun is static, so it survives scene loads: the intro plays only while it is true, and
    /// Menu.StartGame sets it back to true. EveryoneIsAngry marks combat and also gates
    /// GameManager's combat timer.
    /// </summary>
    public static bool FirstRun = true;
    public static bool EveryoneIsLooking = false;
    public static bool EveryoneIsAngry = false;

    public AudioClip[] musicChoices;
    public AudioSource heartbeatSound;
    public AudioSource musicSound;
    public AudioSource musicSound2;
    public AudioSource ambientSound;
    /// <summary>
    /// NewLevel turns both off at each scene load.
    /// </summary>
    public static bool CanSpawnEnemies = true;
    public static bool CanSpawnWeapons = true;

    public static bool FirstSong = true;
    public static int MusicChoice = 0;

    public GameObject helpTextThrow;
    public GameObject helpTextDrop;
    public GameObject helpTextPickup;
    public Text introText;

    public GameObject deadText;
    public Transform sniperPoint;
    public AudioSource sniperSound;

    /// <summary>
    /// The single main highlight: HighlightWeapon and HighlightButton each clear both before
    /// setting one, so at most one of these two is set, and HighlightObjects holds its overlays.
    /// </summary>
    public static Weapon HighlightedWeapon;
    public static WorldButton HighlightedButton = null;
    /// <summary>
    /// Parallel lists: the overlays for HighlightedWeapons[i] are in HighlightedWeaponsObjects[i],
    /// so entries must be added and removed at the same index in both.
    /// </summary>
    public static List<WeaponBase> HighlightedWeapons = new List<WeaponBase>(10);
	public static List<GameObject[]> HighlightedWeaponsObjects = new List<GameObject[]>(10);
    static GameObject[] HighlightObjects = new GameObject[0];
    /// <summary>
    /// Looked up once in Awake and given to main-highlight overlays; nearby overlays keep the
    /// default layer of a new GameObject.
    /// </summary>
    static int HighlightLayer = 0;

    public static EntityManager Instance;

    void Awake()
    {
        // Assigned first so static helpers called later in this frame find the instance.
        Instance = this;
        HighlightLayer = LayerMask.NameToLayer("WeaponHighlight");

        if (deadText) { deadText.SetActive(false); }

        // Ensure VoxelWeaponManager is attached to this GameObject
        if (GetComponent<VoxelWeaponManager>() == null)
        {
            gameObject.AddComponent<VoxelWeaponManager>();
        }
    }

    void Start()
    {
        // Levels without intro text never start the sequence. On the first run the full intro
        // plays; on later loads the level goes straight into combat.
        if (introText) { StartBaddies(!FirstRun); }
    }

    public static void NewLevel()
    {
        // An empty array means the next unhighlight finds nothing left over from the previous
        // scene to destroy.
        HighlightObjects = new GameObject[0];
        // Turns collisions between the unused-weapon and voxel layers back off and clears
        // EveryoneIsAngry.
        StopCombat();

        VoxelWeaponManager.Clear();

        CanSpawnEnemies = false;
        CanSpawnWeapons = false;

        // Spawner counts restart at zero with each level.
        WorldButtonSpawner.SpawnedEnemyCount = 0;
        WorldButtonSpawner.SpawnedWeaponCount = 0;
    }

    /// <summary>
    /// With a prefab given, instantiates a copy of it; with null, picks one at random from the easy
    /// or hard pool, where the int form of Random.Range excludes the upper bound so any index from
    /// 0 to Length-1 can come up. The prefab must carry a Weapon component, which is returned from
    /// the new instance.
    /// </summary>
    public static Weapon CreateWeapon(Weapon weapon, bool easy = false)
    {
        if (!weapon)
        {
            if (easy)
            {
                weapon = Instance.easyWeapons[Random.Range(0, Instance.easyWeapons.Length)];
            }
            else
            {
                weapon = Instance.hardWeapons[Random.Range(0, Instance.hardWeapons.Length)];
            }
        }
        return Instantiate(weapon.gameObject).GetComponent<Weapon>();
    }

    public static void SetPlayer(Player player)
    {
        // Both CharacterManager and the static caches here must point at the same player, so they
        // are set together.
        CharacterManager.player = player;
        MainPlayer = player;
        MainPlayerTransform = player.transform;
        MainPlayerCollider = player.GetComponent<Collider>();
    }

    // spawn particles that are used to fake a sticking out effect when hitting on the weapon
    public static void BluntWoundEffect(Transform parent, Vector3 position, Vector3 direction)
    {
        // Spawned 0.1 units out along the hit direction, facing that direction, and parented so
        // the particles move with whatever was hit.
        Transform newTransform = Instantiate(Instance.bluntHitParticles, position + (direction * 0.1f), Quaternion.LookRotation(direction)).transform;
        newTransform.parent = parent;
    }

    public static void BluntWoundEffectMinor(Transform parent, Vector3 position, Vector3 direction)
    {
        Transform newTransform = Instantiate(Instance.bluntHitMinorParticles, position + (direction * 0.1f), Quaternion.LookRotation(direction)).transform;
        newTransform.parent = parent;
    }

    public static void BloodExplosionEffect(Vector3 position, bool head = false)
    {
        // Spawned unparented and unrotated, so it stays where it appeared; head selects the head
        // variant.
        Instantiate(head ? Instance.bloodExplosionHead : Instance.bloodExplosion, position, Quaternion.identity);
    }

    public static void BloodExplosionEffectDirectional(Vector3 position, Vector3 direction, bool head = false)
    {
        // The directional variants face along direction, which needs to be nonzero for
        // LookRotation to give a meaningful rotation.
        Instantiate(head ? Instance.bloodExplosionHeadDirectional : Instance.bloodExplosionDirectional, position, Quaternion.LookRotation(direction));
    }

    public static void ShowDeadText()
    {
        // GameManager.Pause also calls this, so the same object serves as the pause screen.
        if (Instance.deadText) { Instance.deadText.SetActive(true); }
    }
    public static void HideDeadText()
    {
        if (Instance.deadText) { Instance.deadText.SetActive(false); }
    }

    /// <summary>
    /// Either coroutine starts at once; FirstRun is cleared afterwards, so later scene loads call
    /// this with skipIntro true unless Menu.StartGame resets the flag.
    /// </summary>
    public static void StartBaddies(bool skipIntro)
    {
        if (!skipIntro)
        {
            Instance.StartCoroutine(Instance.StartBaddiesCoroutine());
        }
        else
        {
            Instance.StartCoroutine(Instance.StartCombatCR());
        }

        FirstRun = false;
    }

    /// <summary>
    /// Intro timeline of roughly 23 seconds: text held 3 s and faded over about 1 s, then 5 s to a
    /// phone message, 1 s to showing the phone with heartbeat rising and ambient falling, two more
    /// messages 2.5 s apart, phone hidden 3 s later, EveryoneIsLooking set, and combat 5 s after
    /// that.
    /// </summary>
    IEnumerator StartBaddiesCoroutine()
    {
        if (!introText)
            yield break;

        if (ambientSound)
        {
            ambientSound.volume = 0.4f;
            ambientSound.Play();
        }

        float alpha = 1.0f;

        // Alpha is forced to 1 first so the text starts fully visible whatever alpha it was
        // authored with.
        Color col = new Color(introText.color.r, introText.color.g, introText.color.b, 1.0f);
        introText.color = col;

        yield return new WaitForSeconds(3);

        while (alpha > 0)
        {
            // Alpha drops by one per second, so the fade takes about a second; the clamp lands the
            // last value on exactly 0 so the loop ends.
            alpha -= Time.deltaTime;
            alpha = Mathf.Clamp01(alpha);

            col.a = alpha;
            introText.color = col;

            yield return null;
        }        

        yield return new WaitForSeconds(5);

        Phone.Instance.NextMessage();

        yield return new WaitForSeconds(1);
        Phone.Instance.ShowPhone();

        StartCoroutine(Heartbeat());
        StartCoroutine(AmbientSound());

        yield return new WaitForSeconds(2.5f);
        Phone.Instance.NextMessage();
        yield return new WaitForSeconds(2.5f);
        Phone.Instance.NextMessage();
        yield return new WaitForSeconds(3);
        Phone.Instance.HidePhone();

        EveryoneIsLooking = true;

        yield return new WaitForSeconds(5);

        StartCoroutine(StartCombatCR());
    }

    public static void ShowWeaponHelp()
    {
        if (Instance.helpTextThrow) {  Instance.helpTextThrow.SetActive(true); }
        if (Instance.helpTextDrop) { Instance.helpTextDrop.SetActive(true);  }
    }

    public static void HideWeaponHelp()
    {
        if (Instance.helpTextThrow) { Instance.helpTextThrow.SetActive(false); }
        if (Instance.helpTextDrop) { Instance.helpTextDrop.SetActive(false); }
    }

    public static void ShowPickupHelp()
    {
        if (Instance.helpTextPickup) { Instance.helpTextPickup.SetActive(true); }
    }

    public static void HidePickupHelp()
    {
        if (Instance.helpTextPickup) { Instance.helpTextPickup.SetActive(false); }
    }

    /// <summary>
    /// Acts once per combat: while EveryoneIsAngry is true further calls do nothing. Turning
    /// IgnoreLayerCollision off lets unused weapons collide with voxel objects.
    /// </summary>
    public static void StartCombat()
    {
        if (!EveryoneIsAngry)
        {
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("UnusedWeapon"), LayerMask.NameToLayer("VoxelObject"), false);
            LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
            EveryoneIsAngry = true;
        }
    }

    /// <summary>
    /// Unconditional inverse of StartCombat's collision change; the music type is left as it is.
    /// </summary>
    public static void StopCombat()
    {
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("UnusedWeapon"), LayerMask.NameToLayer("VoxelObject"), true);
        EveryoneIsAngry = false;
    }

    /// <summary>
    /// Sets EveryoneIsAngry directly and starts the music, without StartCombat's collision or
    /// LevelMusic changes; with the flag already true, a later StartCombat call returns without
    /// doing either.
    /// </summary>
    IEnumerator StartCombatCR()
    {        
        EveryoneIsAngry = true;

        introText.enabled = false;

        StartCoroutine(Music());

        yield break;
    }

    /// <summary>
    /// Raises heartbeat volume from 0 to 1 at 0.2 per second, so the ramp takes about five seconds.
    /// </summary>
    IEnumerator Heartbeat()
    {
        float t = 0;

        while (t < 1)
        {
            t += Time.deltaTime * 0.2f;
            t = Mathf.Clamp01(t);
            heartbeatSound.volume = t;
            yield return null;
        }
        heartbeatSound.volume = 1;
    }

    IEnumerator AmbientSound()
    {
        float t = 0;

        while (t < 1)
        {
            // Fades ambient from 0.4 to 0 over about ten seconds: t grows by 0.1 per second and
            // volume is (1 - t) * 0.4, so t = 0.5 gives 0.2.
            t += Time.deltaTime * 0.1f;
            t = Mathf.Clamp01(t);
            ambientSound.volume = (1.0f - t)* 0.4f;
            yield return null;
        }
        ambientSound.volume = 0;
    }

    IEnumerator Music()
    {
        // Silences the heartbeat and starts both music sources together at 0.6; the coroutine
        // finishes in its first step.
        heartbeatSound.volume = 0;
        musicSound.volume = 0.6f;
        musicSound2.volume = 0.6f;
        musicSound.Play();
        musicSound2.Play();

        yield break;
    }

    public static void HighlightNearbyWeapon(WeaponBase weapon)
    {
        // isHighlighted covers both nearby and main highlights, so a weapon showing either is left
        // alone here.
        if (weapon.isHighlighted || weapon == HighlightedWeapon)
            return;

        int index = HighlightedWeapons.IndexOf(weapon);
        
        if ( index < 0)
        {
	        weapon.isHighlighted = true;

	        int count = HighlightedWeapons.Count;
			HighlightedWeapons.Add(weapon);

	        // Sized for every part but filled from the front, skipping null parts, so empty slots
	        // trail at the end: parts [A, null, B] give overlays [A', B', null].
	        GameObject[] highlightObjects = new GameObject[weapon.rendererObjects.Length]; 

			int numParts = weapon.rendererObjects.Length;
			int highlights = 0;
			for (int i = 0; i < numParts; i++)
			{
				if (weapon.rendererObjects[i] != null)
				{
					MeshFilter filter = weapon.rendererObjects[i].GetComponent<MeshFilter>();
					MeshRenderer meshRenderer = null;

					highlightObjects[highlights] = new GameObject();
					// An identity local transform puts the overlay exactly on its part, and
					// parenting makes it follow the part as it moves.
					highlightObjects[highlights].transform.parent = weapon.rendererObjects[i].transform;
					highlightObjects[highlights].transform.localPosition = Vector3.zero;
					highlightObjects[highlights].transform.localRotation = Quaternion.identity;
					highlightObjects[highlights].transform.localScale = new Vector3(1, 1, 1);
					// The overlay shares the part's mesh asset; lighting and shadows are off so
					// only the highlight materials show.
					highlightObjects[highlights].AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
					meshRenderer = highlightObjects[highlights].AddComponent<MeshRenderer>();
					meshRenderer.sharedMaterials = Instance.HightlightMaterialsNearby;
					meshRenderer.useLightProbes = false;
					meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					meshRenderer.receiveShadows = false;
					highlights++;
				}
			}

			HighlightedWeaponsObjects.Add(highlightObjects);
        }
    }
    
    public static void UnhighlightNearbyWeapon(WeaponBase weapon)
    {
        // The main highlighted weapon is skipped because its overlays belong to HighlightObjects,
        // not to the nearby lists.
        if (!weapon.isHighlighted || weapon == HighlightedWeapon)
            return;

        weapon.isHighlighted = false;

        int index = HighlightedWeapons.IndexOf(weapon);

        if (index >= 0)
        {
            GameObject[] highlightObjects = HighlightedWeaponsObjects[index];

            int numObjects = highlightObjects.Length;
			for (int part = 0; part < numObjects; part++)
			{
	            Destroy(highlightObjects[part]);
			}

	        // Removing at the same index in both lists keeps them aligned.
	        HighlightedWeaponsObjects.RemoveAt(index);
            HighlightedWeapons.RemoveAt(index);
        }
    }

    /// <summary>
    /// Makes weapon the single main highlight: does nothing if it already is, clears any previous
    /// weapon or button highlight, and with null leaves nothing highlighted.
    /// </summary>
    public static void HighlightWeapon(Weapon weapon)
    {
        if (weapon != HighlightedWeapon)
        {
            if (HighlightedWeapon != null || HighlightedButton != null)
            {
                UnHighlightWeaponorButton();
            }

            // Apply the new highlight if there is a weapon to highlight
            if (weapon != null)
            {
                // A nearby highlight is removed first so the weapon doesn't carry both overlay
                // sets; UnhighlightNearbyWeapon clears isHighlighted, so it is set again here.
                if (weapon.isHighlighted)
                {
                    UnhighlightNearbyWeapon(weapon);
                    weapon.isHighlighted = true;
                }
                else
                {
                    weapon.isHighlighted = true;
                }                

                HighlightedWeapon = weapon;

                // Same front-filled layout as nearby overlays, but these go on the highlight layer
                // and use the main material set.
                HighlightObjects = new GameObject[weapon.rendererObjects.Length];

                // this index is only incremented when the mesh renderer is valid
                // this is to fix the passing in null weapon parts bug
                int highlights = 0;
                for (int part = 0; part < weapon.rendererObjects.Length; part++)
                {
                    if (weapon.rendererObjects[part] != null)
                    {
                        MeshFilter filter = weapon.rendererObjects[part].GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = null;

                        HighlightObjects[highlights] = new GameObject("HighlightInner");
                        HighlightObjects[highlights].layer = HighlightLayer;
                        HighlightObjects[highlights].transform.parent = weapon.rendererObjects[part].transform;
                        HighlightObjects[highlights].transform.localPosition = Vector3.zero;
                        HighlightObjects[highlights].transform.localRotation = Quaternion.identity;
                        HighlightObjects[highlights].transform.localScale = new Vector3(1, 1, 1);
                        HighlightObjects[highlights].AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                        meshRenderer = HighlightObjects[highlights].AddComponent<MeshRenderer>();
                        meshRenderer.sharedMaterials = Instance.HightlightMaterials;
                        meshRenderer.useLightProbes = false;
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        meshRenderer.receiveShadows = false;
                        highlights++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Button counterpart of HighlightWeapon sharing HighlightObjects; buttons carry no
    /// isHighlighted flag, so only HighlightedButton records the state.
    /// </summary>
    public static void HighlightButton(WorldButton button)
    {
        if (button != HighlightedButton)
        {
            if (HighlightedWeapon != null || HighlightedButton != null)
            {
                UnHighlightWeaponorButton();
            }

            // Apply the new highlight if there is a button to highlight
            if (button != null)
            {
                HighlightedButton = button;

                HighlightObjects = new GameObject[button.renderersToHighlight.Length];

                int highlights = 0;
                for (int i = 0; i < button.renderersToHighlight.Length; i++)
                {
                    if (button.renderersToHighlight[i] != null)
                    {
                        MeshFilter filter = button.renderersToHighlight[i].GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = null;

                        HighlightObjects[highlights] = new GameObject("HighlightInner");
                        HighlightObjects[highlights].layer = HighlightLayer;
                        HighlightObjects[highlights].transform.parent = button.renderersToHighlight[i].transform;
                        HighlightObjects[highlights].transform.localPosition = Vector3.zero;
                        HighlightObjects[highlights].transform.localRotation = Quaternion.identity;
                        HighlightObjects[highlights].transform.localScale = new Vector3(1, 1, 1);
                        HighlightObjects[highlights].AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                        meshRenderer = HighlightObjects[highlights].AddComponent<MeshRenderer>();
                        meshRenderer.sharedMaterials = Instance.HightlightMaterialsButton;
                        meshRenderer.useLightProbes = false;
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        meshRenderer.receiveShadows = false;
                        highlights++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears whichever main highlight is set and destroys its overlays; nearby highlights stay as
    /// they are.
    /// </summary>
    public static void UnHighlightWeaponorButton()
    {
        // Clean up old highlights          
        if (HighlightedWeapon)
        {
            HighlightedWeapon.isHighlighted = false;
        }

        HighlightedWeapon = null;
        HighlightedButton = null;

        for (int part = 0; part < HighlightObjects.Length; part++)
        {
            Destroy(HighlightObjects[part]);
        }
    }

    public static Vector3 SniperPosition
    {
        get { return Instance.sniperPoint.position; }
    }

    public static void SniperShoot(Vector3 targetPos)
    {
        // The prefab must carry a SniperBullet component; Setup receives both the sniper point and
        // the target.
        SniperBullet shot = Instantiate(Instance.sniperBullet, SniperPosition, Quaternion.identity).GetComponent<SniperBullet>();
        shot.Setup(SniperPosition, targetPos);
    }

    public static void SniperShootSound()
    {
        Instance.sniperSound.Play();
    }

    public static void SpawnEnemy(Transform copyTransform)
    {
        // Both overloads instantiate the enemy unparented; this one copies only position and
        // rotation from the transform, not scale.
        Instantiate(Instance.enemyPrefab, copyTransform.position, copyTransform.rotation);
    }
    public static void SpawnEnemy(Vector3 position, Quaternion rotation)
    {
        Instantiate(Instance.enemyPrefab, position, rotation);
    }
}
