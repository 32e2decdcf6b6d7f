using UnityEngine;

/// <summary>
/// The head of an enemy. A cut to it makes a living enemy clutch its face; a cut through the brain
/// kills unless the enemy survives brain damage.
/// </summary>
public class BodyPartHead : Bodypart
{
    #region MonoBehaviour

    protected override void Awake()
    {
        isHead = true;
        base.Awake();
    }

    #endregion

    #region Methods

    public override void Cut(bool brainCut, Vector3 point, Vector3 force, WeaponBase weapon)
    {
        if (!enemy || enemy.IsDeadOrWillDie())
        {
            return;
        }

        if (brainCut && !enemy.survivesBrainDamage)
        {
            enemy.Damage(enemy.health, point, force, HittingCharacter(weapon));
        }
        else
        {
            enemy.FaceClutchReaction();
        }
    }

    #endregion
}
