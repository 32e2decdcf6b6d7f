using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A body of voxel blocks that weapon pieces cut through: every voxel body part of an enemy and
/// every destructible. Blocks are stored flat, x outermost, then y, then z; a value above 0 is
/// solid and says what the block is made of. The object is joined to its parent at its own origin,
/// and each connected transform is joined to it at one block: a cut that leaves no solid path from
/// the origin to a join severs what hangs there, and blocks left with no path break off.
/// </summary>
public class VoxelObject : MonoBehaviour
{
    public const byte BlockEmpty = 0;
    public const byte BlockFlesh = 1;
    /// <summary>
    /// Kept by an explosion that keeps the skeleton; not cut while its enemy lives when the enemy's
    /// bones can't break while alive.
    /// </summary>
    public const byte BlockBone = 2;
    /// <summary>
    /// Kept by an explosion that keeps the brain; cutting it kills an enemy that does not survive
    /// brain damage.
    /// </summary>
    public const byte BlockBrain = 3;
    /// <summary>
    /// Only pieces that can cut hair remove it, and cutting hair alone is not a hit.
    /// </summary>
    public const byte BlockHair = 4;

    /// <summary>
    /// In blocks: the solid blocks this close to a join point hold it on.
    /// </summary>
    private const float JoinRadius = 1.5f;
    private const float JoinRadiusSqr = JoinRadius * JoinRadius;
    /// <summary>
    /// In blocks: the edge of an exploded chunk at size modifier 1.
    /// </summary>
    private const int ChunkSize = 2;
    private const float ChunkLifeTime = 10f;
    private const float MinSweepSqr = 0.000001f;

    private const int SweepPointLine = 0;
    private const int SweepNearPlane = 1;
    private const int SweepPlane = 2;

    /// <summary>
    /// A part hanging from this voxel object, and the block it is joined at.
    /// </summary>
    [System.Serializable]
    public class ConnectedTransform
    {
        public Transform transform;
        public VoxelObject voxelObject;
        public int x = -1;
        public int y = -1;
        public int z = -1;
        [System.NonSerialized]
        public bool severed;

        /// <summary>
        /// Joins the part at the solid block of voxelObject nearest to the part's origin.
        /// </summary>
        public void Setup()
        {
            if (!voxelObject || !transform)
            {
                return;
            }

            voxelObject.EnsureBlocks();

            int bx, by, bz;
            if (voxelObject.NearestSolidBlock(voxelObject.transform.InverseTransformPoint(transform.position), out bx, out by, out bz))
            {
                x = bx;
                y = by;
                z = bz;
            }
        }
    }

    public int width;
    public int height;
    public int depth;
    public byte[] blocks;
    public float blockSize = 0.05f;
    /// <summary>
    /// Local position of the outer corner of block (0, 0, 0).
    /// </summary>
    public Vector3 blockOffset;

    public ConnectedTransform[] connectedTransforms = new ConnectedTransform[0];

    /// <summary>
    /// Where the ragdoll puts this part back when it stops ragdolling.
    /// </summary>
    public Transform ragdollParent;
    public Vector3 ragdollParentLocalPos;

    [System.NonSerialized]
    public Bodypart bodyPart;
    [System.NonSerialized]
    public bool isConnected = true;
    [System.NonSerialized]
    public List<Enemy.ExtraObject> extraObjects;
    [System.NonSerialized]
    public List<GameObject> extraObjectInstances;

    private bool initialised;
    private int rootX = -1, rootY = -1, rootZ = -1;
    // Solid blocks removed since the joins were last checked.
    private int blocksRemoved;

    private Coroutine ignoreOthersCoroutine;
    private int layerBeforeIgnoringOthers;

    // The sweep of the weapon piece being handled.
    private int sweepTest;
    private Vector3 sweepStart;
    private Vector3 sweepEnd;
    private float sweepDistanceSqr;
    private float sweepTolerance;
    private Vector3[] sweepPoints;
    private Plane slicePlane;
    private bool hasSlicePlane;
    private static Vector3[] swingPlaneNormals = new Vector3[6];
    private static Vector3[] swingPlanePoints = new Vector3[6];

    public int heightTimesDepth
    {
        get
        {
            return height * depth;
        }
    }

    #region MonoBehaviour

    void Awake()
    {
        bodyPart = GetComponent<Bodypart>();

        if (!ragdollParent && transform.parent)
        {
            ragdollParent = transform.parent;
            ragdollParentLocalPos = transform.localPosition;
        }
    }

    void Start()
    {
        Initialise();
        SpawnExtraObjects();
    }

    #endregion

    #region Blocks

    public Vector3 BlockToWorldPosition(int x, int y, int z)
    {
        return transform.TransformPoint(BlockToLocalPosition(x, y, z));
    }

