using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Base class for weapons.
/// </summary>
public class WeaponBase : MonoBehaviour
{
	/// <summary>
	/// In seconds; hits on the same enemy closer together than this are ignored.
	/// </summary>
	protected const float TimeBetweenEnemyHits = 0.1f;

	public class EnemyHit
	{
		public float	hitTime;
		public Enemy	enemy;
	}

	public enum Type
	{
		Melee,
		Ranged
	}

	public const float StandardBlockStrength = 0.1f;
	
	public bool canCutHair;
	
	public JALVIRIOSoundManager.SurfaceType	surfaceType;
	public string					hitSound;
	public string					hitHeadSound;
	public string					hitKnockdownSound;
	public string					wooshSound;
	public string					throwSound;
	protected bool					hasHitSound, hasHitHeadSound, hasHitKnockdownSound;
	
	public bool 					held;
	public bool						thrown;
	[NonSerialized]
	public bool						isAttacking;
	/// <summary>
	/// Compared against a body part's enemy in VoxelWeapon so a weapon cannot hurt the character
	/// holding it.
	/// </summary>
	[NonSerialized]
	public IEnemyTarget				characterHolding;
	[NonSerialized]
	public bool						heldByPlayer;
	[NonSerialized]
	public bool						wasLastHeldByPlayer;
	
	public GameObject[]				rendererObjects;
	
	public float					currentHitForce;
	
	public VoxelWeapon[]			voxelWeapons;
	
	public float					knockdownChance;
	public float					knockbackForce;
	public float					explodeVoxelChance;
	public bool						stopAttackIfHitEnvironment;
	
	// Our weapon attack.
	protected WeaponAttack			weaponAttack;

	protected ImpactEffects				impactEffects;
	
	// Store the sounds in separate objects so they can be stopped without playing sounds twice.
	protected JALVIRIOSoundSource						wooshSoundSource;
	protected int						wooshSourcePlayCount;
	
	protected JALVIRIOSoundSource						throwSoundSource;
	protected int						throwSourcePlayCount;
	
	// Weapon highlighting.
	[NonSerialized]
	public bool						isHighlighted;
	[NonSerialized]
	public int						nearbyHighlightCountId;
	
	// Hit marker count.
	[NonSerialized]
	public int						hitCount;
	[NonSerialized]
	public int						blockCount;
	
	// Children Rigidbodys for limb knockback.		
	[NonSerialized]
	public Collider[]				childColliders;
	
	public float					minDamage = 0.1f;
	public float					maxDamage = 0.4f;
	public float					damageMultiplierForDownedEnemies = 1.0f;
	public float					damageAmountForEnemies = 0.05f;
	public float					extraWeaponRangeForEnemies = 0.2f;
	
	public float					weaponHealth = 1.0f;
	public float					weaponDamageAmountOnHit = 0.2f;
	public float					weaponDamageAmountOnBlock = 0.2f;
	public float					blockStrength = 0.1f;
	public float					weaponDamagePercentAmountOnBlock = 0.2f;
	protected float					health = 1.0f;
	/// <summary>
	/// Kept as 1 / health for multiplying instead of dividing; weaponHealth 0 would make it
	/// infinite.
	/// </summary>
	protected float					healthRecip = 1.0f;
	public float					severChance = 0.1f;
	public float					throwForceMod = 1.0f;
	
	public float					hitVolume = 1.0f;
	
	public float					hitForce = 10.0f;
	public float					deadHitForceMod = 1.0f;
	public float					explodeVoxelForceMin = 200.0f;	// The force needed to shatter a target voxel object.
	public float					explodeVoxelForceMax = 500.0f;	// The force at which a voxel object will be completely shattered.
	public float					explodeVoxelSize = 1.0f;
	
	public float					impactAnimationAmount = 1.0f;
	
	// The bodies this weapon has hit.
	protected List<EnemyHit>		enemyHits = new List<EnemyHit>(8);

	// Our rigidbody.
	protected Rigidbody				thisRigidbody;

	#region MonoBehaviour

	protected virtual void Awake()
	{		
		// Each clip is looked up once here so later hits only check a flag; an empty name leaves
		// the flag false.
		if (hitSound.Length > 0)
		{
			hasHitSound = SoundLibrary.GetClip(hitSound) != null;
		}

		if (hitHeadSound.Length > 0)
		{
			hasHitHeadSound = SoundLibrary.GetClip(hitHeadSound) != null;
		}

		if (hitKnockdownSound.Length > 0)
		{
			hasHitKnockdownSound = SoundLibrary.GetClip(hitKnockdownSound) != null;
		}
		
		health = weaponHealth;
		healthRecip = 1.0f / health;
	}

	#endregion
	
