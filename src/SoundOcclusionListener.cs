using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits beside the audio listener. Keeps the registered occlusion zones and finds each frame the
/// zone the listener is in.
/// </summary>
public class SoundOcclusionListener : MonoBehaviour
{
    private static List<SoundOcclusionZone> OcclusionZones = new List<SoundOcclusionZone>(32);

    /// <summary>
    /// The zone containing the listener, a room before a portal; null outside every zone.
    /// </summary>
    public SoundOcclusionZone CurrentSoundOcclusionZone;

    public static void AddOcclusionZone(SoundOcclusionZone zone)
    {
        if (!OcclusionZones.Contains(zone))
        {
            OcclusionZones.Add(zone);
        }
    }

    public static void RemoveOcclusionZone(SoundOcclusionZone zone)
    {
        OcclusionZones.Remove(zone);
    }

    void Update()
    {
        Vector3 position = transform.position;
        SoundOcclusionZone found = null;

        for (int i = 0; i < OcclusionZones.Count; ++i)
        {
            SoundOcclusionZone zone = OcclusionZones[i];

            // Zones destroyed without unregistering are skipped.
            if (zone == null || !zone.ZoneBounds.Contains(position))
            {
                continue;
            }

            if (!(zone is SoundOcclusionPortal))
            {
                found = zone;
                break;
            }

            if (found == null)
            {
                found = zone;
            }
        }

        CurrentSoundOcclusionZone = found;
    }
}
