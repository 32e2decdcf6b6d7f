#if UNITY_EDITOR
#define DEBUG_ANALYTICS
#endif

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

// Control all player functions, such as abilities, damage check,
public class Player : MonoBehaviour, IEnemyTarget {

    public const float BerserkTimeScale = 0.2f;
    public const float SmiteTimeScale = 0.1f;

    private const float RageLengthSeconds = 21.0f - 2.0f;
    private const float SniperLengthSeconds = 25.0f - 3.0f;
    private const float RageLengthSecondsRecip = 1.0f / RageLengthSeconds;
    private const float SniperLengthSecondsRecip = 1.0f / SniperLengthSeconds;

    public const float ForcePushRequiredPower = 20f;
    public const float RageRequiredPower = 40f;
    public const float SniperRequiredPower = 60f;
    public const float SmiteUsedPower = 40f;

    private const float RagePowerSubtractSpeed = RageRequiredPower / RageLengthSeconds;
    private const float SniperPowerSubtractSpeed = SmiteUsedPower / SniperLengthSeconds;

    public const float RageExplodeVoxelForceMin = 300.0f;
    public const float RageExplodeVoxelForceMax = 600.0f;
    public const float RageExplodeVoxelSizeMin = 1.0f;
    public const float RageExplodeVoxelSizeMax = 2.0f;

    public static int NearbyWeaponCheckCount = 0;

    private const float VignetteRage = 5.0f;
    private const float VignetteSmite = 5.0f;
    public const float MaxHeightDifferenceForEnemyToHit = 2.5f;
    private const float MaxBlockAngle = 80f;
    private const float MaxPunchAngle = 35f;
    private const float KickCooldownRecoverSpeed = 0.2f;
    public const float PickupDistance = 3.0f;
    private const float ColourGradingEnemyKilledBlendMax = 0.2f;

    private const float ForcePushPower = 70f;
    private const float ForcePushRange = 8f;
    private const float ForcePushPowerMin = 20f; 

    private const float NearbyEnemiesRange = 6.0f;
    private const float NearbyEnemiesRangeSqr = NearbyEnemiesRange * NearbyEnemiesRange;

    private const float KillFlashTime = 0.4f;
    private const float KillFlashTimeRecip = 1f / KillFlashTime;

    public float power;

    public AudioClip hitSound;
    public AudioClip blockSound;

    public AmplifyColorEffect colourGrading;
    public VignetteAndChromaticAberration vignette;
    public ScreenOverlay bloodOverlay;

    public Texture2D hitUpTex;
    public Texture2D hitDownTex;
    public Texture2D hitLeftTex;
    public Texture2D hitRightTex;

    public Texture2D colourGradingShockwave;
    public Texture2D colourGradingBerserk;
    public Texture2D colourGradingEnemyKilled;

    public Camera mainCamera;
    public Camera highlightCamera;

    public bool blocking;
    public bool sniping;
    public LayerMask snipeLayerMask;
    public bool raging;
    public float rageIntensity;
    public float rageTime;

    private bool berserkCanStartCountingDown;
    [System.NonSerialized]
    public bool smiteCanStartCountingDown;
    private bool berserkStartCountingDown;
    private bool smiteStartCountingDown;

    public JALVIRIOSoundSource heartbeatSound;

    private WeaponAttack weaponAttack;
    public Transform lookAtTransform;
    public Behaviour[] disableWhenDead;
    private PTTRFirstPersonController characterController;

    private bool dead;
    private float subAmount;
    private float VignetteNormal = 1.5f;

    public float health = 1f;
    public float kickCooldown = 1f;
    private float powerWhenStartedRage = 40f;

    [System.NonSerialized]
    public List<WeaponBase> nearbyWeapons = new List<WeaponBase>();
    public HashSet<Enemy> nearbyEnemies = new HashSet<Enemy>();

    private static Vector3 Vector3Forward = new Vector3(0, 0, 1);
    private static Vector3 Vector3Right = new Vector3(1, 0, 0);

    void Awake() {
        EntityManager.SetPlayer(this);
        NearbyWeaponCheckCount = 0;
    }