    public void SetBlock(int x, int y, int z, byte value)
    {
        if (x < 0 || y < 0 || z < 0 || x >= width || y >= height || z >= depth)
        {
            return;
        }

        EnsureBlocks();

        int index = (x * heightTimesDepth) + (y * depth) + z;
        if (blocks[index] > 0 && value == 0)
        {
            blocksRemoved++;
        }

        blocks[index] = value;
    }

    /// <summary>
    /// Cuts away the blocks on the side the plane's normal points to.
    /// </summary>
    public void SliceByPlane(Vector3 normal, Vector3 point)
    {
        Initialise();
        SetupConnections();

        VoxelSlicePlane.SliceVoxelObject(this, new Plane(normal, point));

        UpdateConnections(point, Vector3.zero, null);
    }

    /// <summary>
    /// Cuts away, in one pass, the blocks that every plane faces: together the planes enclose the
    /// piece removed.
    /// </summary>
    public void SliceByPlane(VoxelSlicePlane[] slicePlanes)
    {
        Initialise();
        SetupConnections();

        if (slicePlanes == null || slicePlanes.Length == 0)
        {
            return;
        }

        List<Plane> planes = new List<Plane>(slicePlanes.Length);
        Vector3 center = Vector3.zero;
        for (int i = 0; i < slicePlanes.Length; i++)
        {
            if (slicePlanes[i])
            {
                planes.Add(new Plane(slicePlanes[i].transform.up, slicePlanes[i].transform.position));
                center += slicePlanes[i].transform.position;
            }
        }

        int numPlanes = planes.Count;
        if (numPlanes == 0)
        {
            return;
        }

        center /= numPlanes;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int z = 0; z < depth; z++)
                {
                    if (blocks[(x * heightTimesDepth) + (y * depth) + z] == 0)
                    {
                        continue;
                    }

                    Vector3 blockPosition = BlockToWorldPosition(x, y, z);
                    bool facedByAll = true;
                    for (int i = 0; i < numPlanes; i++)
                    {
                        if (!planes[i].GetSide(blockPosition))
                        {
                            facedByAll = false;
                            break;
                        }
                    }

                    if (facedByAll)
                    {
                        SetBlock(x, y, z, BlockEmpty);
                    }
                }
            }
        }

        UpdateConnections(center, Vector3.zero, null);
    }

    #endregion

    #region Weapon hits

    /// <summary>
    /// Removes the blocks the piece's sweep passed through since its previous pose and reports the
    /// hit: to the piece's weapon (which damages the enemy through the body part), to the body part
    /// (reactions to the cut) and to the ragdoll (parts whose join was cut through).
    /// </summary>
    public void WeaponHit(VoxelWeapon piece)
    {
        if (!piece)
        {
            return;
        }

        Initialise();
        SetupConnections();

        if (blocks.Length == 0)
        {
            return;
        }

        Enemy enemy = bodyPart ? bodyPart.enemy : null;
        bool enemyAlive = enemy && !enemy.IsDeadOrWillDie();
        bool keepBones = enemyAlive && enemy.bonesCantBreakWhileAlive;
        bool cutHair = piece.CanCutHair;

        Vector3 previousPosition = piece.PreviousPosition;
        Vector3 currentPosition = piece.CurrentPosition;

        int minX, minY, minZ, maxX, maxY, maxZ;
        SetupSweep(piece, previousPosition, currentPosition, out minX, out minY, out minZ, out maxX, out maxY, out maxZ);

        Matrix4x4 localToWorld = transform.localToWorldMatrix;
        int touched = 0;
        int cut = 0;
        bool brainCut = false;
        Vector3 point = previousPosition;
        Vector3 farPoint = previousPosition;
        float nearestSqr = float.MaxValue;
        float farthestSqr = -1f;

        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    byte block = blocks[index];
                    if (block == BlockEmpty || (block == BlockHair && !cutHair))
                    {
                        continue;
                    }

                    Vector3 blockPosition = localToWorld.MultiplyPoint3x4(BlockToLocalPosition(x, y, z));
                    if (!InSweep(blockPosition))
                    {
                        continue;
                    }

                    if (block != BlockHair)
                    {
                        // The entry point is the block nearest to where the piece came from, the far
                        // point the one farthest along.
                        touched++;
                        float distanceSqr = (blockPosition - previousPosition).sqrMagnitude;
                        if (distanceSqr < nearestSqr)
                        {
                            nearestSqr = distanceSqr;
                            point = blockPosition;
                        }
                        if (distanceSqr > farthestSqr)
                        {
                            farthestSqr = distanceSqr;
                            farPoint = blockPosition;
                        }
                    }

                    if (block == BlockBone && keepBones)
                    {
                        continue;
                    }

                    if (block == BlockBrain)
                    {
                        brainCut = true;
                    }

                    if (block != BlockHair)
                    {
                        cut++;
                    }

                    blocks[index] = BlockEmpty;
                    blocksRemoved++;
                }
            }
        }

        if (touched == 0)
        {
            // Hair alone was cut, or the sweep passed through empty space: nothing was hit.
            UpdateConnections(previousPosition, Vector3.zero, null);
            return;
        }

        Vector3 swing = currentPosition - previousPosition;
        if (swing.sqrMagnitude < MinSweepSqr)
        {
            swing = point - previousPosition;
            if (swing.sqrMagnitude < MinSweepSqr)
            {
                swing = piece.CurrentForward;
            }
        }

        Vector3 direction = swing.normalized;
        float hitForce = piece.HitForce;
        if (enemy && enemy.isDead)
        {
            hitForce *= piece.HitForceDeadMod;
        }

        Vector3 force = direction * hitForce;

        WeaponBase weapon = piece.parentWeapon;
        if (weapon)
        {
            bool playerHitting = weapon.heldByPlayer || (weapon.thrown && weapon.wasLastHeldByPlayer);
            // The normal faces back the way the piece came, so -normal is the way the hit pushes.
            if (weapon.Hit(bodyPart, point, farPoint, -direction, previousPosition, playerHitting))
            {
                weapon.HitSomething();
            }
        }

        if (cut > 0 && bodyPart)
        {
            bodyPart.Cut(brainCut, point, force, weapon);
        }

        UpdateConnections(point, force, weapon);

        Rigidbody body = GetComponent<Rigidbody>();
        if (body && !body.isKinematic)
        {
            body.AddForceAtPosition(force, point);
        }
    }

    /// <summary>
    /// Point-line pieces sweep a sphere of damageRadius from the previous to the current position.
    /// Near-plane pieces sweep a rod of damageHeight up from the position, damageRadius thick,
    /// covering the quad of TriangleTestPoints. Other pieces are blades: the box bounded by
    /// SwingPlanes, and the thin cut along the slice plane through SlicePlanePoints between the
    /// previous and current positions. A block is in the sweep when its centre is; each volume is
    /// at least half a block thick so a sweep never slips between block centres.
    /// </summary>
    private void SetupSweep(VoxelWeapon piece, Vector3 previousPosition, Vector3 currentPosition, out int minX, out int minY, out int minZ, out int maxX, out int maxY, out int maxZ)
    {
        Vector3 scale = transform.lossyScale;
        float worldBlockSize = blockSize * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
        float halfBlock = worldBlockSize * 0.5f;

        sweepStart = previousPosition;
        sweepEnd = currentPosition;
        sweepDistanceSqr = (currentPosition - previousPosition).sqrMagnitude;

        Vector3 boundsMin = Vector3.Min(previousPosition, currentPosition);
        Vector3 boundsMax = Vector3.Max(previousPosition, currentPosition);
        float extent;

        if (piece.usePointLineTest)
        {
            sweepTest = SweepPointLine;
            sweepTolerance = Mathf.Max(piece.damageRadius, halfBlock);
            extent = sweepTolerance;
        }
        else if (piece.useNearPlaneTest)
        {
            sweepTest = SweepNearPlane;
            sweepPoints = piece.TriangleTestPoints();
            sweepTolerance = Mathf.Max(piece.damageRadius * 0.5f, halfBlock);
            for (int i = 0; i < sweepPoints.Length; i++)
            {
                boundsMin = Vector3.Min(boundsMin, sweepPoints[i]);
                boundsMax = Vector3.Max(boundsMax, sweepPoints[i]);
            }
            extent = sweepTolerance;
        }
        else
        {
            sweepTest = SweepPlane;
            piece.SwingPlanes(ref swingPlaneNormals, ref swingPlanePoints);
            sweepPoints = piece.SlicePlanePoints();
            Vector3 sliceNormal = Vector3.Cross(sweepPoints[1] - sweepPoints[0], sweepPoints[2] - sweepPoints[0]);
            hasSlicePlane = sliceNormal.sqrMagnitude > MinSweepSqr && sweepDistanceSqr > MinSweepSqr;
            if (hasSlicePlane)
            {
                slicePlane = new Plane(sweepPoints[0], sweepPoints[1], sweepPoints[2]);
            }
            sweepTolerance = halfBlock;
            for (int i = 0; i < sweepPoints.Length; i++)
            {
                boundsMin = Vector3.Min(boundsMin, sweepPoints[i]);
                boundsMax = Vector3.Max(boundsMax, sweepPoints[i]);
            }
            extent = (piece.damageWidth + piece.damageHeight) * 0.5f + halfBlock;
        }

        Vector3 extents = new Vector3(extent, extent, extent);
        WorldBoundsToBlockRange(boundsMin - extents, boundsMax + extents, out minX, out minY, out minZ, out maxX, out maxY, out maxZ);
    }

    private bool InSweep(Vector3 position)
    {
        if (sweepTest == SweepPointLine)
        {
            return SqrDistanceToSegment(position, sweepStart, sweepEnd) <= sweepTolerance * sweepTolerance;
        }

        if (sweepTest == SweepNearPlane)
        {
            // Points 0 and 1 are the previous base and tip, 2 and 3 the current base and tip.
            float toleranceSqr = sweepTolerance * sweepTolerance;
            return SqrDistanceToTriangle(position, sweepPoints[0], sweepPoints[1], sweepPoints[2]) <= toleranceSqr ||
                   SqrDistanceToTriangle(position, sweepPoints[1], sweepPoints[3], sweepPoints[2]) <= toleranceSqr;
        }

        bool inSwingBox = true;
        for (int i = 0; i < 6; i++)
        {
            if (Vector3.Dot(swingPlaneNormals[i], position - swingPlanePoints[i]) < -sweepTolerance)
            {
                inSwingBox = false;
                break;
            }
        }

        if (inSwingBox)
        {
            return true;
        }

        if (!hasSlicePlane || Mathf.Abs(slicePlane.GetDistanceToPoint(position)) > sweepTolerance)
        {
            return false;
        }

        // Along the slice plane the cut spans the blade's height and the path from the previous
        // to the current position.
        if (Vector3.Dot(swingPlaneNormals[4], position - swingPlanePoints[4]) < -sweepTolerance ||
            Vector3.Dot(swingPlaneNormals[5], position - swingPlanePoints[5]) < -sweepTolerance)
        {
            return false;
        }

        float along = Vector3.Dot(position - sweepStart, sweepEnd - sweepStart);
        float margin = sweepTolerance * Mathf.Sqrt(sweepDistanceSqr);
        return along >= -margin && along <= sweepDistanceSqr + margin;
    }

    private static float SqrDistanceToSegment(Vector3 position, Vector3 start, Vector3 end)
    {
        float segmentSqr = (end - start).sqrMagnitude;
        float distanceSqr;
        if (segmentSqr > MinSweepSqr && JALVIRIOMath.DistancePointLineSqr(position.x, position.y, position.z, start, end, segmentSqr, out distanceSqr))
        {
            return distanceSqr;
        }

        // Beyond either end the nearest point is that end.
        return Mathf.Min((position - start).sqrMagnitude, (position - end).sqrMagnitude);
    }

    private static float SqrDistanceToTriangle(Vector3 position, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 normal = Vector3.Cross(b - a, c - a);
        float normalSqr = normal.sqrMagnitude;
        if (normalSqr > MinSweepSqr * MinSweepSqr)
        {
            float height = Vector3.Dot(position - a, normal);
            Vector3 projected = position - normal * (height / normalSqr);
            if (Vector3.Dot(Vector3.Cross(b - a, projected - a), normal) >= 0f &&
                Vector3.Dot(Vector3.Cross(c - b, projected - b), normal) >= 0f &&
                Vector3.Dot(Vector3.Cross(a - c, projected - c), normal) >= 0f)
            {
                return height * height / normalSqr;
            }
        }

        // Outside the triangle, or a triangle with no area: the nearest point is on an edge.
        return Mathf.Min(SqrDistanceToSegment(position, a, b), SqrDistanceToSegment(position, b, c), SqrDistanceToSegment(position, c, a));
    }

    #endregion

    #region Joins

    /// <summary>
    /// Checks the joins after blocks were removed. Parts whose join block has no solid path left
    /// to this object's origin are severed, blocks with no path break off as one chunk, and a
    /// hanging object with nothing left at its origin comes off itself.
    /// </summary>
    private void UpdateConnections(Vector3 point, Vector3 force, WeaponBase weapon)
    {
        if (blocksRemoved == 0)
        {
            return;
        }

        blocksRemoved = 0;

        int numBlocks = blocks.Length;
        bool[] reached = new bool[numBlocks];
        Stack<int> open = new Stack<int>();

        if (SeedJoin(rootX, rootY, rootZ, reached, open) == 0)
        {
            bool empty = !HasSolidBlocks();
            if (empty)
            {
                DisableColliders();
                SeverConnections(reached, point, force, weapon);
            }

            if (isConnected && HangsFromVoxelObject())
            {
                Disconnect(transform, point, force, weapon);
            }

            return;
        }

        int heightDepth = heightTimesDepth;
        while (open.Count > 0)
        {
            int index = open.Pop();
            int x = index / heightDepth;
            int y = (index / depth) % height;
            int z = index % depth;

            if (x > 0) Reach(index - heightDepth, reached, open);
            if (x < width - 1) Reach(index + heightDepth, reached, open);
            if (y > 0) Reach(index - depth, reached, open);
            if (y < height - 1) Reach(index + depth, reached, open);
            if (z > 0) Reach(index - 1, reached, open);
            if (z < depth - 1) Reach(index + 1, reached, open);
        }

        SeverConnections(reached, point, force, weapon);

        List<int> loose = null;
        for (int i = 0; i < numBlocks; i++)
        {
            if (blocks[i] > 0 && !reached[i])
            {
                if (loose == null)
                {
                    loose = new List<int>();
                }
                loose.Add(i);
            }
        }

        if (loose != null)
        {
            SpawnChunk(loose, force);
            for (int i = 0; i < loose.Count; i++)
            {
                blocks[loose[i]] = BlockEmpty;
            }
        }
    }

    private void Reach(int index, bool[] reached, Stack<int> open)
    {
        if (!reached[index] && blocks[index] > 0)
        {
            reached[index] = true;
            open.Push(index);
        }
    }

    /// <summary>
    /// Marks the solid blocks around a join block as reached, returning how many there are.
    /// </summary>
    private int SeedJoin(int jx, int jy, int jz, bool[] reached, Stack<int> open)
    {
        if (jx < 0)
        {
            return 0;
        }

        int count = 0;
        int r = Mathf.CeilToInt(JoinRadius);
        for (int x = Mathf.Max(0, jx - r); x <= Mathf.Min(width - 1, jx + r); x++)
        {
            for (int y = Mathf.Max(0, jy - r); y <= Mathf.Min(height - 1, jy + r); y++)
            {
                for (int z = Mathf.Max(0, jz - r); z <= Mathf.Min(depth - 1, jz + r); z++)
                {
                    int dx = x - jx, dy = y - jy, dz = z - jz;
                    if (dx * dx + dy * dy + dz * dz > JoinRadiusSqr)
                    {
                        continue;
                    }

                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0)
                    {
                        count++;
                        if (reached != null && !reached[index])
                        {
                            reached[index] = true;
                            open.Push(index);
                        }
                    }
                }
            }
        }

        return count;
    }

    private bool JoinReached(ConnectedTransform connection, bool[] reached)
    {
        int r = Mathf.CeilToInt(JoinRadius);
        for (int x = Mathf.Max(0, connection.x - r); x <= Mathf.Min(width - 1, connection.x + r); x++)
        {
            for (int y = Mathf.Max(0, connection.y - r); y <= Mathf.Min(height - 1, connection.y + r); y++)
            {
                for (int z = Mathf.Max(0, connection.z - r); z <= Mathf.Min(depth - 1, connection.z + r); z++)
                {
                    int dx = x - connection.x, dy = y - connection.y, dz = z - connection.z;
                    if (dx * dx + dy * dy + dz * dz <= JoinRadiusSqr && reached[(x * heightTimesDepth) + (y * depth) + z])
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void SeverConnections(bool[] reached, Vector3 point, Vector3 force, WeaponBase weapon)
    {
        for (int i = 0; i < connectedTransforms.Length; i++)
        {
            ConnectedTransform connection = connectedTransforms[i];
            if (connection == null || connection.severed || !connection.transform || connection.x < 0)
            {
                continue;
            }

            if (!JoinReached(connection, reached))
            {
                connection.severed = true;
                Disconnect(connection.transform, point, force, weapon);
            }
        }
    }

    /// <summary>
    /// Takes a part off the body: through the enemy's ragdoll when it has one, otherwise by
    /// unparenting it with physics of its own.
    /// </summary>
    private void Disconnect(Transform part, Vector3 point, Vector3 force, WeaponBase weapon)
    {
        VoxelObject[] partVoxelObjects = part.GetComponentsInChildren<VoxelObject>();
        for (int i = 0; i < partVoxelObjects.Length; i++)
        {
            partVoxelObjects[i].isConnected = false;
        }

        Ragdoll ragdoll = bodyPart && bodyPart.enemy ? bodyPart.enemy.GetComponent<Ragdoll>() : null;
        Rigidbody body = ragdoll ? ragdoll.SeverRagdollFromPoint(part) : null;

        if (!body)
        {
            // Not a ragdoll bone, or cut off the ragdoll before: it comes away on its own.
            part.SetParent(null);

            VoxelObject partVoxelObject = part.GetComponent<VoxelObject>();
            if (partVoxelObject)
            {
                partVoxelObject.AddPhysics();
            }

            body = part.GetComponent<Rigidbody>();
            if (!body)
            {
                body = part.gameObject.AddComponent<Rigidbody>();
            }
        }

        if (force.sqrMagnitude > 0f)
        {
            body.AddForceAtPosition(force, point);
        }

        if (bodyPart)
        {
            bodyPart.Severed(part, point, force, weapon);
        }
    }

    private bool HangsFromVoxelObject()
    {
        return ragdollParent && ragdollParent.GetComponentInParent<VoxelObject>();
    }

    #endregion

    #region Physics

    /// <summary>
    /// Makes this object a physics body of its own: a collider round its blocks if it has none, and
    /// a moving Rigidbody.
    /// </summary>
    public void AddPhysics()
    {
        Initialise();

        if (!GetComponent<Collider>())
        {
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            Vector3 center, size;
            if (SolidBounds(out center, out size))
            {
                box.center = center;
                box.size = size;
            }
        }

        Rigidbody body = GetComponent<Rigidbody>();
        if (!body)
        {
            body = gameObject.AddComponent<Rigidbody>();
        }

        body.isKinematic = false;
        body.useGravity = true;

        if (gameObject.layer == LayerManager.VoxelObjectAnimatingLayer)
        {
            gameObject.layer = LayerManager.VoxelObjectLayer;
        }
    }

    /// <summary>
    /// Moves this object to the layer that ignores other voxel objects for the given time, then
    /// back to its layer unless something else moved it meanwhile.
    /// </summary>
    public void IgnoreOthers(float seconds)
    {
        int ignoreLayer = LayerManager.VoxelObjectIgnoreOthersLayer;
        if (ignoreLayer < 0 || !isActiveAndEnabled)
        {
            return;
        }

        if (ignoreOthersCoroutine != null)
        {
            StopCoroutine(ignoreOthersCoroutine);
        }
        else
        {
            layerBeforeIgnoringOthers = gameObject.layer;
        }

        gameObject.layer = ignoreLayer;
        ignoreOthersCoroutine = StartCoroutine(StopIgnoringOthers(seconds));
    }

    private IEnumerator StopIgnoringOthers(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (gameObject.layer == LayerManager.VoxelObjectIgnoreOthersLayer)
        {
            gameObject.layer = layerBeforeIgnoringOthers;
        }

        ignoreOthersCoroutine = null;
    }

    /// <summary>
    /// Breaks the object into chunks flying away from center with a force between forceMin and
    /// forceMax. Bone stays when keepSkeleton is set, brain when keepBrain is, and keepAmount (0 to
    /// 1) is the share of the other blocks that stays: those farthest from center. sizeModifier
    /// scales the chunks. Extra objects worn on it come off.
    /// </summary>
    public void ExplodeIntoChunks(float forceMin, float forceMax, Vector3 center, bool keepSkeleton, bool keepBrain, float sizeModifier, float keepAmount)
    {
        Initialise();

        List<int> candidates = new List<int>();
        List<float> distances = new List<float>();
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int z = 0; z < depth; z++)
                {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    byte block = blocks[index];
                    if (block == BlockEmpty || (keepSkeleton && block == BlockBone) || (keepBrain && block == BlockBrain))
                    {
                        continue;
                    }

                    candidates.Add(index);
                    distances.Add((BlockToWorldPosition(x, y, z) - center).sqrMagnitude);
                }
            }
        }

        SeparateExtraObjects();

        int numCandidates = candidates.Count;
        if (numCandidates == 0)
        {
            return;
        }

        int keep = Mathf.Clamp(Mathf.RoundToInt(numCandidates * Mathf.Clamp01(keepAmount)), 0, numCandidates);
        if (keep > 0)
        {
            // Farthest first, so the blocks kept are the ones the blast reaches last.
            int[] order = candidates.ToArray();
            float[] keys = distances.ToArray();
            System.Array.Sort(keys, order);
            System.Array.Reverse(order);
            candidates = new List<int>(order);
            candidates.RemoveRange(0, keep);
        }

        int chunkEdge = Mathf.Max(1, Mathf.RoundToInt(ChunkSize * sizeModifier));
        Dictionary<int, List<int>> chunks = new Dictionary<int, List<int>>();
        int chunksY = (height + chunkEdge - 1) / chunkEdge;
        int chunksZ = (depth + chunkEdge - 1) / chunkEdge;
        for (int i = 0; i < candidates.Count; i++)
        {
            int index = candidates[i];
            int x = index / heightTimesDepth;
            int y = (index / depth) % height;
            int z = index % depth;
            int chunkKey = ((x / chunkEdge) * chunksY + (y / chunkEdge)) * chunksZ + (z / chunkEdge);

            List<int> chunk;
            if (!chunks.TryGetValue(chunkKey, out chunk))
            {
                chunk = new List<int>();
                chunks.Add(chunkKey, chunk);
            }
            chunk.Add(index);
        }

        foreach (List<int> chunk in chunks.Values)
        {
            Vector3 chunkPosition = transform.TransformPoint(IndicesCenter(chunk));
            Vector3 direction = chunkPosition - center;
            direction = direction.sqrMagnitude > MinSweepSqr ? direction.normalized : Random.onUnitSphere;

            SpawnChunk(chunk, direction * Random.Range(forceMin, forceMax));

            for (int i = 0; i < chunk.Count; i++)
            {
                blocks[chunk[i]] = BlockEmpty;
            }
        }

        // An explosion breaks no joins by itself: every part of a body explodes on its own.
        blocksRemoved = 0;

        if (!HasSolidBlocks())
        {
            DisableColliders();
        }
    }

    /// <summary>
    /// Lets the extra objects worn on this part fall away with physics of their own.
    /// </summary>
    public void SeparateExtraObjects()
    {
        if (extraObjectInstances == null)
        {
            return;
        }

        for (int i = 0; i < extraObjectInstances.Count; i++)
        {
            GameObject extraObject = extraObjectInstances[i];
            if (!extraObject || extraObject.transform.parent != transform)
            {
                continue;
            }

            extraObject.transform.SetParent(null);

            VoxelObject extraVoxelObject = extraObject.GetComponent<VoxelObject>();
            if (extraVoxelObject)
            {
                extraVoxelObject.isConnected = false;
                extraVoxelObject.AddPhysics();
            }
            else if (!extraObject.GetComponent<Rigidbody>())
            {
                extraObject.AddComponent<Rigidbody>();
            }
        }
    }

    /// <summary>
    /// Makes one flying chunk out of the given blocks; the caller empties them.
    /// </summary>
    private void SpawnChunk(List<int> indices, Vector3 force)
    {
        int minX = int.MaxValue, minY = int.MaxValue, minZ = int.MaxValue;
        int maxX = int.MinValue, maxY = int.MinValue, maxZ = int.MinValue;
        for (int i = 0; i < indices.Count; i++)
        {
            int index = indices[i];
            int x = index / heightTimesDepth;
            int y = (index / depth) % height;
            int z = index % depth;
            minX = Mathf.Min(minX, x); minY = Mathf.Min(minY, y); minZ = Mathf.Min(minZ, z);
            maxX = Mathf.Max(maxX, x); maxY = Mathf.Max(maxY, y); maxZ = Mathf.Max(maxZ, z);
        }

        Vector3 localMin = BlockToLocalPosition(minX, minY, minZ);
        Vector3 localMax = BlockToLocalPosition(maxX, maxY, maxZ);

        GameObject chunk = new GameObject(name + " Chunk");
        chunk.layer = gameObject.layer;
        Transform chunkTransform = chunk.transform;
        chunkTransform.position = transform.TransformPoint((localMin + localMax) * 0.5f);
        chunkTransform.rotation = transform.rotation;
        chunkTransform.localScale = transform.lossyScale;

        BoxCollider box = chunk.AddComponent<BoxCollider>();
        box.size = localMax - localMin + new Vector3(blockSize, blockSize, blockSize);

        Rigidbody body = chunk.AddComponent<Rigidbody>();
        if (force.sqrMagnitude > 0f)
        {
            body.AddForce(force);
        }

        Destroy(chunk, ChunkLifeTime);
    }

    private void DisableColliders()
    {
        Collider[] colliders = GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    #endregion

    #region Setup

    private void Initialise()
    {
        if (initialised)
        {
            return;
        }

        initialised = true;

        if (!bodyPart)
        {
            bodyPart = GetComponent<Bodypart>();
        }

        if (!ragdollParent && transform.parent)
        {
            ragdollParent = transform.parent;
            ragdollParentLocalPos = transform.localPosition;
        }

        EnsureBlocks();

        // The object hangs from its parent at its own origin.
        NearestSolidBlock(Vector3.zero, out rootX, out rootY, out rootZ);

        SetupConnections();
    }

    /// <summary>
    /// Finds the join block of every connection that has none yet, before any cut changes the
    /// blocks.
    /// </summary>
    private void SetupConnections()
    {
        if (connectedTransforms == null)
        {
            connectedTransforms = new ConnectedTransform[0];
        }

        for (int i = 0; i < connectedTransforms.Length; i++)
        {
            if (connectedTransforms[i] != null && connectedTransforms[i].x < 0)
            {
                connectedTransforms[i].voxelObject = this;
                connectedTransforms[i].Setup();
            }
        }
    }

    /// <summary>
    /// An object given a size but no block data is a solid box of flesh.
    /// </summary>
    private void EnsureBlocks()
    {
        int numBlocks = Mathf.Max(0, width * height * depth);
        if (blocks == null || blocks.Length != numBlocks)
        {
            blocks = new byte[numBlocks];
            for (int i = 0; i < numBlocks; i++)
            {
                blocks[i] = BlockFlesh;
            }
        }
    }

    /// <summary>
    /// Spawns the extra objects Enemy chose for this part, worn at the part's origin.
    /// </summary>
    private void SpawnExtraObjects()
    {
        if (extraObjects == null || extraObjects.Count == 0 || extraObjectInstances != null)
        {
            return;
        }

        extraObjectInstances = new List<GameObject>(extraObjects.Count);
        for (int i = 0; i < extraObjects.Count; i++)
        {
            Object asset = extraObjects[i].extraEnemyObject;
            Component prefabComponent = asset as Component;
            GameObject prefab = prefabComponent ? prefabComponent.gameObject : asset as GameObject;
            if (!prefab)
            {
                continue;
            }

            GameObject extraObject = (GameObject)Instantiate(prefab);
            extraObject.transform.SetParent(transform, false);
            extraObject.layer = gameObject.layer;
            extraObjectInstances.Add(extraObject);
        }
    }

    #endregion

    #region Helpers

    private Vector3 BlockToLocalPosition(int x, int y, int z)
    {
        return new Vector3(blockOffset.x + (x + 0.5f) * blockSize, blockOffset.y + (y + 0.5f) * blockSize, blockOffset.z + (z + 0.5f) * blockSize);
    }

    private Vector3 IndicesCenter(List<int> indices)
    {
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < indices.Count; i++)
        {
            int index = indices[i];
            sum += BlockToLocalPosition(index / heightTimesDepth, (index / depth) % height, index % depth);
        }

        return sum / indices.Count;
    }

    private bool NearestSolidBlock(Vector3 localPosition, out int bx, out int by, out int bz)
    {
        bx = by = bz = -1;
        float nearestSqr = float.MaxValue;
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                for (int z = 0; z < depth; z++)
                {
                    if (blocks[(x * heightTimesDepth) + (y * depth) + z] == 0)
                    {
                        continue;
                    }

                    float distanceSqr = (BlockToLocalPosition(x, y, z) - localPosition).sqrMagnitude;
                    if (distanceSqr < nearestSqr)
                    {
                        nearestSqr = distanceSqr;
                        bx = x;
                        by = y;
                        bz = z;
                    }
                }
            }
        }

        return bx >= 0;
    }

    private bool HasSolidBlocks()
    {
        for (int i = 0; i < blocks.Length; i++)
        {
            if (blocks[i] > 0)
            {
                return true;
            }
        }

        return false;
    }

    private bool SolidBounds(out Vector3 center, out Vector3 size)
    {
        List<int> solid = new List<int>();
        for (int i = 0; i < blocks.Length; i++)
        {
            if (blocks[i] > 0)
            {
                solid.Add(i);
            }
        }

        center = Vector3.zero;
        size = Vector3.zero;
        if (solid.Count == 0)
        {
            return false;
        }

        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < solid.Count; i++)
        {
            int index = solid[i];
            Vector3 position = BlockToLocalPosition(index / heightTimesDepth, (index / depth) % height, index % depth);
            min = Vector3.Min(min, position);
            max = Vector3.Max(max, position);
        }

        center = (min + max) * 0.5f;
        size = max - min + new Vector3(blockSize, blockSize, blockSize);
        return true;
    }

    private void WorldBoundsToBlockRange(Vector3 worldMin, Vector3 worldMax, out int minX, out int minY, out int minZ, out int maxX, out int maxY, out int maxZ)
    {
        Vector3 localMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 localMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i & 1) == 0 ? worldMin.x : worldMax.x, (i & 2) == 0 ? worldMin.y : worldMax.y, (i & 4) == 0 ? worldMin.z : worldMax.z);
            Vector3 local = transform.InverseTransformPoint(corner);
            localMin = Vector3.Min(localMin, local);
            localMax = Vector3.Max(localMax, local);
        }

        float blockSizeRecip = 1f / blockSize;
        minX = Mathf.Max(0, Mathf.FloorToInt((localMin.x - blockOffset.x) * blockSizeRecip));
        minY = Mathf.Max(0, Mathf.FloorToInt((localMin.y - blockOffset.y) * blockSizeRecip));
        minZ = Mathf.Max(0, Mathf.FloorToInt((localMin.z - blockOffset.z) * blockSizeRecip));
        maxX = Mathf.Min(width - 1, Mathf.FloorToInt((localMax.x - blockOffset.x) * blockSizeRecip));
        maxY = Mathf.Min(height - 1, Mathf.FloorToInt((localMax.y - blockOffset.y) * blockSizeRecip));
        maxZ = Mathf.Min(depth - 1, Mathf.FloorToInt((localMax.z - blockOffset.z) * blockSizeRecip));
    }

    #endregion
}
