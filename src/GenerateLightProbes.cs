/*
 * Fills a LightProbeGroup with a regular grid of probe positions that covers the volume of the
 * scene's Octree, starting at the octree's origin. A second editor command adds the scene's
 * ambient colour to every baked probe. Both commands run from the component's context menu.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GenerateLightProbes : MonoBehaviour
{
	private LightProbeGroup thisLightProbes;
	private Octree octree;

	public float distanceBetweenProbesXZ = 4.0f;
	public float distanceBetweenProbesY = 2.0f;
	
	[ContextMenu("Create Probes")]
	void DoGenerate()
	{
		// Reuses the group on this object, or adds one, so the command can be run more than once.
		if(thisLightProbes == null)
		{
			thisLightProbes = GetComponent<LightProbeGroup>();

			if(thisLightProbes == null)
				thisLightProbes = gameObject.AddComponent<LightProbeGroup>();
		}

		if(octree == null)
			octree = FindObjectOfType<Octree>();

		// The grid starts at the octree transform and extends toward positive x, y and z only.
		Vector3 octreePosition = octree.transform.position;

		// The +1 puts probes on both edges. For example, 32 units at spacing 4 gives 8 + 1 = 9
		// probes, at offsets 0 to 32. When the span does not divide evenly, the cast truncates: 30
		// / 4 = 7.5 becomes 7 + 1 = 8 probes, and the last one sits at 28.
		int numProbesX = (int)(octree.numZonesX * Octree.zoneSizeXZ / distanceBetweenProbesXZ) + 1;
		int numProbesZ = (int)(octree.numZonesZ * Octree.zoneSizeXZ / distanceBetweenProbesXZ) + 1;
		int numProbesY = (int)(octree.numZonesY * Octree.zoneSizeY / distanceBetweenProbesY) + 1;

		int totalProbes = numProbesX * numProbesY * numProbesZ;

		Vector3[] probes = new Vector3[totalProbes];

		int probeIndex = 0;

		// With z innermost, the point at (x, y, z) lands at index (x * numProbesY + y) *
		// numProbesZ + z, so every slot is filled exactly once.
		for(int x = 0; x < numProbesX; ++x)
		{
			for(int y = 0; y < numProbesY; ++y)
			{
				for(int z = 0; z < numProbesZ; ++z)
				{
					probes[probeIndex] = new Vector3(octreePosition.x + x * distanceBetweenProbesXZ,
					                                 octreePosition.y + y * distanceBetweenProbesY,
					                                 octreePosition.z + z * distanceBetweenProbesXZ);
					
					probeIndex++;
				}
			}
		}

		thisLightProbes.probePositions = probes;
	}


	[ContextMenu("Add Ambient Light")]
	void AddAmbientLight()
	{
		if(thisLightProbes == null)
			thisLightProbes = GetComponent<LightProbeGroup>();

		if(thisLightProbes == null)
			return;

		// Works on the probes held in LightmapSettings, not on this group's positions. Each run
		// adds the ambient colour again, so running it twice doubles the added light.
		SphericalHarmonicsL2[] harmonics = LightmapSettings.lightProbes.bakedProbes;
		int numProbes = LightmapSettings.lightProbes.count;

		for(int probeIndex = 0; probeIndex < numProbes; ++probeIndex)
			harmonics[probeIndex].AddAmbientLight(RenderSettings.ambientLight);

		// Assigns the modified array back to bakedProbes so the lighting system receives the
		// change.
		LightmapSettings.lightProbes.bakedProbes = harmonics;
	}
}
