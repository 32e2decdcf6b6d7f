using UnityEngine;

/// <summary>
/// On the prefab of an extra object an enemy can wear: the voxel body part it goes on.
/// </summary>
public class ExtraEnemyObject : MonoBehaviour
{
    public enum BodyPart
    {
        Head,
        Torso,
        Hips,
        LeftUpperArm,
        LeftLowerArm,
        RightUpperArm,
        RightLowerArm,
        LeftUpperLeg,
        LeftLowerLeg,
        RightUpperLeg,
        RightLowerLeg
    }

    /// <summary>
    /// The names of the voxel body part objects, indexed by BodyPart.
    /// </summary>
    public static readonly string[] BodyPartNames =
    {
        "Head",
        "Torso",
        "Hips",
        "LeftUpperArm",
        "LeftLowerArm",
        "RightUpperArm",
        "RightLowerArm",
        "LeftUpperLeg",
        "LeftLowerLeg",
        "RightUpperLeg",
        "RightLowerLeg"
    };

    public BodyPart bodypart;
}