	// Find character controller etc
	void OnEnable()
    {
        EntityManager.SetPlayer(this);
        Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
        characterController = GetComponent<PTTRFirstPersonController>();
		vignette = bloodOverlay.GetComponent<VignetteAndChromaticAberration> ();
        VignetteNormal = vignette.intensity;
        weaponAttack = GetComponent<WeaponAttack>();
        weaponAttack.armsWeapon.characterHolding = this;
        weaponAttack.punchWeapon.characterHolding = this;
        weaponAttack.footWeapon.characterHolding = this;
        weaponAttack.armsWeapon.heldByPlayer = true;
        weaponAttack.punchWeapon.heldByPlayer = true;
        weaponAttack.footWeapon.heldByPlayer = true;
        weaponAttack.armsWeapon.wasLastHeldByPlayer = true;
        weaponAttack.punchWeapon.wasLastHeldByPlayer = true;
        weaponAttack.footWeapon.wasLastHeldByPlayer = true;
	}
	
	void Start() {
        CameraManager.SetCameraPlanes(Level.CameraNearClip, Level.CameraFarClip);
        SetSpecial(0);
        StartCoroutine(FindNearbyWeapons());
	}

	void Update () {
		// Reduce vignette effect
        if (!dead && bloodOverlay && bloodOverlay.intensity > 0) {
            bloodOverlay.intensity -= Time.deltaTime;
            if (bloodOverlay.intensity < 0) bloodOverlay.intensity = 0;
		}

        if (!dead && kickCooldown < 1f) {
            kickCooldown += Time.deltaTime * KickCooldownRecoverSpeed;
            if (kickCooldown > 1f) kickCooldown = 1f;
        }

        if (!dead) {

            if (CheatsManager.UnlimitedPower && !sniping && !raging) SetSpecial(SniperRequiredPower);

            // start sniping
            if (!raging) {
				if (power >= SniperRequiredPower && !sniping) {
					if (Input.GetKeyDown(KeyCode.Alpha3)) {
						Power3();
					}
				} else if (sniping) {
                    
                    // start countdown sooner
                    if (smiteCanStartCountingDown) {
						if (!smiteStartCountingDown && !weaponAttack.FingerGunRisingUp()) {
							smiteStartCountingDown = true;
						}
						
						// countdown
						if (smiteStartCountingDown) {
							SubtractSpecial(TimeScaleManager.UnscaledUnPausedDeltaTime * SniperPowerSubtractSpeed);
							if (power <= ForcePushRequiredPower) {
								Power3End();
							}
						}
					}
				}
			}

            // start rage
			if (!sniping) {
				if (power >= RageRequiredPower && !raging) {
					if (Input.GetKeyDown(KeyCode.Alpha2)) {
						Power2();
					}
				} else if (raging) {
					// countdown
                    if (berserkCanStartCountingDown) {
                        if (!berserkStartCountingDown && !weaponAttack.BerserkAnimationPlaying()) {
                            berserkStartCountingDown = true;
                        }

                        if (berserkStartCountingDown) {
                            SubtractSpecial(TimeScaleManager.UnscaledUnPausedDeltaTime * RagePowerSubtractSpeed);
                            if (power <= (powerWhenStartedRage - RageRequiredPower)) {
                                StartCoroutine(Power2End());
                            }
                        }
                    }
				}
			}
			
            // use a shockwave ability
			if (!sniping && !raging && power >= ForcePushRequiredPower && Input.GetKeyDown(KeyCode.Alpha1)) {
				Power1();
			}
		}
	}

    IEnumerator FindNearbyWeapons() {

        bool showing = false;

        float t = 0.5f;

        while (true) {

            while (t > 0f) {

                if (!showing && InputSystem.GetButton(InputSystem.Key.ShowCloseWeapons)) break;
                if (showing && !InputSystem.GetButton(InputSystem.Key.ShowCloseWeapons)) break;

                t -= Time.unscaledDeltaTime;

                yield return null;
            }

            t = 0.25f;

            showing = InputSystem.GetButton(InputSystem.Key.ShowCloseWeapons);

            NearbyWeaponCheckCount++;

            if (showing) {

                Collider[] colliders = Physics.OverlapSphere(transform.position, Player.PickupDistance, LayerManager.UnusedWeaponsMask, QueryTriggerInteraction.Ignore);
                int numColliders = colliders.Length;

                for (int i = 0; i < numColliders; i++) {
                    if (colliders[i].attachedRigidbody) {
                        WeaponBase weapon = colliders[i].attachedRigidbody.GetComponent<WeaponBase>();
                        if (weapon) {
                            weapon.nearbyHighlightCountId = NearbyWeaponCheckCount;
                            if (!nearbyWeapons.Contains(weapon)) {
                                nearbyWeapons.Add(weapon);
                            }
                        }
                    }
                }

                int numNearbyWeapons = nearbyWeapons.Count;

                for (int i = 0; i < numNearbyWeapons; i++) {
                    WeaponBase nearbyWeapon = nearbyWeapons[i];

                    if (nearbyWeapon.nearbyHighlightCountId < NearbyWeaponCheckCount) {
                        EntityManager.UnhighlightNearbyWeapon(nearbyWeapon);
                        nearbyWeapons.RemoveAt(i);
                        numNearbyWeapons--;
                        i--;
                    } else {
                        EntityManager.HighlightNearbyWeapon(nearbyWeapon);
                    }
                }

            } else {
                // hide
                int numNearbyWeapons = nearbyWeapons.Count;
                for (int i = 0; i < numNearbyWeapons; i++) {
                    WeaponBase nearbyWeapon = nearbyWeapons[i];
                    EntityManager.UnhighlightNearbyWeapon(nearbyWeapon);
                }
                nearbyWeapons.Clear();

            }

        }

    }

