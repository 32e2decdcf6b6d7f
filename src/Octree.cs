using UnityEngine;
using Rewired;


/// <summary>
/// An octree that splits up the game world into zones and assists with visiblity and raycasting checks.
/// </summary>
public class Octree : MonoBehaviour
{
    /// <summary>
    /// The size of a zone along the x and z axes.
    /// </summary>
    public const int zoneSizeXZ = 8;

    /// <summary>
    /// The size of a zone along the y axis.
    /// </summary>
    public const int zoneSizeY = 4;

    /// <summary>
    /// The x coordinate of the bottom left back corner of the octree in world space.
    /// </summary>
    static int octreeWorldPositionX;

    /// <summary>
    /// The y coordinate of the bottom left back corner of the octree in world space.
    /// </summary>
    static int octreeWorldPositionY;

    /// <summary>
    /// The z coordinate of the bottom left back corner of the octree in world space.
    /// </summary>
    static int octreeWorldPositionZ;

    ///	The number of zones along the x axis.
    public int numZonesX = 5;

    ///	The number of zones along the y axis.
    public int numZonesY = 3;

    /// The number of zones along the z axis.
    public int numZonesZ = 5;

    /// @brief The number of zones along the x axis.
    public static int NumZonesX = 5;

    /// @brief The number of zones along the y axis.
    public static int NumZonesY = 3;

    /// @brief The number of zones along the z axis.
    public static int NumZonesZ = 5;

    /// @brief The total number of zones along the z and y axes,
    /// calculated by multiplying Octree.NumZonesZ by Octree.NumZonesY.
    private static int numZonesYZ = 0;

    /// @brief The total number of zones in the levels.
    /// Calculated by multiplying Octree.NumZonesX by Octree.numZonesYZ.
    [System.NonSerialized]
    public static int numZones = 0;

    // The dimensions of a single zone.
    public static Vector3 ZoneSize = new Vector3();

    // Half of a zone's dimensions.
    public static Vector3 HalfZoneSize = new Vector3();

    /// <summary>
    /// HasSetup is static, so only the first Octree whose Setup runs fills the shared statics. Any
    /// later instance, even one with other counts, returns early and keeps those values.
    /// </summary>
    private static bool HasSetup = false;

    private static Octree _instance = null;
    public static Octree Instance
    {
        get
        {
            // The lazy lookup serves callers that run before this object's Awake has assigned
            // _instance.
            if (_instance == null)
                _instance = FindObjectOfType<Octree>();
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        Setup();
    }

    /// @brief Calculates the size of a zone and other octree variables     
    /// after being instantiated and updated in-game.
    public void Setup()
    {
        // Make sure this only happens once
        if (HasSetup)
        {
            return;
        }
        HasSetup = true;

        // Until Setup runs, numZonesYZ is 0. Every index then collapses to zoneY * NumZonesZ +
        // zoneZ, so Setup must come before any index lookup.
        numZonesYZ = numZonesY * numZonesZ;
        numZones = numZonesX * numZonesYZ;

        NumZonesX = numZonesX;
        NumZonesY = numZonesY;
        NumZonesZ = numZonesZ;

        octreeWorldPositionX = Mathf.FloorToInt(transform.position.x);
        octreeWorldPositionY = Mathf.FloorToInt(transform.position.y);
        octreeWorldPositionZ = Mathf.FloorToInt(transform.position.z);

        HalfZoneSize.x = zoneSizeXZ * 0.5f;
        HalfZoneSize.y = zoneSizeY * 0.5f;
        HalfZoneSize.z = zoneSizeXZ * 0.5f;

        ZoneSize.x = zoneSizeXZ;
        ZoneSize.y = zoneSizeY;
        ZoneSize.z = zoneSizeXZ;
    }

    /// <summary>
    /// Gets the zone index from the given zone position.
    /// </summary>
    /// <returns>The zone index.</returns>
    /// <param name="zoneX">The x coordinate of the zone.</param>
    /// <param name="zoneY">The y coordinate of the zone.</param>
    /// <param name="zoneZ">The z coordinate of the zone.</param>
    public static int ZonePositionToIndex(int zoneX, int zoneY, int zoneZ)
    {
        // The index is x-major. With 5x3x5 zones, zone (2,1,3) gives 2*15 + 1*5 + 3 = 38, and
        // valid indices run from 0 to numZones-1. Nothing is bounds-checked, so positions outside
        // the grid give out-of-range indices.
        return zoneX * numZonesYZ + zoneY * NumZonesZ + zoneZ;
    }

    /// <summary>
    /// Gets the zone index from the given world space coordinate position,
    /// using the world position of the octree to convert to octree space.
    /// The zone indicies are sorted along the x axis, the along the y then z.
    /// </summary>
    /// @param[in] worldPosition
    /// @return The zone index of the specified world space position.
    public static int WorldPositionToZoneIndex(Vector3 worldPosition)
    {
        // Return the zone index, given the world position
        // minus the start of the octree in world space.

        int zoneX = (Mathf.FloorToInt(worldPosition.x) - octreeWorldPositionX) >> 3;
        int zoneY = (Mathf.FloorToInt(worldPosition.y) - octreeWorldPositionY) >> 2;
        int zoneZ = (Mathf.FloorToInt(worldPosition.z) - octreeWorldPositionZ) >> 3;

        // The shifts above divide by zoneSizeXZ (8 = 2^3) and zoneSizeY (4 = 2^2); changing either
        // constant means changing the shifts. An arithmetic shift floors, so an offset of 19 gives
        // zone 2, and an offset of -1 gives -1, not 0.
        return ZonePositionToIndex(zoneX, zoneY, zoneZ);
    }



    /// @brief Gets the zone position from the given world space coordinate position,
    /// using the world position of the octree to convert to octree space.
    /// @param worldPosition 
    /// @return The zone position of the specified world space position.
    public static Vector3 WorldPositionToZonePosition(Vector3 worldPosition)
    {
        // This uses the same mapping as WorldPositionToZoneIndex, returned as floats. Keep the two
        // in step.
        return new Vector3(
        (Mathf.FloorToInt(worldPosition.x) - octreeWorldPositionX) >> 3,
        (Mathf.FloorToInt(worldPosition.y) - octreeWorldPositionY) >> 2,
        (Mathf.FloorToInt(worldPosition.z) - octreeWorldPositionZ) >> 3
        );
    }

    /// @brief Draws the outline of the octree in the Editor to easily define the boundaries of the
    /// octree when it is selected.
    void OnDrawGizmosSelected()
    {
        // Zone size
        Vector3 size = new Vector3(zoneSizeXZ, zoneSizeY, zoneSizeXZ);
        // DrawWireCube takes a centre while the transform marks the grid's corner, hence the
        // half-zone offset.
        Vector3 halfZoneOffset = new Vector3(zoneSizeXZ*0.5f, zoneSizeY*0.5f, zoneSizeXZ*0.5f);
        Vector3 gridIncrementZ = Vector3.forward*zoneSizeXZ;
        Vector3 gridIncrementY = Vector3.up*zoneSizeY;
        Vector3 gridIncrementX = Vector3.right*zoneSizeXZ;

        // This reads the instance counts, so inspector edits show before Setup copies them into
        // the statics.
        for (int x = 0; x < numZonesX; x++)
        {
            for (int y = 0; y < numZonesY; y++)
            {
                for (int z = 0; z < numZonesZ; z++)
                {
                    Gizmos.DrawWireCube(transform.position + halfZoneOffset + gridIncrementZ * z + gridIncrementY * y + gridIncrementX * x, size);
                }
            }
        }
    }
}
