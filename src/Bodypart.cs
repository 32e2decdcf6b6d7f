using UnityEngine;

/// <summary>
/// One voxel body part of an enemy. Weapon hits and cuts on the part's VoxelObject reach the enemy
/// through it: damage and the impact animation, winces, and the reactions to losing a limb.
/// </summary>
public class Bodypart : MonoBehaviour
{
    public Enemy enemy;
    public bool isHead;

    protected VoxelObject voxelObject;

    #region MonoBehaviour

    protected virtual void Awake()
    {
        FindEnemy();
    }

    void Start()
    {
        FindEnemy();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Damages the enemy, pushing along direction with knockbackForce, and plays the impact from
    /// hitFromPoint. A dead enemy takes no more damage.
    /// </summary>
    public void Hit(float damage, Vector3 hitFromPoint, Vector3 point, Vector3 direction, float knockbackForce, float impactAnimationAmount, WeaponBase weapon)
    {
        if (!enemy || enemy.isDead)
        {
            return;
        }

        enemy.Damage(damage, point, direction * knockbackForce, HittingCharacter(weapon));
        enemy.AnimateImpact(isHead, !isHead, impactAnimationAmount, hitFromPoint, damage);
    }

    /// <summary>
    /// Bursts this part's voxels into chunks.
    /// </summary>
    public void Explode(float forceMin, float forceMax, Vector3 center, bool keepSkeleton, bool keepBrain, float sizeModifier)
    {
        FindEnemy();

        if (voxelObject)
        {
            voxelObject.ExplodeIntoChunks(forceMin, forceMax, center, keepSkeleton, keepBrain, sizeModifier, 0f);
        }
    }

    /// <summary>
    /// Called by the part's VoxelObject when a weapon cut blocks out of it: a living enemy winces.
    /// </summary>
    public virtual void Cut(bool brainCut, Vector3 point, Vector3 force, WeaponBase weapon)
    {
        if (enemy && !enemy.IsDeadOrWillDie())
        {
            enemy.Wince();
        }
    }

    /// <summary>
    /// Called by the part's VoxelObject when part, this one or one hanging from it, came off the
    /// body. Losing the head kills; losing what holds a hand is an arm cut.
    /// </summary>
    public void Severed(Transform part, Vector3 point, Vector3 force, WeaponBase weapon)
    {
        if (!enemy || enemy.IsDeadOrWillDie())
        {
            return;
        }

        Transform head = enemy.bodyPartHead ? enemy.bodyPartHead.transform : enemy.headTransform;
        if (IsAttachedBelow(head, part))
        {
            enemy.Damage(enemy.health, point, force, HittingCharacter(weapon));
            return;
        }

        if (IsAttachedBelow(enemy.handTransformLeft, part))
        {
            enemy.ArmCutReaction(true);
        }

        if (IsAttachedBelow(enemy.handTransformRight, part))
        {
            enemy.ArmCutReaction(false);
        }
    }

    /// <summary>
    /// The character behind a weapon: whoever holds it, the player for a weapon the player threw,
    /// otherwise the enemy's current target so the hit does not change it.
    /// </summary>
    protected IEnemyTarget HittingCharacter(WeaponBase weapon)
    {
        IEnemyTarget hittingCharacter = null;

        if (weapon)
        {
            hittingCharacter = weapon.characterHolding;
            if (hittingCharacter == null && weapon.wasLastHeldByPlayer)
            {
                hittingCharacter = CharacterManager.player;
            }
        }

        if (hittingCharacter == null)
        {
            hittingCharacter = enemy.Target;
        }

        return hittingCharacter;
    }

    private void FindEnemy()
    {
        if (!enemy)
        {
            enemy = GetComponentInParent<Enemy>();
        }

        if (!voxelObject)
        {
            voxelObject = GetComponent<VoxelObject>();
        }
    }

    /// <summary>
    /// Whether bone is part or hangs from it. Ragdolled voxel parts are unparented, so the walk up
    /// goes on through the parent each part had on the body.
    /// </summary>
    private static bool IsAttachedBelow(Transform bone, Transform part)
    {
        Transform current = bone;
        for (int i = 0; current && i < 64; i++)
        {
            if (current == part)
            {
                return true;
            }

            Transform next = current.parent;
            if (!next)
            {
                VoxelObject currentVoxelObject = current.GetComponent<VoxelObject>();
                if (currentVoxelObject)
                {
                    next = currentVoxelObject.ragdollParent;
                }
            }

            current = next;
        }

        return false;
    }

    #endregion
}
