using UnityEngine;

/// <summary>
/// An occlusion zone covering an opening between rooms; its touching zones are the rooms it joins.
/// </summary>
public class SoundOcclusionPortal : SoundOcclusionZone
{
    /// <summary>
    /// Lists the enabled zones, other than portals, whose bounds overlap this portal.
    /// </summary>
    public override void FindTouchingZones()
    {
        SoundOcclusionZone[] zones = FindObjectsOfType<SoundOcclusionZone>();

        touchingZones.Clear();

        for (int i = 0; i < zones.Length; ++i)
        {
            if (zones[i] == null || !zones[i].enabled || zones[i] is SoundOcclusionPortal)
            {
                continue;
            }

            if (triggerBounds.Intersects(zones[i].triggerBounds))
            {
                touchingZones.Add(zones[i]);
            }
        }
    }
}
