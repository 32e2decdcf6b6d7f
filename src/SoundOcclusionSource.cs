using UnityEngine;

/// <summary>
/// Marks a sound emitter that occlusion zones can hold in their containedSources.
/// </summary>
public class SoundOcclusionSource : MonoBehaviour
{
}