	#region Methods

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void Drop() {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void Reparent(Transform newParent) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void Throw(Vector3 force, float damageMultiplier) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void Break(Vector3 force, bool ignoreStickInChild = false) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void AddTorque(Vector3 torque) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void DestroyWeapon(bool environmentOnlyCollision = false) {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up) {}
	
	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void StartAttacking() {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void StopAttacking() {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void StartAttackingEnemy() {}

	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint) {}
	
	public virtual void HitSomething()
	{
		// Stop woosh.
		StopWooshSound();
		
		StopThrowSound();
		
		// Hit vibration and camera shake.
		if (heldByPlayer)
		{
			InputSystem.Vibrate(0.5f, 0.5f, 0.2f);
			CameraEffects.Shake(0.0075f, 0.0075f, 0.2f);
		}
		
		if (weaponAttack)
		{
			weaponAttack.HitSomething();
		}
	}
	
	/// <summary>
	/// Abstract method implemented in concrete classes.
	/// </summary>
	public virtual bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		return false;
	}

	/// <summary>
	/// Check to see if the given enemy can be hit. If they can then the hit time is updated.
	/// </summary>
	/// <param name="enemy"></param>
	/// <returns></returns>
	public virtual bool HitEnemy(Enemy enemy)
	{
		// Returns false for an enemy hit within TimeBetweenEnemyHits, so several pieces or
		// contacts on one swing count as one hit; an enemy seen for the first time is always
		// accepted and recorded.
		for (int count = enemyHits.Count, index = 0; index < count; index++)
		{
			// Entries whose enemy has been destroyed are skipped but stay in the list.
			if (enemyHits[index].enemy && enemyHits[index].enemy == enemy)
			{
				if (Time.time - enemyHits[index].hitTime > TimeBetweenEnemyHits)
				{
					enemyHits[index].hitTime = Time.time;

					return true;
				}
				else
				{
					return false;
				}
			}
		}

		EnemyHit enemyHit = new EnemyHit();
		enemyHit.enemy = enemy;
		enemyHit.hitTime = Time.time;
		enemyHits.Add(enemyHit);

		return true;
	}
	
	public virtual bool DamageWeapon(float amount, bool wasBlocking = false)
	{
		return false;
	}
	
	public virtual bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit, float chanceMod, bool ignoreReplaceChance = false)
	{
		return false;
	}
	
	
	/// <summary>
	/// A new woosh replaces the previous one; a source is only destroyed while its playCount still
	/// matches ours, so one reused for another sound is left alone.
	/// </summary>
	public void PlayWooshSound()
	{
		// As sounds may be stopped very soon after being played (within next Update), and discounting logic based off playCount,
		// There is a risk a sound will be left playing. For this reason we need to destroy the object it is played on.
		if (wooshSoundSource && wooshSoundSource.playCount == wooshSourcePlayCount)
		{
			wooshSoundSource.DestroySound();
		}

		wooshSoundSource = JALVIRIOSoundManager.PlayOneShot(wooshSound, transform.position, transform, 1.0f, 200.0f, 1.0f, false, JALVIRIOSoundManager.SoundType.Effect);
		// The play count is kept so later stop calls can tell whether the source still plays this
		// sound.
		wooshSourcePlayCount = wooshSoundSource.playCount;
	}

	
	/// <summary>
	/// Clearing the reference even when the source was reused makes a second call do nothing.
	/// </summary>
	public void StopWooshSound()
	{
		if (wooshSoundSource && wooshSoundSource.playCount == wooshSourcePlayCount)
		{
			wooshSoundSource.DestroySound();
		}

		wooshSoundSource = null;
	}

	
	/// <summary>
	/// Same rule as the woosh sound: only destroy the source while it still plays our throw.
	/// </summary>
	public void PlayThrowSound()
	{
		// As sounds may be stopped very soon after being played (within next Update), and discounting logic based off playCount,
		// There is a risk a sound will be left playing. For this reason we need to destroy the object it is played on.
		if (throwSoundSource && throwSoundSource.playCount == throwSourcePlayCount)
		{
			throwSoundSource.DestroySound();
		}

		throwSoundSource = JALVIRIOSoundManager.PlayOneShot(throwSound, transform.position, transform, 1.0f, 200.0f, 1.0f, false, JALVIRIOSoundManager.SoundType.Effect);
		throwSourcePlayCount = throwSoundSource.playCount;
	}

	
	public void StopThrowSound()
	{
		if (throwSoundSource && throwSoundSource.playCount == throwSourcePlayCount)
		{
			throwSoundSource.DestroySound();
		}

		throwSoundSource = null;
	}

	public virtual void AddChildRigidbodies()
	{
		for ( int i=0, length=voxelWeapons.Length; i < length; ++i )
		{
			voxelWeapons[i].CreateRigidbody();
		}
	}
	
	public virtual void RemoveChildRigidbodies()
	{
		for ( int i=0, length=voxelWeapons.Length; i < length; ++i )
		{
			voxelWeapons[i].DestroyRigidbody();
		}
	}

	protected void SetChildCollision(bool collisionActive)
	{
		for ( int i=0, length=voxelWeapons.Length; i < length; ++i )
		{
			voxelWeapons[i].SetCollision(collisionActive);
		}
	}

	/// <summary>
	/// Pieces holding a VoxelWeapon are skipped so they stay on the voxel weapon layer set when
	/// they were enabled.
	/// </summary>
	protected static void SetLayerRecursive(GameObject gameobject, int layer)
	{
		Transform[] objs = gameobject.GetComponentsInChildren<Transform>();		
		
		for ( int i=0, length=objs.Length; i < length; ++i )
		{
			if (objs[i].GetComponent<VoxelWeapon>())
			{
				continue;
			}
			
			objs[i].gameObject.layer = layer;
		}
	}

	#endregion
}
