/*
 * Contract for something enemies can aim at: its transform, positions, attack range, faction and
 * combat state.
 */
using UnityEngine;

public interface IEnemyTarget
{
	Transform GetTransform();
	Vector3 GetTargetPosition();
	Vector3 GetTargetLookAtPosition();

	float GetTargetAttackDistance();
	float GetTargetAttackDistanceSqr();
	int GetFaction();

	bool IsActive();
	bool IsDown();
	bool InCombat();
	bool IsFightingPlayer();
}
