/*
 * Defines a box trigger volume that registers with the static SoundOcclusionListener while enabled
 * and caches its world bounds. It holds serialized connections to other zones through chains of
 * portals, the sources inside it, and the zones it touches. FindTouchingZones fills touchingZones
 * with enabled portals whose cached bounds overlap this zone's; adding them there means
 * SoundOcclusionPortal derives from this class. OnDrawGizmosSelected draws the zone, its touching
 * zones and the portal chain of one connection chosen by debugDrawIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SoundOcclusionZone : MonoBehaviour
{
	[HideInInspector]
    public Bounds triggerBounds;
	
	protected SoundOcclusionListener soundOcclusionListener;
	public List<SoundOcclusionZoneConnection> connectedZones = new List<SoundOcclusionZoneConnection>(16);
	public List<SoundOcclusionSource> containedSources = new List<SoundOcclusionSource>(16);

	public List<SoundOcclusionZone> touchingZones = new List<SoundOcclusionZone>(16);
	public int debugDrawIndex = 0;
	
	public Bounds ZoneBounds { get { return triggerBounds; } }
	
	protected virtual void OnEnable()
	{
		// Forced to a trigger so the zone never blocks physics movement.
		GetComponent<Collider>().isTrigger = true;
		triggerBounds = GetComponent<Collider>().bounds;
		// Finds one listener in the scene, whose CurrentSoundOcclusionZone is read later.
		soundOcclusionListener = (SoundOcclusionListener) FindObjectOfType(typeof(SoundOcclusionListener));
        // Registration is static and paired with the removal in OnDisable.
        SoundOcclusionListener.AddOcclusionZone(this);
	}
	
	protected virtual void OnDisable()
	{
		SoundOcclusionListener.RemoveOcclusionZone(this);
	}

	public void UpdateBounds()
	{
		BoxCollider c = GetComponent<BoxCollider>();
		triggerBounds = c.bounds;
	}
	
	/// <summary>
	/// Center and size are in the collider's local space, and the bounds are re-read afterwards so
	/// the cache matches the new world box.
	/// </summary>
	public void UpdateBounds(Vector3 center, Vector3 size)
	{
		BoxCollider c = GetComponent<BoxCollider>();
		c.center = center;
		c.size = size;
		triggerBounds = c.bounds;
	}
	
	public void UpdateBoundsSize(Vector3 size)
	{
		BoxCollider c = GetComponent<BoxCollider>();
		c.size = size;
		triggerBounds = c.bounds;
	}

	public void UpdateSounds(SoundOcclusionPortal[] portals, float[] distances)
	{
		int numSources = containedSources.Count;
		int numConnections = connectedZones.Count;
		for (int source = 0; source < numSources; ++source)
		{
			for (int connection = 0; connection < numConnections; ++connection)
			{
			   if (connectedZones[connection].connectedZone == soundOcclusionListener.CurrentSoundOcclusionZone)
               {
				   continue;
               }
			   
			}
		}
	}
	
	public virtual void FindTouchingZones()
	{
        var portals = FindObjectsOfType<SoundOcclusionPortal> ();
		
		// Cleared first, so repeated calls rebuild the list instead of appending duplicates.
		touchingZones.Clear();
		
		for (int portalIndex = 0; portalIndex < portals.Length; ++portalIndex)
		{
            // Destroyed or disabled portals are skipped.
            if (portals[portalIndex] == null || !portals[portalIndex].enabled)
			{
				continue;
			}
			
            // Both sides use cached bounds, so a moved zone or portal needs UpdateBounds first, or
            // the overlap test uses stale boxes.
            if (triggerBounds.Intersects(portals[portalIndex].triggerBounds))
			{
				touchingZones.Add(portals[portalIndex]);
			}
		}
	}
	
	// debug method
	void OnDrawGizmosSelected()
	{
		BoxCollider c = (BoxCollider)GetComponent<Collider>();
		Gizmos.color = new Color(1f, 0.6f, 0f, 0.5f);
		// Drawing in the object's local space lets the cube follow its rotation and scale. The
		// identity reset stops the matrix leaking into later gizmos.
		Gizmos.matrix = this.transform.localToWorldMatrix;
		Gizmos.DrawCube(c.center, c.size);
		Gizmos.DrawCube(c.center, -c.size);
		Gizmos.matrix = Matrix4x4.identity;
		
		for (int i = 0; i < touchingZones.Count; ++i)
		{
			if (touchingZones[i] == null)
			{
				continue;
			}
			
            c = touchingZones[i].GetComponent<BoxCollider>();
			Gizmos.color = new Color(0.1f, 2, 1, 0.3f);
            Gizmos.matrix = touchingZones[i].transform.localToWorldMatrix;
            Gizmos.DrawCube(c.center, c.size);
			Gizmos.DrawCube(c.center, -c.size);
			Gizmos.matrix = Matrix4x4.identity;
		}
		
		Gizmos.color = Color.red;
		int numConnections = connectedZones.Count;
		if (numConnections == 0)
		{
			return;
		}
		
		// Clamping keeps an inspector-set index in range; with 3 connections, 5 becomes 2.
		debugDrawIndex = Mathf.Clamp(debugDrawIndex, 0, numConnections - 1);
		int connection = debugDrawIndex;
		if (connectedZones[connection] == null)
		{
			return;
		}
		// Draws a polyline from the start portal through each connecting portal center in list
		// order.
		Vector3 prevPortalCenter = connectedZones[connection].startPortal.GetComponent<BoxCollider>().bounds.center;
		
		int numPortals = connectedZones[connection].connectingPortals.Count;
		
		for (int i = 0; i < numPortals; ++i)
		{
	        Vector3 newPortalCenter = connectedZones[connection].connectingPortals[i].GetComponent<BoxCollider>().bounds.center;
            Gizmos.DrawLine(newPortalCenter, prevPortalCenter);
	    
    	    prevPortalCenter = newPortalCenter;
		}
	}
}

/// <summary>
/// Serializable, so connection lists are saved on the zone component and editable in the inspector.
/// The list of intermediate portals has a parallel list of distances.
/// </summary>
[Serializable]
public class SoundOcclusionZoneConnection
{
	public SoundOcclusionZone connectedZone;
	public bool directConnection;
	public float distance;
	
	public SoundOcclusionPortal startPortal;
	public SoundOcclusionPortal endPortal;
	public List<float> connectingPortalDistances = new List<float>(16);
	public List<SoundOcclusionPortal> connectingPortals = new List<SoundOcclusionPortal>(16);
}