    public bool IsJumping() {
        return characterController.IsJumping();
    }
    public bool IsCrouching() {
        return characterController.IsCrouching();
    }
    public bool RecentCrouch() {
        return characterController.RecentCrouch();
    }

    public float ThrowCharge() {
        return weaponAttack.throwCharge;
    }

    public bool HasWeapon() {
        return weaponAttack.currentWeapon != null;
    }

    // Particles, shader, shockwave effect (Forcepush or Relay)
    public bool CanDoPower1() {
        return !raging && !sniping && power >= ForcePushRequiredPower;
    }
    public void Power1() {
        StatsManager.CurrentLevelShockwaves++;
        power -= ForcePushRequiredPower;
        StartCoroutine(ForcePush());
        weaponAttack.DropWeapon();
        weaponAttack.Power1Animation();
        #if DEBUG_ANALYTICS
                        Debug.Log("Power1Used");
        #else
                JALVIRIOAnalytics.LogUnityEvent("Power1Used", new Dictionary<string, object> {
                    {"LevelName", Application.loadedLevelName },
                    {"GameTime",GameManager.LevelTime} 
                });
                JALVIRIOAnalytics.LogGoogleEvent("Power1Used", Application.loadedLevelName, (int)GameManager.LevelTime);
        #endif
	}

