/*
 * Drives a melee weapon built from voxel weapon children. StartAttacking and StartAttackingEnemy
 * enable every child, add child rigidbodies, copy hitForce into currentHitForce and turn child
 * collision on when that force is positive; StopAttacking reverses each step and zeroes the force.
 * Hit damages an enemy body part, spawns wound effects, rolls for knockdown and plays one impact
 * sound. A coroutine started on enable prunes enemyHits entries older than TimeBetweenEnemyHits.
 */
using System.Collections;
using UnityEngine;

public class ArmsWeapon : WeaponBase
{
	/// <summary>
	/// Probability that a hit not made by the player spawns the minor blunt wound effect.
	/// </summary>
	const float NonPlayerBloodChance = 0.5f;

	public bool forcePlayerForwardForKnockback;

	/// <summary>
	/// When true, hits share the player's kick cooldown: knockdown is blocked while kickCooldown is
	/// below 1, and a successful knockdown resets it to 0 unless the always-KO cheat is on.
	/// </summary>
	[System.NonSerialized] public bool isKick;

    private void OnEnable()
	{
		held = true;
		// Begins disarmed so the voxel children start disabled, with no hit force or child
		// collision.
		StopAttacking();

		for (int i = 0, c = voxelWeapons.Length; i < c; i++)
		{
			voxelWeapons[i].parentWeapon = this;
			voxelWeapons[i].enabled = false;
		}

		impactEffects = GetComponent<ImpactEffects>();

		StartCoroutine(CheckEnemyHitTimings());
	}

	IEnumerator CheckEnemyHitTimings()
	{
		// A per-instance offset of 0 to 1 s spreads cleanup of different weapons over time; with
		// 0.4 each pass waits 1.4 s.
		var randomDelay = Random.Range(0f, 1f);

		while (enabled)
		{
			yield return new WaitForSeconds(1f + randomDelay);

			var numEnemyHits = enemyHits.Count;
	
			for (var i = 0; i < numEnemyHits; i++)
			{
				if (Time.time - enemyHits[i].hitTime > TimeBetweenEnemyHits)
				{
					// Removing shifts later entries down, so the index steps back and the count is
					// reread to avoid skipping the next entry.
					enemyHits.RemoveAt(i);
					i--;
					numEnemyHits = enemyHits.Count;
				}
			}
		}
	}

	public override void StartAttacking()
	{
		isAttacking = true;

		// activate voxel blade
		for (int i = 0, c = voxelWeapons.Length; i < c; i++)
		{
			voxelWeapons[i].enabled = true;
		}

		AddChildRigidbodies();

		currentHitForce = hitForce;

		// Child collision is enabled only when the hit force is positive.
		SetChildCollision(currentHitForce > 0);
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		StopWooshSound();

		// deactivate voxel blade
		for (int i = 0, c = voxelWeapons.Length; i < c; i++)
		{
			voxelWeapons[i].enabled = false;
		}

		RemoveChildRigidbodies();

		currentHitForce = 0;

		SetChildCollision(false);
	}

	/// <summary>
	/// Same arming as StartAttacking, but isAttacking is left unchanged.
	/// </summary>
	public override void StartAttackingEnemy() // don't play fx, don't check for player, etc
	{
		for (int i = 0, c = voxelWeapons.Length; i < c; i++)
		{
			voxelWeapons[i].enabled = true;
		}

		AddChildRigidbodies();

		currentHitForce = hitForce;

		SetChildCollision(currentHitForce > 0);
	}

	void OnCollisionEnter(Collision collision)
	{
	}

	public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		// hit enemy
		if (bodyPart && HitEnemy(bodyPart.enemy))
		{
			Vector3 damageDirection;

			if (forcePlayerForwardForKnockback)
			{
				// Moves 30% of the way from the player's forward toward the inward surface
				// direction, so knockback mostly follows the player's facing.
				damageDirection = Vector3.Lerp(EntityManager.MainPlayerTransform.forward, -normal, 0.3f);
			}
			else
			{
				damageDirection = -normal;
			}

			// A raging player deals a quarter of the enemy's original health, at least 1: 200
			// gives 50, 2 gives 1; otherwise damage is random between minDamage and maxDamage.
			var damage = (playerHitting && EntityManager.MainPlayer.raging) ? Mathf.Max(1, bodyPart.enemy.originalHealth * 0.25f) : Random.Range(minDamage, maxDamage);

			if (playerHitting && bodyPart.enemy.IsKnockedDown)
			{
				damage *= damageMultiplierForDownedEnemies;
			}

			// Impact animation is scaled by a factor between 0.5 and 1: with amount 2 and
			// Random.value 0.4, 2 + (0.2 - 0.5) * 2 = 1.4.
			bodyPart.Hit(damage, hitFromPoint, point, damageDirection, knockbackForce, impactAnimationAmount + (Random.value * 0.5f - 0.5f) * impactAnimationAmount, this);

			if (playerHitting)
			{
				EntityManager.BluntWoundEffect(bodyPart.transform, point, normal);
			}
			else
			{
				if (Random.value < NonPlayerBloodChance)
				{
					EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal);
				}
			}

			// With knockdownChance 0.3, a roll of 0.25 succeeds and 0.35 fails.
			var didDamageKnockdown = Random.value - knockdownChance <= 0;

			// disable knockdown on kick if cooldown in effect
			if (bodyPart.enemy.IsDeadOrWillDie() || (isKick && CharacterManager.player.kickCooldown < 1))
			{
				didDamageKnockdown = false;
			}
			
			// Enemy.Knockdown runs only if the roll survived; its result drives the cooldown reset
			// and sound choice.
			var didKnockdown = didDamageKnockdown && bodyPart.enemy.Knockdown(damageDirection * knockbackForce, point);

			if (isKick && didKnockdown && !CheatsManager.AlwaysKOKick)
			{
				CharacterManager.player.kickCooldown = 0;
			}

			// Exactly one sound plays, in priority: knockdown, head, generic hit, then a random
			// flesh impact for surfaceType.
			if (didKnockdown && hasHitKnockdownSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitKnockdownSound, point, null, hitVolume, 50, 1, soundType: JALVIRIOSoundManager.SoundType.Effect);
			}
			else if (hasHitHeadSound && bodyPart.isHead)
			{
				JALVIRIOSoundManager.PlayOneShot(hitHeadSound, point, null, hitVolume, 50, 1, soundType: JALVIRIOSoundManager.SoundType.Effect);
			}
			else if (hasHitSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitSound, point, null, hitVolume, 50, 1, soundType: JALVIRIOSoundManager.SoundType.Effect);
			}
			else
			{
				JALVIRIOSoundManager.ImpactSound impactSound = JALVIRIOSoundManager.GetRandomImpactSound(surfaceType, JALVIRIOSoundManager.SurfaceType.Flesh);
				JALVIRIOSoundManager.PlayOneShot(impactSound.audioClip, point, null, impactSound.volume, 50, 1, soundType: JALVIRIOSoundManager.SoundType.Effect);
			}
		}

		// Runs whether or not an enemy was damaged; true is returned in every case.
		StopWooshSound();

		return true;
	}
}