    // Colourmap for Berserk, knockback Enemy, voxel explode
    public bool CanDoPower2() {
        return !raging && !sniping && power >= RageRequiredPower;
    }
    public void Power2() {
		StatsManager.CurrentLevelBerserks++;
        berserkStartCountingDown = false;
        berserkCanStartCountingDown = false;
        JALVIRIOSoundManager.PlayOneShot2D("Power2Used", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Effect);
        weaponAttack.Power2Animation();
        raging = true;
        powerWhenStartedRage = power;
        weaponAttack.DropWeapon();
        StartCoroutine(Power2Part2());
        Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, true);
        PowerHUD.Instance.HighlightBits((int) powerWhenStartedRage - (int) RageRequiredPower, (int) powerWhenStartedRage);
        #if DEBUG_ANALYTICS
                Debug.Log("Power2Used");
        #else
                JALVIRIOAnalytics.LogUnityEvent("Power2Used", new Dictionary<string, object> {
                    {"LevelName", Application.loadedLevelName },
                    {"GameTime",GameManager.LevelTime} 
                });
                JALVIRIOAnalytics.LogGoogleEvent("Power2Used", Application.loadedLevelName, (int)GameManager.LevelTime);
        #endif
	}
    IEnumerator Power2Part2() {
        colourGrading.LutBlendTexture = colourGradingBerserk;

        bool startedVibrating = false;

        float tRecip = 1f / 1.25f;
        float t = 1.25f;

        while (t > 0) {

            t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
            if (t < 0) t = 0.0f;

            // do vignette and colourmap changes
            rageIntensity = 1f - t * tRecip;

            if (!startedVibrating && t < 0.85) {
                startedVibrating = true;
                InputSystem.Vibrate(1f, 1f, 0.85f);
            }

            float easedIntensity = Mathf.Pow(rageIntensity, 2.0f);
            colourGrading.BlendAmount = easedIntensity * LevelSetup.Instance.BerserkBlendAmount;
            vignette.intensity = Mathf.Lerp(VignetteNormal, VignetteRage, easedIntensity);

            if (GameManager.DeadOrWon) {

                Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
                weaponAttack.HideGlowRenderers();
                rageIntensity = 0f;
                colourGrading.BlendAmount = 0f;
                vignette.intensity = VignetteNormal;
                berserkStartCountingDown = false;
                berserkCanStartCountingDown = false;
                yield break;
            }
            yield return null;
        }

        rageTime = Time.time + 0.5f;
        rageIntensity = 1.0f;
        vignette.intensity = VignetteRage;
        TimeScaleManager.SetTimeScale(BerserkTimeScale, 0.4f);
        berserkCanStartCountingDown = true;
	}
	IEnumerator Power2End() {
        raging = false;
        power = powerWhenStartedRage - RageRequiredPower;
        TimeScaleManager.SetTimeScale(1f, 0.7f);
        float tRecip = 1f / 0.7f;
        float t = 0.7f;
        while (t > 0) {

            // do vignette and colourmap changes
            t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
            if (t < 0) t = 0.0f;
            rageIntensity = t * tRecip;

            colourGrading.BlendAmount = rageIntensity * LevelSetup.Instance.BerserkBlendAmount;
            vignette.intensity = Mathf.Lerp(VignetteNormal, VignetteRage, rageIntensity);

            if (GameManager.DeadOrWon) {
                Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
                weaponAttack.HideGlowRenderers();
                rageIntensity = 0f;
                colourGrading.BlendAmount = 0f;
                vignette.intensity = VignetteNormal;
                yield break;
            }

            yield return null;
        }
        Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
        weaponAttack.HideGlowRenderers();
        rageIntensity = 0f;
        colourGrading.BlendAmount = 0f;
        vignette.intensity = VignetteNormal;
    }
	
    public bool CanDoPower3() {
        return !raging && !sniping && power >= SniperRequiredPower;
    }
    public void Power3() {
		StatsManager.CurrentLevelSmites++;
        smiteStartCountingDown = false;
        smiteCanStartCountingDown = false;
        JALVIRIOSoundManager.PlayOneShot2D("Power3Used", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Effect);
        sniping = true;
        weaponAttack.StartSniping();
        weaponAttack.Power3Animation();
        StartCoroutine(Power3Part2());
        PowerHUD.Instance.HighlightBits((int) ForcePushRequiredPower, (int) SniperRequiredPower);
        #if DEBUG_ANALYTICS
                Debug.Log("Power3Used");
        #else
                JALVIRIOAnalytics.LogUnityEvent("Power3Used", new Dictionary<string, object> {
                    {"LevelName", Application.loadedLevelName },
                    {"GameTime",GameManager.LevelTime} 
                });
                JALVIRIOAnalytics.LogGoogleEvent("Power3Used", Application.loadedLevelName, (int)GameManager.LevelTime);
        #endif
    }
	IEnumerator Power3Part2() {
		
        float t = 0.85f;
		while (t > 0) {
            t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			yield return null;
		}
        TimeScaleManager.SetTimeScale(SmiteTimeScale, 1.5f);
        vignette.intensity = VignetteNormal;
        float tRecip = 1f / 1.3f;
        t = 1.3f;
        while (t > 0) {
            t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
            if (t < 0) t = 0f;
            float intensity = t * tRecip;
            vignette.intensity = Mathf.Lerp(VignetteSmite, VignetteNormal, intensity);
            if (GameManager.DeadOrWon) {
                Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
                weaponAttack.HideGlowRenderers();
                rageIntensity = 0f;
                colourGrading.BlendAmount = 0f;
                vignette.intensity = VignetteNormal;
                smiteStartCountingDown = false;
                smiteCanStartCountingDown = false;
                yield break;
            }
            yield return null;
        }
        vignette.intensity = VignetteSmite;
	}
	void Power3End() {
		power = ForcePushRequiredPower;
        TimeScaleManager.SetTimeScale(1f, 0.34f);
		sniping = false;
        weaponAttack.StopSniping();
        StartCoroutine(Power3EndRoutine());
	}
	IEnumerator Power3EndRoutine() {
        float tRecip = 1f / 0.7f;
        float t = 0.7f;
		while (t>0) {
            t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			if (t < 0) t = 0f;
			float intensity = t * tRecip;
			vignette.intensity = Mathf.Lerp(VignetteNormal, VignetteSmite, intensity);
			yield return null;
		}
		vignette.intensity = VignetteNormal;
	}

	public void EnemyKilled() {
		if (!raging && !sniping) {
			colourGrading.LutBlendTexture = colourGradingEnemyKilled;
			colourGrading.BlendAmount = 1f;
			StartCoroutine(EnemyKilled2());
		}
	}
	IEnumerator EnemyKilled2 () {
		float t = KillFlashTime;
		
		while (t > 0) {
			t -= Time.deltaTime;
			if (t < 0) t = 0.0f;
			if (colourGrading.LutBlendTexture != colourGradingEnemyKilled) break;
			colourGrading.BlendAmount = t * KillFlashTimeRecip * ColourGradingEnemyKilledBlendMax;
			yield return null;
		}
		if (colourGrading.LutBlendTexture == colourGradingEnemyKilled) {
			colourGrading.BlendAmount = 0f;
		}
	}

    // Health, Specials
    public void AddHealth(float amount)
    {
        SetHealth(health + amount);
    }
    public void SubtractHealth(float amount)
    {
        if (!CheatsManager.Invincibility && !GameManager.HasWon) {
            if (raging || sniping) amount *= 0.5f;
            SetHealth(health - amount);
        }
        CameraEffects.VignetteBlur(15f, 25f, 0.25f);
        JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
    }
    public void SetHealth(float newHealth)
    {
        health = Mathf.Clamp01(newHealth);
        if (health <= 0 && !dead) StartCoroutine(Die());
    }

    public void AddSpecial(float amount)
    {
        if (!raging && !sniping)
        {
              SetSpecial(power + amount);
        }
    }
    public void SubtractSpecial(float amount)
    {
        if (!CheatsManager.UnlimitedPower || sniping || raging)
        {
            if (Mathf.Floor(amount) != amount)
            {
                subAmount += amount;
                while (subAmount > 1.0f)
                {
                    subAmount -= 1.0f;
                    SetSpecial(power - 1.0f);
                }
            }
            else
            {
            SetSpecial(power - amount);
            }
            if (power == 0)
            {
                subAmount = 0.0f;
            }
        }
    }
    public void SetSpecial(float newSpecial)
    {
        power = Mathf.Clamp(newSpecial, 0f, SniperRequiredPower);
    }

    private float pushGlowTime = 0.55f;
    private float pushGlowTimeRecip = 1f / 0.55f;
    public IEnumerator ForcePush() {

		float t = pushGlowTime;

		while (t > 0f) {
			t -= Time.deltaTime;
			if (t < 0f) t = 0f;
			float intensity = 1f - t * pushGlowTimeRecip;
			intensity = Mathf.Pow(intensity, 4.0f);
            weaponAttack.SetGlowRenderers(intensity * 200f);
			yield return null;
		}

        JALVIRIOSoundManager.PlayOneShot2D("Power1Used", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Effect);

        Instantiate(EntityManager.Instance.pushEffect, this.transform.position + (Vector3.up * 0.3f), Quaternion.identity);

        t = 0.1f;

        while (t > 0f) {
            t -= Time.deltaTime;
            yield return null;
        }
		
        if (!raging) {
            colourGrading.LutBlendTexture = colourGradingShockwave;
            colourGrading.BlendAmount = 1f;
        }

        t = 0.1f;

        while (t > 0f) {
            t -= Time.deltaTime;
            yield return null;
        }

        CameraEffects.Shake(0.03f, 0.03f, 0.7f);

		Vector3 position = this.transform.position;
		position.y -= 0.75f;

		foreach (Enemy enemy in nearbyEnemies) {

			if (enemy == null) continue;
            if (enemy.isDead) continue;

			if (!enemy.IsKnockedDown) {
				Vector3 enemyPosition = enemy.transform.position;
				enemyPosition.y = position.y + 1.0f;
				Vector3 vecToEnemy = enemyPosition - position;
                float distance = vecToEnemy.magnitude;
                vecToEnemy /= distance;
                if (distance < ForcePushRange) {
                    enemy.Knockdown(vecToEnemy * (ForcePushPower * (ForcePushRange - distance) + ForcePushPowerMin), position);
                    CharacterManager.SetEnemyTarget(enemy, CharacterManager.player);
                }
            }
        }

		t = pushGlowTime;

		while (t > 0f) {
			t -= Time.deltaTime;
			if (t < 0f) t = 0f;
			float intensity = t * pushGlowTimeRecip;
			intensity = Mathf.Pow(intensity, 3.0f);
			if (!raging) colourGrading.BlendAmount = intensity;
			weaponAttack.SetGlowRenderers(intensity * 200f);
			yield return null;
        }

        weaponAttack.HideGlowRenderers();
    }

    // control which GameObject to damage whe player get hit, from enemies.
    public void GetPunched(Transform enemyTransform, float damageAmount, float weaponRange) {
        
        Vector3 position = this.transform.position;

        float yHeight = position.y - 1f - enemyTransform.position.y;
        if (yHeight > MaxHeightDifferenceForEnemyToHit || yHeight < -1.5f) {
            return;
        }

        position.y = enemyTransform.position.y;
        Vector3 dif = position - enemyTransform.position;
        float distanceSqr = dif.sqrMagnitude;
        weaponRange += 0.01f;
        float rangeSqr = weaponRange * weaponRange;
        if (distanceSqr > rangeSqr) return;

        Vector3 enemyPosition = enemyTransform.position;
        enemyPosition.y = this.transform.position.y;

        // check what angle direction the enemy hit
        Vector3 vecForPunchAngle = enemyTransform.InverseTransformPoint(position).normalized;
        if (Vector3.Angle(Player.Vector3Forward, vecForPunchAngle) > Player.MaxPunchAngle) return;

        Vector3 vecForDamageAngle = this.transform.InverseTransformPoint(enemyPosition).normalized;
        float damageAngle = Vector3.Angle(Player.Vector3Forward, vecForDamageAngle);
		if (blocking && damageAngle < MaxBlockAngle) {
			JALVIRIOSoundManager.PlayOneShot(blockSound, this.transform.position, JALVIRIOSoundManager.SoundType.Effect);
            float blockDamage = damageAmount - (weaponAttack.currentWeapon ? (weaponAttack.currentWeapon.blockStrength * 0.1f) : WeaponBase.StandardBlockStrength);

            if (blockDamage > 0) {
                if (bloodOverlay) {
                    bool hitRight = Vector3.Dot(Player.Vector3Right, vecForDamageAngle) > 0;
                    if (!dead) {
                        if (damageAngle < 45) {
                            bloodOverlay.texture = hitUpTex;
                            CameraEffects.SnapBack();
                            InputSystem.Vibrate(0.4f, 0.4f, 0.2f);
                        } else if (damageAngle < 135 && hitRight) {
                            bloodOverlay.texture = hitRightTex;
                            CameraEffects.SnapLeft();
                            InputSystem.Vibrate(0.05f, 0.4f, 0.2f);
                        } else if (damageAngle < 135 && !hitRight) {
                            bloodOverlay.texture = hitLeftTex;
                            CameraEffects.SnapRight();
                            InputSystem.Vibrate(0.4f, 0.05f, 0.2f);
                        } else {
                            bloodOverlay.texture = hitDownTex;
                            CameraEffects.SnapForward();
                            InputSystem.Vibrate(0.4f, 0.4f, 0.2f);
                        }
                        bloodOverlay.intensity = 0.4f;
                    }
                }
                SubtractHealth(blockDamage);
            } else {
                InputSystem.Vibrate(0.25f, 0.25f, 0.2f);
            }

            // Weapon damage on block
            if (weaponAttack.currentWeapon && weaponAttack.currentWeapon.DamageWeapon(weaponAttack.currentWeapon.weaponDamageAmountOnBlock, true)) {
                weaponAttack.currentWeapon.CheckForBreak(-transform.forward, false, 1f, false);
            }
            if (weaponAttack.currentWeapon)
                weaponAttack.currentWeapon.blockCount++;

        } else {
            if (bloodOverlay) {
                bool hitRight = Vector3.Dot(Player.Vector3Right, vecForDamageAngle) > 0;
                if (!dead) {
                    if (damageAngle < 45) {
                        bloodOverlay.texture = hitUpTex;
                        CameraEffects.SnapBack();
                        InputSystem.Vibrate(0.75f, 0.75f, 0.2f);
                    } else if (damageAngle < 135 && hitRight) {
                        bloodOverlay.texture = hitRightTex;
                        CameraEffects.SnapLeft();
                        InputSystem.Vibrate(0.15f, 0.75f, 0.2f);
                    } else if (damageAngle < 135 && !hitRight) {
                        bloodOverlay.texture = hitLeftTex;
                        CameraEffects.SnapRight();
                        InputSystem.Vibrate(0.75f, 0.15f, 0.2f);
                    } else {
                        bloodOverlay.texture = hitDownTex;
                        CameraEffects.SnapForward();
                        InputSystem.Vibrate(0.75f, 0.75f, 0.2f);
                    }
                    bloodOverlay.intensity = 1.0f;
                }
            }
            SubtractHealth(damageAmount);
            SubtractSpecial(1f);
        }  
    }

    IEnumerator Die() {
        if (!dead) {
            weaponAttack.HideGlowRenderers();
            rageIntensity = 0f;
            colourGrading.BlendAmount = 0f;
            vignette.intensity = VignetteNormal;

            float killPercent = 0f;

            if (LevelProgression.Instance) {
                killPercent = LevelProgression.Instance.killsP;
            }
            #if DEBUG_ANALYTICS
                Debug.Log("LevelLost");
            #else
            JALVIRIOAnalytics.LogUnityEvent("LevelLost", new Dictionary<string, object> {
                {"LevelName", Application.loadedLevelName },
                {"GameTime",GameManager.LevelTime}, 
                {"KillsPercent",killPercent},
            });
            JALVIRIOAnalytics.LogGoogleEvent("LevelLost", Application.loadedLevelName, (int)(killPercent*100f));
            #endif

            Debug.Log(string.Format("Player died. Level: {0}. Kills {1}%", Application.loadedLevelName, (int)(killPercent*100)));
        }

        dead = true;
		bloodOverlay.intensity = 1f;
        GameManager.IsDead = true;

        Transform cameraTransform = Camera.main.transform;

        Vector3 pos = cameraTransform.position;
        Quaternion rot = cameraTransform.rotation;

        SeparateCameraAndHide();

        cameraTransform.gameObject.GetComponent<MeshCollider>().enabled = true;
        Rigidbody rBody = cameraTransform.gameObject.AddComponent<Rigidbody>();

        cameraTransform.position = pos;
        cameraTransform.rotation = rot;
        rBody.position = pos;
        rBody.rotation = rot;

        Vector3 randomForce = new Vector3(
            Random.Range(-1f, 1f), 
            Random.Range(0f, 1f), 
            Random.Range(-1f, 1f));
        rBody.AddForce(randomForce * Random.Range(1f, 10f));


        yield break;
    }
    public void SeparateCameraAndHide() {
        weaponAttack.GetComponent<WeaponAttack>().DropWeapon();

        Transform cameraTransform = Camera.main.transform;

        cameraTransform.SetParent(null, true);

        for (int i = 0; i < disableWhenDead.Length; i++) {
            if (disableWhenDead[i]) disableWhenDead[i].enabled = false;
        }

        SimpleMouseRotator[] mouseRotators = GetComponentsInChildren<SimpleMouseRotator>();
        for (int i = 0; i < mouseRotators.Length; i++) mouseRotators[i].enabled = false;

        weaponAttack.SetArmVisibility(false);
        weaponAttack.SetLegVisibility(false);
    }

    private IEnumerator SetCameraPosition(Vector3 pos, Quaternion rot) {
        Transform cameraTransform = Camera.main.transform;
        yield return new WaitForEndOfFrame();
        cameraTransform.position = pos;
        cameraTransform.rotation = rot;
        yield return null;
        cameraTransform.position = pos;
        cameraTransform.rotation = rot;
        yield return new WaitForEndOfFrame();
        cameraTransform.position = pos;
        cameraTransform.rotation = rot;

    }

	#region IEnemyTarget implementation
	public bool IsDead ()
	{
		return dead;
	}
	public bool IsActive ()
	{
		return !dead;
	}

	public bool IsDown ()
	{
		return dead;
	}

	public bool InCombat ()
	{
		return true;
	}

	public bool IsFightingPlayer ()
	{
		return false;
	}

	public int GetFaction ()
	{
		return 0;
	}
	public Transform GetTransform ()
	{
		return this.transform;
	}
	public Vector3 GetTargetPosition ()
	{
        Vector3 position = this.transform.position;
		position.y -= 1f;
		return position;
	}
	public Vector3 GetTargetLookAtPosition ()
	{
		return lookAtTransform.position;
	}
	public float GetTargetAttackDistance ()
	{
		return 4f / 3f;
	}
    public float GetTargetAttackDistanceSqr() {
		return 16f / 9f;
    }
	#endregion
}
