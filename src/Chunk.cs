using System;
using System.Collections.Generic;
using System.IO;
using NWCommon.Container;
using UnityEngine;
using Object = UnityEngine.Object;
using NWCommon;


/// <summary>
/// The three required components are fetched with GetComponent in Init, FinishRebuild and
/// FinishRelight, so requiring them means those lookups find a component.
/// </summary>
[RequireComponent(typeof (MeshRenderer))]
[RequireComponent(typeof (MeshFilter))]
[RequireComponent(typeof (MeshCollider))]
public class Chunk : MonoBehaviour
{
    /// <summary>
    /// States are compared with &lt; in NeighboursLoaded and CheckIfNeighboursLoaded, so their
    /// numeric order matters: a neighbour counts as ready once it reaches BlockDataLoaded or any
    /// later value. RebuildMeshGeometry, FinishRebuild, Relight and FinishRelight set
    /// FinishGeometryBuild, WaitingForRecolor, FinishLight and Lighted in turn.
    /// </summary>
    public enum ChunkState
    {
        UnInitialized = 0,
        BlockDataLoaded = 1,
        WaitingForDependencies = 2,
        NeighboursLoaded = 3,
        FinishGeometryBuild = 4,
        WaitingForRelight = 5,
        WaitingForRecolor = 6,

        FinishLight = 7,
        Lighted = 8
    }

    public enum ChunkTask
    {
        Build,
        Relight
    }

    private const int MAGIC_CHUNK_NUMBER_OLD = 1234567890; //old little-endian version
    private const int MAGIC_CHUNK_NUMBER_PC = 1234567891; //new big-endian version - all platforms
    private const int chunkDataFV = 1; // chunk data file version
    public const int sChunkDim = 16;
    public const int sChunkDimTimes2 = sChunkDim << 1;
    /// <summary>
    /// Fifteen serves two roles: as a mask it gives x mod 16 for negative values too (-1 &amp; 15 =
    /// 15, -17 &amp; 15 = 15), and elsewhere it is the highest light level and the light reduction
    /// that stops propagation.
    /// </summary>
    private const int chunkDimAndMask = sChunkDim - 1;
    public static int sChunkHeight = 64;
    /// <summary>
    /// Each dimension carries one padding cell per side, giving 18 × 66 × 18 = 21384 cells per
    /// chunk array; y changes fastest, then x (stride 66), then z (stride 1188).
    /// </summary>
    public static int xdim = sChunkDim + 2; 
    public static int ydim = sChunkHeight + 2;
    public static int zdim = sChunkDim + 2;
    public static int zoffset = ydim*xdim;
    public static int xoffset = ydim;
    /// <summary>
    /// The XL grid, 56 × 66 × 56 cells, indexes visited flags for the whole 3×3 neighbourhood;
    /// callers shift x and z by 16 so that coordinates from -16 to 39 land inside it.
    /// </summary>
    private static int xdimXL = xdim*3 + 2;
    private static int ydimXL = ydim;
    private static int zdimXL = zdim*3 + 2;
    private static int zoffsetXL = ydimXL*xdimXL;
    private static int xoffsetXL = ydimXL;
    /// <summary>
    /// Raycast clears and refills these with the cells it visited and the block boxes it tested;
    /// OnDrawGizmos draws them in blue and red.
    /// </summary>
    internal List<Bounds> debugBB = new List<Bounds>();
    internal List<Bounds> blockBB = new List<Bounds>();
    /// <summary>
    /// Guards the shared buffer pool, activeBuffers and the ownsGeometryBuffer flag while a chunk
    /// takes or returns a buffer.
    /// </summary>
    private static object queueLock = new object();
    internal static int activeBuffers = 0;
    /// <summary>
    /// Pool of reusable geometry buffers shared by every chunk; activeBuffers counts the buffers
    /// currently handed out.
    /// </summary>
    public static Queue<GeometryBuffer> geomBuffers = new Queue<GeometryBuffer>();
    /// <summary>
    /// Shared by all chunks: PrefillSunLight and each level of PropagateLight reset it, and
    /// PropagateBrightnessToXYZ increments it.
    /// </summary>
    private static int propCount = 0;
    internal BlockTerrain terrain;

    public int mChunkX;
    public int mChunkY;
    public int mChunkZ;
    public long mChunkIndex;

    internal Bounds mBoundingBox;
    internal List<Touple<Vector3, BlockBase>> deferredCreation = new List<Touple<Vector3, BlockBase>>();

    /// <summary>
    /// Block type ids, used as indexes into materials.blockTypes; id 0 is treated as empty by the
    /// mesh, light and height-map passes.
    /// </summary>
    internal int[] mBlockData = new int[xdim*ydim*zdim];
    /// <summary>
    /// Light levels from 0 to 15 per padded cell, sunlight here and block light in mBlockLights;
    /// PropagateLight writes whichever one targetLightContainer points at.
    /// </summary>
    private byte[] mBlockSunLight = new byte[xdim*ydim*zdim];
    private byte[] mBlockLights = new byte[xdim*ydim*zdim];
    internal List<LightCube> mLights = new List<LightCube>();
    /// <summary>
    /// One queue per brightness level, indexed by the brightness of the positions in it, so
    /// propagation can drain from brightest to dimmest; positions are in this chunk's block frame
    /// and may reach into neighbours.
    /// </summary>
    private Queue<Vector3>[] mLightToPropagate;
    /// <summary>
    /// Visited flags in the XL grid, borrowed from the current geometry buffer by
    /// GetGeometryBuffer; a cell marked true is skipped for the rest of a propagation pass.
    /// </summary>
    private bool[] mBrightnessCheck;
    /// <summary>
    /// Highest maxHeight + 1 over the chunks of the neighbourhood; sunlight is seeded at this
    /// height and does not spread upward past it.
    /// </summary>
    private int maxAll;
    /// <summary>
    /// Highest padded y holding a block, set by GenerateHeightMap; the mesh and light passes stop
    /// their y loops just above it.
    /// </summary>
    internal int maxHeight;
    /// <summary>
    /// Top block's padded y for each of the 16 × 16 columns, indexed z * 16 + x.
    /// </summary>
    internal int[] heightMap = new int[sChunkDim*sChunkDim];

    public static Materials materials;

    private GeometryBuffer currentGeomBuffer;
    /// <summary>
    /// True between GetGeometryBuffer and FreeGeometryBuffer; the latter returns the buffer to the
    /// pool only while it is set, so a second free is ignored.
    /// </summary>
    internal bool ownsGeometryBuffer = false;

    // Saves obsolete casting during light propagation
    private float[] LA_Sun_float;
    private float[] LA_Lights_float;

    /// <summary>
    /// Index deltas to the six face neighbours in the order -x, +x, -z, +z, -y, +y; the position in
    /// this array is also the face index into a block's mTriangleData and mLightData.
    /// </summary>
    private int[] neighbourOffsets;

    /// <summary>
    /// 3×3 grid of this chunk and its neighbours, indexed row * 3 + column with the row following z
    /// and the column x, so 4 is this chunk, 3 and 5 are -x and +x, 1 and 7 are -z and +z, and 0,
    /// 2, 6 and 8 are the corners.
    /// </summary>
    public Chunk[] chunkNeighbours;

    internal float[] mChunkTemperature = new float[xdim*xdim];
    public int informCount = 0;
    private Queue<Touple<Vector3, BlockBase>> deferredChunkGameObjects = new Queue<Touple<Vector3, BlockBase>>();
    /// <summary>
    /// Prefab instances created per block position by CreateGameObjectsAt, kept so
    /// DeleteGameObjectsAt can destroy them again.
    /// </summary>
    private Dictionary<Vector3, List<GameObject>> additionalGameObjects = new Dictionary<Vector3, List<GameObject>>();
    internal Mesh mesh;
    internal MeshFilter meshfilter;
    internal MeshCollider meshcollider;
    public bool debugRebuild = false;
    public bool debugBlockLight = false;
    public bool debugSunlight = false;

    private NWRandom chunkRand;

    private ChunkState chunkState;

    internal ChunkTask chunkTask;

    public List<ChunkState> mPreviousStates;
    private Color waitingForNeighbours = new Color(1, 1, 0, 1);

    /// <summary>
    /// Save writes block data only while this is set and clears it after writing.
    /// </summary>
    internal bool dirty;

    public bool debugLightPropagation = false;
    public int lightPropagationDebugStep = -1;

    private List<Touple<Vector3, int>> lightPropagationDebugHistory = new List<Touple<Vector3, int>>();
    private List<int> lightPropagationDebugHistoryIndeces = new List<int>();

    /// <summary>
    /// Either mBlockSunLight or mBlockLights, chosen by InitLightPropagation;
    /// PropagateBrightnessToXYZ writes levels into it.
    /// </summary>
    private byte[] targetLightContainer;
    /// <summary>
    /// Scratch position for enqueuing; Vector3 is a struct, so each Enqueue stores its own copy of
    /// the current value.
    /// </summary>
    private Vector3 newPos = Vector3.zero;
    /// <summary>
    /// Weight of sunlight in the light-probe colour path: with 0.5, a sun level of 0 scales the sky
    /// colour by 0.5 and a level of 1 by 1.0.
    /// </summary>
    protected float darkFactor = 0.5f;

    public Chunk()
    {
        debugBB = new List<Bounds>();
        blockBB = new List<Bounds>();
    }

    /// <summary>
    /// Walks the ray through the block grid one cell at a time (a 3D DDA) and, for each block that
    /// takes part, intersects its box and then asks the block type for an exact hit in block-local
    /// space. Returns true on the first such hit and fills rs in world space when
    /// returnSubBlockPosition is set; an exception is logged and reported as a miss.
    /// </summary>
    public bool Raycast( Ray ray, out RaycastHit rs, float maxDistance, bool ignoreNonWalkable, bool returnSubBlockPosition = true )
    {
        debugBB.Clear();
        blockBB.Clear();
        rs = new RaycastHit();
        try
        {
            Bounds meshColliderBounds = mBoundingBox;

            Vector3 chunkPosition = transform.position;
            Vector3 blockCenterOffset = new Vector3( 0.5f, 0.5f, 0.5f );

            float rayOriginToMeshColliderDist;
            bool rodInside = meshColliderBounds.IntersectRay( ray, out rayOriginToMeshColliderDist );

            bool bInside = meshColliderBounds.Contains( ray.origin );

            // no collision whatsoever
            if ( ( !rodInside && !bInside ) || rayOriginToMeshColliderDist > maxDistance )
            {
                return false;
            }

            Vector3 rayOrigin = ray.origin;
            Vector3 rayVector = ray.direction;

            // update the start point of the ray only if it was outside the meshcollider to start with
            if ( rayOriginToMeshColliderDist > 0f )
            {
                // The small extra step moves the origin just inside the box so the floor below
                // lands in the entry cell; maxDistance is shortened by the entry distance so it
                // still measures from the new origin.
                rayOrigin += rayVector*( rayOriginToMeshColliderDist + 0.00001f );

                maxDistance -= rayOriginToMeshColliderDist;

                Debug.DrawLine( rayOrigin, rayOrigin + rayVector*( rayOriginToMeshColliderDist + 0.00001f ),
                    Color.yellow );
            }
            else
            {
                Debug.DrawLine( rayOrigin, rayOrigin + rayVector*maxDistance, Color.yellow );
            }
            var typedRay = new Ray( rayOrigin, rayVector );

            // Origin relative to the chunk's corner, in blocks.
            var lPos = new Vector3( rayOrigin.x - chunkPosition.x, rayOrigin.y - chunkPosition.y,
                rayOrigin.z - chunkPosition.z );

            var x = (int)Math.Floor( lPos.x );
            var y = (int)Math.Floor( lPos.y );
            var z = (int)Math.Floor( lPos.z );

            // An origin lying exactly on the far face, or nudged just outside, floors to 16 (64
            // for y) or -1; these are pulled back to the nearest edge cell, e.g. entering from +x
            // at lPos.x = 16.0 gives x = 15.
            if ( x == sChunkDim )
            {
                x = chunkDimAndMask;
            }

            if ( y == sChunkHeight )
            {
                y = sChunkHeight - 1;
            }

            if ( z == sChunkDim )
            {
                z = chunkDimAndMask;
            }

            if ( x == -1 )
            {
                x = 0;
            }

            if ( y == -1 )
            {
                y = 0;
            }

            if ( z == -1 )
            {
                z = 0;
            }

            // Step direction per axis: +1, -1, or 0 for an axis the ray does not move along.
            var stepX = Math.Sign( rayVector.x );
            var stepY = Math.Sign( rayVector.y );
            var stepZ = Math.Sign( rayVector.z );

            if ( stepX == 0 && stepY == 0 && stepZ == 0 )
            {
                return false;
            }

            

            // tracerDist becomes the origin's fractional position inside its cell, from 0 up to 1;
            // % keeps the sign of negative coordinates, hence the +1 corrections.
            Vector3 tracerDist = rayOrigin;

            tracerDist.x %= 1f;
            tracerDist.y %= 1f;
            tracerDist.z %= 1f;

            if ( tracerDist.x < 0f )
            {
                tracerDist.x++;
            }
            if ( tracerDist.y < 0f )
            {
                tracerDist.y++;
            }
            if ( tracerDist.z < 0f )
            {
                tracerDist.z++;
            }

            // Moving backwards from exactly a cell boundary means a full cell must be crossed
            // before the next boundary, so 0 becomes 1.
            if ( tracerDist.x == 0 && stepX == -1 )
            {
                tracerDist.x = 1f;
            }
            if ( tracerDist.y == 0 && stepY == -1 )
            {
                tracerDist.y = 1f;
            }
            if ( tracerDist.z == 0 && stepZ == -1 )
            {
                tracerDist.z = 1f;
            }

            // Ray distance to the first cell boundary on each axis. For example, an x fraction of
            // 0.25 moving +x with direction x of 0.5 gives (1 - 0.25) / 0.5 = 1.5; an axis with
            // zero direction keeps float.MaxValue and is never picked.
            var xWorldDistance = float.MaxValue;
            var yWorldDistance = float.MaxValue;
            var zWorldDistance = float.MaxValue;

            if ( rayVector.x != 0 )
            {
                xWorldDistance = stepX == 1 ? ( 1f - tracerDist.x )/Math.Abs( rayVector.x ) : tracerDist.x/Math.Abs( rayVector.x );
            }
            if ( rayVector.y != 0 )
            {
                yWorldDistance = stepY == 1 ? ( 1f - tracerDist.y )/Math.Abs( rayVector.y ) : tracerDist.y/Math.Abs( rayVector.y );
            }
            if ( rayVector.z != 0 )
            {
                zWorldDistance = stepZ == 1 ? ( 1f - tracerDist.z )/Math.Abs( rayVector.z ) : tracerDist.z/Math.Abs( rayVector.z );
            }

            // Ray distance between successive boundaries of one axis, e.g. 1 / 0.5 = 2 for the
            // example above.
            var tDeltaX = float.MaxValue;
            var tDeltaY = float.MaxValue;
            var tDeltaZ = float.MaxValue;

            if ( ray.direction.x != 0 )
            {
                tDeltaX = 1/Math.Abs( rayVector.x );
            }
            if ( ray.direction.y != 0 )
            {
                tDeltaY = 1/Math.Abs( rayVector.y );
            }
            if ( ray.direction.z != 0 )
            {
                tDeltaZ = 1/Math.Abs( rayVector.z );
            }

            // Index one past the chunk in the step direction: 16 (64 for y) going forward, -1
            // going backward; reaching it means the ray has left this chunk.
            int xLimit = -1;
            int yLimit = -1;
            int zLimit = -1;

            if ( stepX == 1 )
            {
                xLimit += sChunkDim + 1;
            }
            if ( stepY == 1 )
            {
                yLimit += sChunkHeight + 1;
            }
            if ( stepZ == 1 )
            {
                zLimit += sChunkDim + 1;
            }

            while ( true )
            {
                var blockStartInWorldSpace = new Vector3( x, y, z ) + chunkPosition;
                // The +2 margin is larger than a block's diagonal (about 1.73), so cells whose
                // corner lies slightly past maxDistance are still tested.
                if ( ( blockStartInWorldSpace - rayOrigin ).magnitude > maxDistance + 2 )
                {
                    // We have reached the maximum allowed ray extension and found no collider. This ray is a complete miss.
                    return false;
                }


                Bounds testBB = new Bounds( blockStartInWorldSpace + blockCenterOffset, Vector3.one );
                debugBB.Add( testBB );
                
                // x and z are shifted by one past the padding column; y is used as it is.
                var blockAt = mBlockData[get1DIndex(x + 1, y, z + 1)];
                var b = materials.blockTypes[blockAt];
                // With ignoreNonWalkable set, only blocks flagged IsCollider are tested; otherwise
                // every block not marked IgnoreRayCast is.
                if ( !b.IgnoreRayCast )
                {
                    if ( b.IsCollider || !ignoreNonWalkable )
                    {
                        var blockBB = new Bounds( blockStartInWorldSpace + blockCenterOffset, Vector3.one );
                        this.blockBB.Add( blockBB );

                        float outRBBdist;
                        bool rbbValid = blockBB.IntersectRay( typedRay, out outRBBdist );
                        // A tested block whose box the ray misses, or reaches beyond maxDistance,
                        // ends the whole cast as a miss rather than moving on to the next cell.
                        if ( !rbbValid || outRBBdist > maxDistance )
                        {
                            // doesn't even hit the block's bounds
                            return false;
                        }
                        // Ray into block's local space
                        Vector3 ptOnBBinWorldSpace = typedRay.origin + typedRay.direction*outRBBdist;
                        RaycastHit hitS;
                        // The block's own raycast works in block-local space with the origin at
                        // the cell's min corner, and gets the distance left after reaching the
                        // box.
                        var rayLS = new Ray( ptOnBBinWorldSpace - blockStartInWorldSpace, typedRay.direction );
                        var retRC = b.Raycast( rayLS, out hitS, maxDistance - outRBBdist );
                        if ( retRC )
                        {
                            if ( returnSubBlockPosition )
                            {
                                // The hit point goes back to world space; distance is measured
                                // from the caller's original origin, not the one moved onto the
                                // chunk box.
                                rs.point = hitS.point + blockStartInWorldSpace;
                                rs.distance = ( rs.point - ray.origin ).magnitude;
                                rs.normal = hitS.normal;
                                rs.barycentricCoordinate = hitS.barycentricCoordinate;
                            }
                            return true;
                        }
                    }
                }
                // Advance along whichever axis reaches its next boundary first; a tie with z steps
                // z and a tie between x and y steps y. Stepping onto the limit of that axis ends
                // the cast as a miss.
                if ( xWorldDistance < yWorldDistance )
                {
                    if ( xWorldDistance < zWorldDistance )
                    {
                        x += stepX;

                        if ( x == xLimit )
                 
                        {
                            return false;
                        }
                        xWorldDistance += tDeltaX;
                    }
                    else
                    {
                        z += stepZ;
                        if ( z == zLimit )
                        {
                            return false;
                        }
                        zWorldDistance += tDeltaZ;
                    }
                }
                else
                {
                    if ( yWorldDistance < zWorldDistance )
                    {
                        y += stepY;
                        if ( y == yLimit )
                        {
                            return false;
                        }
                        yWorldDistance += tDeltaY;
                    }
                    else
                    {
                        z += stepZ;
                        if ( z == zLimit )
                        {
                            return false;
                        }
                        zWorldDistance += tDeltaZ;
                    }
                }
            }
        }
        catch ( Exception e )
        {
            Debug.LogException( e );
        }

        return false;
    }

    /// <summary>
    /// Flat index into a padded chunk array; e.g. (1, 0, 1) gives 1 * 1188 + 1 * 66 + 0 = 1254.
    /// </summary>
    public static int get1DIndex( int x, int y, int z )
    {
        return z*zoffset + x*xoffset + y;
    }

    /// <summary>
    /// Same layout for the XL grid: (16, 5, 16) gives 16 * 3696 + 16 * 66 + 5 = 60197.
    /// </summary>
    public static int get1DIndexXL( int x, int y, int z )
    {
        return z*zoffsetXL + x*xoffsetXL + y;
    }

    /// <summary>
    /// True once all eight neighbours exist and have at least loaded their block data; slot 4 is
    /// this chunk and is skipped.
    /// </summary>
    internal bool NeighboursLoaded
    {
        get
        {
            for ( int i = 0; i < chunkNeighbours.Length; i++ )
            {
                if ( i == 4 )
                    continue;
                Chunk neighbour = chunkNeighbours[i];
                if ( neighbour == null || neighbour.CurrentChunkState < ChunkState.BlockDataLoaded )
                {
                    return false;
                }
            }
            return true;
        }
    }

    public NWRandom ChunkRand
    {
        get { return chunkRand; }
    }

    public ChunkState CurrentChunkState
    {
        get { return chunkState; }
        set { chunkState = value; }
    }

    /// <summary>
    /// Takes a pooled buffer, or creates one with the material count when the pool is empty, and
    /// points the light scratch arrays at the buffer's arrays. RebuildMeshGeometry, Relight and
    /// PropagateLight use those arrays, so this must come first.
    /// </summary>
    internal void GetGeometryBuffer()
    {
        lock ( queueLock )
        {
            ownsGeometryBuffer = true;
            if ( geomBuffers.Count == 0 )
            {
                currentGeomBuffer = new GeometryBuffer( materials.materialsDB.Count );
            }
            else
            {
                currentGeomBuffer = geomBuffers.Dequeue();
            }
            activeBuffers++;
        }

        this.mBrightnessCheck = currentGeomBuffer.mBrightnessCheck;
        this.LA_Sun_float = currentGeomBuffer.LA_Sun_float;
        this.LA_Lights_float = currentGeomBuffer.LA_Lights_float;
    }

    /// <summary>
    /// Returns the buffer to the pool. The chunk keeps its references to the buffer and its arrays,
    /// so it must not use them afterwards, since another chunk may dequeue the same buffer.
    /// </summary>
    internal void FreeGeometryBuffer()
    {
        lock ( queueLock )
        {
            if ( !ownsGeometryBuffer )
            {
                return;
            }
            geomBuffers.Enqueue( currentGeomBuffer );
            activeBuffers--;
            ownsGeometryBuffer = false;
        }
    }

    public bool CheckIfNeighboursLoaded()
    {
        // Set my initial reference - might have been missed in a threading scenario
        chunkNeighbours[4] = this;

        // begin to check the neighbours
        for ( int i = 0; i < chunkNeighbours.Length; i++ )
        {
            if ( i == 4 )
                continue;
            Chunk neighbour = chunkNeighbours[i];
            if ( neighbour == null || neighbour.chunkState < ChunkState.BlockDataLoaded )
            {
                return false;
            }
        }
        // The state is only raised here, so a chunk already further along keeps its state.
        if ( CurrentChunkState < ChunkState.NeighboursLoaded )
        {
            CurrentChunkState = ChunkState.NeighboursLoaded;
        }
        return true;
    }

    /// <summary>
    /// Colours the chunk's wire box by state; states without a case, such as FinishGeometryBuild,
    /// draw black. The height step uses ydim - 2, i.e. 64.
    /// </summary>
    public void ShowDebug()
    {
        switch ( CurrentChunkState )
        {
            case ChunkState.Lighted:
                Gizmos.color = Color.white;
                break;
            case ChunkState.WaitingForRelight:
                Gizmos.color = Color.green;
                break;
            case ChunkState.NeighboursLoaded:
                Gizmos.color = Color.yellow;
                break;
            case ChunkState.WaitingForDependencies:
                Gizmos.color = waitingForNeighbours;
                break;
            case ChunkState.BlockDataLoaded:
                Gizmos.color = Color.magenta;
                break;
            case ChunkState.UnInitialized:
                Gizmos.color = Color.red;
                break;

            default:
                Gizmos.color = Color.black;
                break;
        }
        Gizmos.DrawWireCube(
            new Vector3( mChunkX*sChunkDim, mChunkY*( ydim - 2 ), mChunkZ*sChunkDim ) +
            BlockTerrain.chunkCenterOffset,
            BlockTerrain.chunkBBSize
            );
    }

    public string ToString()
    {
        return "Chunk ( " + mChunkX + " / " + mChunkY + " / " + mChunkZ + " ) - " + CurrentChunkState;
    }

    /// <summary>
    /// Debug fill: every interior column gets stone at padded y 1 to 7 and dirt at y 8, then the
    /// height map is built and the chunk counts as loaded.
    /// </summary>
    internal void TestChunkData()
    {
        int index = 0;
        for ( int z = 1; z < sChunkDim + 1; z++ )
        {
            for ( int x = 1; x < sChunkDim + 1; x++ )
            {
                // flat
                index = z*zoffset + x*xoffset;
                for ( int y = 1; y <= 8; y++ )
                {
                    mBlockData[index + y] = (int)Cube.Stone;
                }


                // top layer is dirt
                mBlockData[index + 8] = (int)Cube.Dirt;
            }
        }

        index = 8*zoffset + 8*xoffset;

        // GenerateHeightMap.
        GenerateHeightMap();

        CurrentChunkState = ChunkState.BlockDataLoaded;
    }

    /// <summary>
    /// With debugRebuild set, rebuilds the mesh ten times per frame and times it with MeasureIt; a
    /// geometry buffer must already be held.
    /// </summary>
    private void Update()
    {
        if ( debugRebuild )
        {
            MeasureIt.Begin( "ChunkMeshRebuild" );
            for ( int i = 0; i < 10; i++ )
            {
                RebuildMeshGeometry();
            }
            MeasureIt.End( "ChunkMeshRebuild" );
        }
    }

    /// <summary>
    /// The 1 subtracted for negative x/z that are not exact multiples turns truncation toward zero
    /// into floor behaviour for chunk indices, so -16 gives -1 and -17 gives -2.
    /// </summary>
    public static Vector3 GetChunkPos2( Vector3 pos )
    {
        float xD = ( pos.x/sChunkDim );

        // y has no negative correction and is divided by 64, the unpadded height.
        float yD = ( pos.y/( ydim - 2 ) );

        float zD = ( pos.z/sChunkDim );

        if ( pos.x < 0 && xD != (int)xD )
        {
            xD--;
        }

        if ( pos.z < 0 && zD != (int)zD )
        {
            zD--;
        }

        return new Vector3( (int)xD, (int)yD, (int)zD );
    }

    /// <summary>
    /// Floors x and z to chunk indices with integer division, which truncates toward zero; moving
    /// negative values down by 15 first makes it act as a floor. Worked: x = -1 becomes -16 and
    /// gives -1, x = -16 becomes -31 and gives -1, x = -17 becomes -32 and gives -2.
    /// </summary>
    public static Vector3 GetChunkPos( Vector3 pos )
    {
        if ( pos.x < 0 )
        {
            pos.x -= chunkDimAndMask;
        }

        if ( pos.z < 0 )
        {
            pos.z -= chunkDimAndMask;
        }

        float xD = Mathf.FloorToInt( pos.x )/sChunkDim;

        // y is truncated, not floored, and divided by the unpadded height of 64.
        float yD = (int)( pos.y/( ydim - 2 ) );

        float zD = Mathf.FloorToInt( pos.z )/sChunkDim;

        return new Vector3( xD, yD, zD );
    }

    /// <summary>
    /// Top padded y of column (x, z), both 0 to 15, read at z * 16 + x; values come from
    /// GenerateHeightMap.
    /// </summary>
    public int GetXZHeight( int x, int z )
    {
        return heightMap[( ( z << 4 ) + x )];
    }

    /// <summary>
    /// Position inside its chunk: x and z by masking the floored value, so -1 gives 15 and 17 gives
    /// 1; y by truncation and masking with 63.
    /// </summary>
    public static Vector3 GetPosInChunkCoords( Vector3 pos )
    {
        var lx = Mathf.FloorToInt( pos.x ) & chunkDimAndMask;
        var lz = Mathf.FloorToInt( pos.z ) & chunkDimAndMask;
        var ly = (int)pos.y & ( ydim - 3 );

        return new Vector3( lx, ly, lz );
    }

    /// <summary>
    /// Registers a light at local block (x, y, z) together with the chunk's origin without the
    /// terrain offset; InitLightPropagation later reads mOffset and mBrightness from it.
    /// </summary>
    public LightCube AddLight( int x, int y, int z, byte lightIntensity )
    {
        List<LightCube> lightList = mLights;
        LightCube cube = new LightCube( 
            new Vector3( x,y,z ), lightIntensity, 
            new Vector3( mChunkX * sChunkDim, 0f, mChunkZ * sChunkDim ), false );
        lightList.Add( cube );
        return cube;
    }

    /// <summary>
    /// Expects a light at this offset; GetLightCube returns null when there is none.
    /// </summary>
    public void RemoveLight( int x, int y, int z )
    {
        LightCube cube = GetLightCube( 0, x, y, z );
        mLights.Remove( cube );
        cube.Dispose();
    }

    /// <summary>
    /// Linear search for the first light whose mOffset equals the position (Unity's Vector3 ==
    /// compares within a small tolerance); side is not used.
    /// </summary>
    private LightCube GetLightCube( int side, int x, int y, int z )
    {
        List<LightCube> lightList = mLights;
        Vector3 lightCubePosition = new Vector3( x, y, z );
        for (int i = 0; i < lightList.Count; i++)
        {
            LightCube cube = lightList[i];
            if ( cube.mOffset == lightCubePosition  )
            {
                return cube;
            }
        }
        return null;
    }

    /// <summary>
    /// Creates the 16 brightness queues and disposes and drops every light; Init calls this, so a
    /// reused chunk starts with no lights.
    /// </summary>
    public void InitLightPropagationContainers()
    {
        mLightToPropagate = new Queue<Vector3>[sChunkDim];
        for (int i = 0; i < sChunkDim; i++)
        {
            mLightToPropagate[i] = new Queue<Vector3>();
        }
        foreach (LightCube cube in mLights)
        {
            cube.Dispose();
        }
        mLights.Clear();
    }

    /// <summary>
    /// Seeds the brightness queues for one pass, sunlight or block light, and resets the target
    /// light array. Each slot of chunkNeighbours is read in the foreach below, since each
    /// neighbour's columns or lights provide seeds.
    /// </summary>
    public void InitLightPropagation(bool sunLight)
    {
        for (int i = 0; i < sChunkDim; i++)
        {
            mLightToPropagate[i].Clear();
        }
        try
        {
            // A missing neighbour throws inside this loop; the error is logged and maxAll keeps
            // the highest value found before it.
            maxAll = 0;
            for ( int i = 0; i < chunkNeighbours.Length; i++)
            {
                maxAll = Math.Max(maxAll, chunkNeighbours[i].maxHeight + 1);
            }
        }
        catch ( Exception exc )
        {
            Debug.LogError(ToString2());
            Debug.LogException(exc);
        }

        targetLightContainer = sunLight ? mBlockSunLight : mBlockLights;
        foreach (Chunk neighbour in chunkNeighbours)
        {
            // Offset of the neighbour's corner from this chunk's corner, e.g. (-16, 0, 0) for the
            // -x neighbour, so its positions are expressed in this chunk's frame.
            Vector3 chunkDispl = new Vector3(neighbour.mChunkX*sChunkDim ,0, neighbour.mChunkZ*sChunkDim) - new Vector3(mChunkX*sChunkDim, 0, mChunkZ*sChunkDim);
            if ( sunLight )
            {
                // Sunlight: every column of every chunk in the grid gets a seed at height maxAll
                // in the SunValue queue, 9 × 256 = 2304 seeds in all.
                Queue<Vector3> to = mLightToPropagate[terrain.SunValue];
                for ( var z = 0; z < zdim - 2; z++ )
                {
                    for ( var x = 0; x < xdim - 2; x++ )
                    {
                        Vector3 tgtPos = new Vector3( x, maxAll, z ) + chunkDispl;
                        to.Enqueue(tgtPos);
                    }
                }
            }
            else
            {
                List<LightCube> lights = neighbour.mLights;
                if ( lights.Count == 0 )
                {
                    continue;
                }
                foreach ( LightCube cube in lights )
                {
                    Vector3 tgtPos = cube.mOffset + chunkDispl;
                    // A light sitting in a block with full reduction (15) and no light colour of
                    // its own is not seeded.
                    var blk = materials.blockTypes[ GetCubeType((int)tgtPos.x, (int)tgtPos.y, (int)tgtPos.z)];
                    if ( blk.mLightRedux == chunkDimAndMask && blk.mLightColor == Color.black )
                    {
                        continue;
                    }
                    Queue<Vector3> to = mLightToPropagate[cube.mBrightness];
                    to.Enqueue( tgtPos );
                }
            }
        }
        // MemSetByte with 0 resets the target array after seeding, so each pass rebuilds the
        // levels from nothing and cells no propagation reaches stay at 0.
        NWCommonHelper.MemSetByte( targetLightContainer, 0 );
    }

    /// <summary>
    /// Resets the visited flags with false; PropagateLight calls it first, so each pass can visit
    /// every cell once.
    /// </summary>
    public void ResetBrightnessCheck()
    {
        NWCommonHelper.MemSetBool( mBrightnessCheck, false );
    }

    /// <summary>
    /// Drains the brightness-15 queue, handing full brightness to the cell below each entry without
    /// the per-level falloff of PropagateLight.
    /// </summary>
    public void PrefillSunLight()
    {
        int cnt = 0;
        propCount = 0;
        Queue<Vector3> sunLight = mLightToPropagate[chunkDimAndMask];
        while ( sunLight.Count > 0 )
        {
            Vector3 pos = sunLight.Dequeue();
            var x = (int)pos.x;
            var y = (int)pos.y;
            var z = (int)pos.z;
            PropagateBrightnessToXYZ( x, y - 1, z, chunkDimAndMask);
        }
    }

    /// <summary>
    /// Floods light from the brightest queue down to level 2, each entry passing level i - 1 to its
    /// six neighbours. New entries only land in the same or lower queues, so one high-to-low sweep
    /// reaches every cell; level 1 is cleared without spreading and level 0 waits for
    /// InitLightPropagation to clear it.
    /// </summary>
    public void PropagateLight(bool sunLight)
    {
        ResetBrightnessCheck();

        for ( int i = chunkDimAndMask; i > 1; i-- )
        {
            int cnt = 0;
            propCount = 0;
            Queue<Vector3> lightsAtLevel = mLightToPropagate[i];
            int nextLevel = i - 1;
            while (lightsAtLevel.Count > 0)
            {
                cnt++;
                Vector3 pos = lightsAtLevel.Dequeue();
                var x = (int) pos.x;
                var y = (int) pos.y;
                var z = (int) pos.z;
                if ( y > 1 )
                {
                    // Sunlight at SunValue keeps its full level going down, so it falls through
                    // open blocks without fading and re-enters the queue being drained; every
                    // other step loses one level.
                    bool sunProp = sunLight && ( i == terrain.SunValue );
                    PropagateBrightnessToXYZ( x, y - 1, z, sunProp ? i : nextLevel );
                }

                // Upward spread stops at padded y 64, and for sunlight also at maxAll, where the
                // seeds start.
                if ( y < ydim - 2 )
                {
                    if ( !sunLight || sunLight && y < maxAll )
                    {
                        PropagateBrightnessToXYZ( x, y + 1, z, nextLevel );

                    }
                }

                // These bounds keep new x and z between -15 and 31 in this chunk's frame.
                if ( x > -15 )
                {
                    PropagateBrightnessToXYZ( x - 1, y, z, nextLevel );
                }

                if ( x < 31 )
                {
                    PropagateBrightnessToXYZ( x + 1, y, z, nextLevel );
                }

                if ( z > -15 )
                {
                    PropagateBrightnessToXYZ( x, y, z - 1, nextLevel);
                }

                if ( z < 31 )
                {
                    PropagateBrightnessToXYZ( x, y, z + 1, nextLevel );
                }
            }
            lightsAtLevel.Clear();
        }

        mLightToPropagate[1].Clear();
    }

    /// <summary>
    /// Visits one cell at (x, y, z) in this chunk's frame, with x and z from -16 to 31: finds which
    /// chunk of the grid holds it, lets light through if the block's reduction is below 15, then
    /// stores and queues the reduced level. The block is read and the light written at padded y +
    /// 1.
    /// </summary>
    private void PropagateBrightnessToXYZ( int x, int y, int z, int brightnesslevel)
    {
        propCount++;
        int xlIndex = Chunk.get1DIndexXL(x + 16, y, z + 16);
        // Each cell is handled once per pass, and the flag is set before the block is examined, so
        // opaque cells are also closed to later visits.
        if ( mBrightnessCheck[xlIndex] )
        {
            return;
        }
        mBrightnessCheck[xlIndex] = true;
        
        int nextX = x;
        int nextZ = z;
        
        nextX += 16;
        nextZ += 16;

        // Shifting by 16 maps -16..31 to 0..47, so >> 4 picks the grid column and row (0, 1 or 2)
        // and & 15 the local coordinate; e.g. x = -1 gives column 0, local 15.
        int i0 = nextX >> 4;
        int j0 = nextZ >> 4;

        Chunk actChunk = chunkNeighbours[j0 * 3 + i0];

        nextX &= chunkDimAndMask;
        nextZ &= chunkDimAndMask;

        int index = Chunk.get1DIndex(nextX + 1, y + 1, nextZ + 1);
        
        int blocktype = actChunk.mBlockData[index];

        BlockBase blockT = materials.blockTypes[blocktype];
        // Example: level 14 arriving through a block with reduction 2 becomes 12 and is stored and
        // queued at 12; the Max keeps the level from going below 0.
        if ( blockT.mLightRedux < chunkDimAndMask )
        {
            brightnesslevel = Math.Max(0, brightnesslevel - blockT.mLightRedux);
            int index2 = Chunk.get1DIndex(x + 1, y + 1, z + 1);

            // Only cells in this chunk or its one-cell border are stored, matching the padded
            // array; cells further out still pass light on but are not recorded.
            if ( x >= -1 && x < 17 && z >= -1 && z < 17 )
            {
                targetLightContainer[index2] = (byte) brightnesslevel;
            }
            newPos.Set(x, y, z);
            mLightToPropagate[brightnesslevel].Enqueue(newPos);
        }
    }

    /// <summary>
    /// Block id at a position in this chunk's frame, read from the chunk of the grid that holds it;
    /// y outside 0 to 65 returns 0, i.e. empty.
    /// </summary>
    private int GetCubeType(int x, int y, int z)
    {
        if ( y < 0 || y > ydim - 1)
        {
            return 0;
        }
        x += 16;
        z += 16;
        int i0 = x >> 4;
        int j0 = z >> 4;
        Chunk actChunk = chunkNeighbours[j0*3 + i0];
        x &= chunkDimAndMask;
        z &= chunkDimAndMask;
        return actChunk.mBlockData[get1DIndex(x + 1, y + 1, z + 1)];
    }

    /// <summary>
    /// Turns a frame position into a neighbour chunk and that chunk's local x and z; false when y
    /// is out of range or the neighbour slot is empty. y is left as it is.
    /// </summary>
    private bool GetNormalizedXYZinChunk(ref int x, ref int y, ref int z, ref Chunk chunk)
    {
        if ( y < 0 || y > ydim - 1 )
        {
            return false;
        }
        x += 16;
        z += 16;
        int i0 = x >> 4;
        int j0 = z >> 4;
        chunk = chunkNeighbours[j0 * 3 + i0];
        if ( chunk == null )
        {
            return false;
        }
        x &= chunkDimAndMask;
        z &= chunkDimAndMask;
        return true;
    }

    /// <summary>
    /// Writes a block light level into whichever chunk of the grid holds the position, at padded
    /// index y + 1; y outside 0 to 65 is ignored.
    /// </summary>
    private void SetCubeLight(int x, int y, int z, byte brightness)
    {
        if ( y < 0 || y > ydim - 1)
        {
            return;
        }
        x += 16;
        z += 16;
        int i0 = x >> 4;
        int j0 = z >> 4;
        Chunk actChunk = chunkNeighbours[j0 * 3 + i0];
        int px = x & chunkDimAndMask;
        int pz = z & chunkDimAndMask;
        actChunk.mBlockLights[get1DIndex(px + 1, y + 1, pz + 1)] = brightness;
    }

    /// <summary>
    /// Fills the padding of mBlockData from the eight neighbours so face tests at the chunk's edge
    /// see real blocks. Each copy moves one column's 64 interior cells (padded y 1 to 64), and all
    /// eight neighbour slots must be set.
    /// </summary>
    public void BlendInNeighbourChunks()
    {
        // Column starts are multiples of 66, so stepping by xoffset sets the bottom padding cell
        // (y = 0) of each column to stone.
        for ( int i = 0; i < ( zdim - 1 )*zoffset + ( xdim - 1 )*xoffset; i += xoffset )
        {
            mBlockData[i] = (int)Cube.Stone;
        }

        // Corner from neighbour 6 (-x, +z): its column x = 16, z = 1 goes to this chunk's x = 0, z
        // = 17.
        int src = 1*zoffset + ( xdim - 2 )*xoffset + 1;
        int tgt = ( zdim - 1 )*zoffset + 0*xoffset + 1;
        Array.Copy( chunkNeighbours[6].mBlockData, src, mBlockData, tgt, ydim - 2 );

        // Edge from neighbour 7 (+z): its first row z = 1 fills this chunk's padding row z = 17.
        for ( int i = 1; i < xdim - 1; i++ )
        {
            src = 1*zoffset + i*xoffset + 1;
            tgt = ( zdim - 1 )*zoffset + i*xoffset + 1;
            Array.Copy( chunkNeighbours[7].mBlockData, src, mBlockData, tgt, ydim - 2 );
        }


        // Corner from neighbour 8 (+x, +z): its x = 1, z = 1 goes to x = 17, z = 17.
        src = 1*zoffset + 1*xoffset + 1;
        tgt = ( zdim - 1 )*zoffset + ( xdim - 1 )*xoffset + 1;
        Array.Copy( chunkNeighbours[8].mBlockData, src, mBlockData, tgt, ydim - 2 );
        // Sides from neighbours 3 (-x) and 5 (+x): their x = 16 and x = 1 columns fill this
        // chunk's x = 0 and x = 17 for each interior z.
        for ( int i = 1; i < zdim - 1; i++ )
        {
            src = i*zoffset + ( xdim - 2 )*xoffset + 1;
            tgt = i*zoffset + 0*xoffset + 1;
            Array.Copy( chunkNeighbours[3].mBlockData, src, mBlockData, tgt, ydim - 2 );

            src = i*zoffset + 1*xoffset + 1;
            tgt = i*zoffset + ( xdim - 1 )*xoffset + 1;
            Array.Copy( chunkNeighbours[5].mBlockData, src, mBlockData, tgt, ydim - 2 );
        }

        // Corner from neighbour 0 (-x, -z): its x = 16, z = 16 goes to x = 0, z = 0.
        src = ( zdim - 2 )*zoffset + ( xdim - 2 )*xoffset + 1;
        tgt = 1;
        Array.Copy( chunkNeighbours[0].mBlockData, src, mBlockData, tgt, ydim - 2 );

        // Edge from neighbour 1 (-z): its last row z = 16 fills padding row z = 0.
        for ( int i = 1; i < xdim - 1; i++ )
        {
            src = ( zdim - 2 )*zoffset + i*xoffset + 1;
            tgt = 0*zoffset + i*xoffset + 1;
            Array.Copy( chunkNeighbours[1].mBlockData, src, mBlockData, tgt, ydim - 2 );
        }

        // Corner from neighbour 2 (+x, -z): its x = 1, z = 16 goes to x = 17, z = 0.
        src = ( zdim - 2 )*zoffset + 1*xoffset + 1;
        tgt = 0*zoffset + ( xdim - 1 )*xoffset + 1;
        Array.Copy( chunkNeighbours[2].mBlockData, src, mBlockData, tgt, ydim - 2 );
    }

    /// <summary>
    /// Emits geometry for every visible face of every interior block into the current geometry
    /// buffer, grouped by material, then calls CopyArrays. Needs a buffer from GetGeometryBuffer,
    /// neighbourOffsets from Init, padding filled by BlendInNeighbourChunks and maxHeight from
    /// GenerateHeightMap. Relight must visit blocks and faces in exactly this order, since it emits
    /// one colour per vertex written here.
    /// </summary>
    public void RebuildMeshGeometry()
    {
        chunkState = ChunkState.FinishGeometryBuild;
        var zMin = 1;
        var zMax = zdim - 1;

        var x = 0;

        var z = 0;

        var blockDB = materials.blockTypes;
        var blockOffset = Vector3.zero;

        currentGeomBuffer.Reset();

        // loop through the entire chunk data, don't touch boundary data.
        var maxHeightTemp = Math.Min( maxHeight + 1, ydim - 1 );
        // The outer loop runs along array z and the inner along array x. blockOffset follows the
        // same order.
        for ( var zCtr = zMin; zCtr < zMax; ++zCtr )
        {
            // x and z count 0 to 15 alongside the padded loop indices, so blockOffset holds the
            // block's unpadded x and z while its y stays the padded y.
            x = 0;
            blockOffset.z = z;

            int zStart = zCtr*zoffset;
            for ( var xCtr = 1; xCtr < 17; xCtr++ )
            {
                int columnStart = zStart + xCtr*xoffset;
                blockOffset.x = x;
                // With maxHeight = 10 the y loop runs 1 to 10; the cap at 65 keeps the +y
                // neighbour index inside the array.
                for ( var y = 1; y < maxHeightTemp; y++ )
                {
                    blockOffset.y = y;
                    int index = columnStart + y;
                    var bi = mBlockData[index];
                    // Id 0 is empty and emits nothing.
                    if ( bi == 0 )
                    {
                        continue;
                    }

                    BlockBase mat = blockDB[bi];
                    int ci = mat.materialIndex;
                    bool hasOneFace = false;

                    // neighbouring faces
                    for ( var neighbourCtr = 0; neighbourCtr < 6; neighbourCtr++ )
                    {
                        // A face is hidden when the neighbour is Solid, or when both blocks share
                        // an id whose type is SolidSameMaterial.
                        int ni = mBlockData[index + neighbourOffsets[neighbourCtr]];
                        if ( blockDB[ni].Solid || ( blockDB[ni].SolidSameMaterial && ni == bi ) )
                        {
                            continue;
                        }

                        hasOneFace = true;

                        // set triangle data
                        for ( int j = 0; j < mat.mTriangleData[neighbourCtr].mC.Length; j++ )
                        {
                            // Triangle indices in the face data are relative, so the current
                            // vertexCount is added; indices and UVs both use the count from before
                            // this face's vertices are appended, which keeps all three arrays
                            // aligned.
                            currentGeomBuffer.chunkIndeces[ci][currentGeomBuffer.indexCount[ci]] = mat.mTriangleData[neighbourCtr].mC[j] + currentGeomBuffer.vertexCount;
                            currentGeomBuffer.indexCount[ci]++;
                        }

                        // set uv data
                        Array.Copy( mat.mTriangleData[neighbourCtr].mB, 0, currentGeomBuffer.chunkUVs, currentGeomBuffer.vertexCount, mat.mTriangleData[neighbourCtr].mB.Length );

                        // set position data
                        for ( var ctr = 0; ctr < mat.mTriangleData[neighbourCtr].mA.Length; ++ctr )
                        {
                            // Vertices are block-local and shifted by blockOffset into chunk
                            // space.
                            currentGeomBuffer.chunkVertices[currentGeomBuffer.vertexCount] = mat.mTriangleData[neighbourCtr].mA[ctr] + blockOffset;
                            currentGeomBuffer.vertexCount++;
                        }
                    }

                    // Slot 6 of mTriangleData holds extra geometry emitted once per block when at
                    // least one face is visible.
                    if ( hasOneFace )
                    {
                        for ( var j = 0; j < mat.mTriangleData[6].mC.Length; j++ )
                        {
                            currentGeomBuffer.chunkIndeces[ci][currentGeomBuffer.indexCount[ci]] = mat.mTriangleData[6].mC[j] + currentGeomBuffer.vertexCount;
                            currentGeomBuffer.indexCount[ci]++;
                        }

                        // set uv data
                        Array.Copy( mat.mTriangleData[6].mB, 0, currentGeomBuffer.chunkUVs, currentGeomBuffer.vertexCount, mat.mTriangleData[6].mB.Length );

                        // set position data
                        for ( var ctr = 0; ctr < mat.mTriangleData[6].mA.Length; ++ctr )
                        {
                            currentGeomBuffer.chunkVertices[currentGeomBuffer.vertexCount] = mat.mTriangleData[6].mA[ctr] + blockOffset;
                            currentGeomBuffer.vertexCount++;
                        }
                    }

                }
                ++x;
            }
            ++z;

        }
        currentGeomBuffer.CopyArrays();
    }

    /// <summary>
    /// Applies the buffer's arrays to the chunk's Mesh, one submesh per material, and enables the
    /// renderer that Init hid; this is where the Mesh is changed, while RebuildMeshGeometry only
    /// fills the buffer.
    /// </summary>
    public void FinishRebuild()
    {
        // Clearing first removes the old triangles, so assigning a vertex array shorter than the
        // previous one does not conflict with old indices.
        mesh.Clear();
        mesh.name = gameObject.name;

        mesh.subMeshCount = currentGeomBuffer.materialCount;

        mesh.vertices = currentGeomBuffer.vertices;

        mesh.uv = currentGeomBuffer.uvs;

        for ( var idx = 0; idx < currentGeomBuffer.materialCount; idx++ )
        {
            if ( currentGeomBuffer.indeces[idx].Length > 0 )
            {
                mesh.SetTriangles( currentGeomBuffer.indeces[idx], idx );
            }
            else
            {
                // to prevent unity error messages of discarded vertex data
                mesh.SetTriangles( GeometryBuffer.trivialMeshIndices, idx );
            }
        }

        GetComponent<Renderer>().sharedMaterials = Materials.Instance.blockMaterials;

        // Normals and tangents are only computed when the terrain uses a shader.
        if ( terrain.useShader )
        {
            mesh.RecalculateNormals();
            NWMathHelper.RecalculateTangents( mesh );
        }

        meshfilter.sharedMesh = mesh;

        if ( terrain.enableChunkCollider )
        {
            // Clearing the collider's mesh before assigning makes it take up the new geometry even
            // when the same Mesh object is assigned again.
            if ( meshcollider.sharedMesh != null )
            {
                meshcollider.sharedMesh = null;
            }

            meshcollider.sharedMesh = mesh;
        }

        // Geometry is in place; the colours still have to come from Relight and FinishRelight.
        chunkState = ChunkState.WaitingForRecolor;

        GetComponent<Renderer>().enabled = true;
    }

    /// <summary>
    /// Computes one colour per vertex of the last RebuildMeshGeometry, using the same loops and
    /// visibility test so colour i matches vertex i; maxHeight and the block data must be the ones
    /// the geometry was built from. Results go to the buffer's colors array for FinishRelight.
    /// </summary>
    public void Relight()
    {
        chunkState = ChunkState.FinishLight;
        int zMin = 1;
        int zMax = zdim - 1;

        // copy block data to LA light float
        var maxHeightLight = Math.Min(maxHeight + 2, ydim);
        // Converts light levels to 0..1 for every padded column, e.g. 15 gives 1.0 and 6 gives
        // 0.4; it goes up to maxHeight + 1 so the cell above the top block, which its faces
        // sample, is included.
        for (int z = 0; z < zdim; z++)
        {
            int zStart = z*zoffset;
            for (int x = 0; x < xdim; x++)
            {
                int columnStart = zStart + x*xoffset;
                for (int y = 0; y < maxHeightLight; y++)
                {
                    int index = columnStart + y;
                    LA_Sun_float[index] = mBlockSunLight[index]/15f;
                    LA_Lights_float[index] = mBlockLights[index]/15f;
                }
            }
        }

        // loop through the entire chunk data, don't touch boundary data.
        var maxHeightTemp = Math.Min( maxHeight + 1, ydim - 1 );

        Color skyColor = terrain.SkyColor;

        BlockBase[] blockDB = materials.blockTypes;

        // lightVertexCount walks the same positions vertexCount did during the geometry pass.
        currentGeomBuffer.lightVertexCount = 0;
        for ( var zCtr = zMin; zCtr < zMax; zCtr++ )
        {
            int zStart = zCtr * zoffset;
            for ( var xCtr = 1; xCtr < 17; xCtr++ )
            {
                int columnStart = zStart + xCtr * xoffset;
                for ( var y = 1; y < maxHeightTemp; y++ )
                {
                    int index = columnStart + y;

                    int bi = mBlockData[index];
                    if ( bi == 0 )
                    {
                        continue;
                    }

                    BlockBase mat = blockDB[bi];

                    bool hasOneFace = false;

                    // Flat shading: each face takes the light of the cell it faces, and unlit
                    // blocks are white.
                    if ( !mat.useLightProbes || mat.unLit )
                    {
                        // neighbouring faces
                        var sunFinal = 0f;
                        var lightFinal = 0f;
                        for ( var i = 0; i < 6; i++ )
                        {
                            int neighbourIdx = index + neighbourOffsets[i];
                            int ni = mBlockData[neighbourIdx];
                            if ( blockDB[ni].Solid || ( blockDB[ni].SolidSameMaterial && ni == bi ) )
                            {
                                // this face won't render anyway
                                continue;
                            }
                            hasOneFace = true;
                            float sunV = LA_Sun_float[neighbourIdx];
                            float lightV = LA_Lights_float[neighbourIdx];
                            sunFinal = Mathf.Max( sunFinal, sunV );
                            lightFinal = Mathf.Max( lightFinal, lightV );

                            // e.g. sun 0.5 and block light 0.2 give half the sky colour plus white
                            // scaled by 0.2.
                            Color normColor = skyColor * sunV + Color.white * lightV;
                            if ( mat.unLit )
                            {
                                normColor = Color.white;
                            }
                            normColor.a = 1f;
                            for ( int j = 0; j < mat.mTriangleData[i].mA.Length; j++ )
                            {
                                // set color data
                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount] = normColor;
                                currentGeomBuffer.lightVertexCount++;
                            }
                        }

                        // The extra geometry takes the brightest sun and block light over the
                        // visible faces.
                        if ( hasOneFace )
                        {
                            Color normColor = skyColor * sunFinal + Color.white * lightFinal;
                            normColor.a = 1f;
                            if ( mat.unLit )
                            {
                                normColor = Color.white;
                            }
                            for ( var j = 0; j < mat.mTriangleData[6].mA.Length; j++ )
                            {
                                // set color data
                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount] = normColor;
                                currentGeomBuffer.lightVertexCount++;
                            }
                        }
                    }
                    else
                    {
                        // Light-probe shading: each vertex of a face combines samples from the
                        // cells that mLightData lists for that face and vertex.
                        for ( var i = 0; i < 6; i++ )
                        {
                            int neighbourIdx = index + neighbourOffsets[i];
                            int ni = mBlockData[neighbourIdx];
                            if ( blockDB[ni].Solid || ( blockDB[ni].SolidSameMaterial && ni == bi ) )
                            {
                                continue;
                            }

                            hasOneFace = true;

                            Color lightC = skyColor;
                            float nSun = LA_Sun_float[ index + neighbourOffsets[i] ];
                            // The face's sky colour is dimmed by its faced cell's sun: scale = sun
                            // * darkFactor + (1 - darkFactor), 0.5 in the dark and 1 in full sun
                            // for darkFactor 0.5.
                            float nDarkness = 1f - darkFactor;
                            lightC = lightC*( nSun*darkFactor + nDarkness );

                            for ( int j = 0; j < mat.mTriangleData[i].mA.Length; j++ )
                            {
                                // Each sample multiplies muldiv by its own sun scale, and block
                                // light is averaged over the samples plus the faced cell. Worked:
                                // two samples with sun 1 and 0 give muldiv 1 × 0.5 = 0.5; block
                                // lights 0.6 and 0 with 0.3 at the faced cell give lShine 0.3.
                                List<int> lightSourceOffsets = mat.mLightData[i][j];
                                float muldiv = 1f;
                                float lShine = 0f;
                                float divCnt = 1f/( lightSourceOffsets.Count + 1f );
                                for ( int ctr = 0; ctr < lightSourceOffsets.Count; ctr++ )
                                {
                                    int lightSrcIdx = index + lightSourceOffsets[ctr];
                                    float lS = LA_Sun_float[lightSrcIdx];
                                    muldiv *= lS*darkFactor + nDarkness;
                                    lShine += LA_Lights_float[lightSrcIdx]*divCnt;
                                }
                                lShine += LA_Lights_float[ index + neighbourOffsets[i] ]*divCnt;
                                // set color data

                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount] = ( lightC*muldiv + Color.white*lShine);
                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount].a = 1f;
                                currentGeomBuffer.lightVertexCount++;
                            }
                        }

                        // For the extra geometry the sky colour is not pre-scaled by a faced cell,
                        // and block light is averaged over the listed samples only; an empty list
                        // leaves muldiv 1 and lShine 0.
                        if ( hasOneFace )
                        {                            
                            var nDarkness = 1f - darkFactor;
                            Color lightC = skyColor;
                            lightC.a = 1f;
                            for ( var j = 0; j < mat.mTriangleData[6].mA.Length; j++ )
                            {
                                // set color data
                                List<int> lightSourceOffsets = mat.mLightData[6][j];
                                float muldiv = 1f;
                                float lShine = 0f;
                                float divCnt = 1f / ( lightSourceOffsets.Count );
                                for ( int ctr = 0; ctr < lightSourceOffsets.Count; ctr++ )
                                {
                                    int lightSrcIdx = index + lightSourceOffsets[ctr];
                                    float lS = LA_Sun_float[lightSrcIdx];
                                    muldiv *= lS * darkFactor + nDarkness;
                                    lShine += LA_Lights_float[lightSrcIdx] * divCnt;
                                }
                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount] = ( lightC * muldiv + Color.white * lShine );
                                currentGeomBuffer.chunkColors[currentGeomBuffer.lightVertexCount].a = 1f;
                                currentGeomBuffer.lightVertexCount++;
                            }
                        }
                    }
                }
                }
        }
        // colors is sized to the exact vertex count because the mesh needs one colour per vertex.
        currentGeomBuffer.colors = new Color[currentGeomBuffer.lightVertexCount];
        Array.Copy( currentGeomBuffer.chunkColors, currentGeomBuffer.colors, currentGeomBuffer.lightVertexCount );
    }

    /// <summary>
    /// Puts Relight's colours on the mesh and marks the chunk Lighted; the colour count must equal
    /// the mesh's vertex count, so a rebuild calls for a fresh Relight before this runs.
    /// </summary>
    public void FinishRelight()
    {
        var mf = GetComponent<MeshFilter>();
        var dstMesh = mf.sharedMesh;
        chunkState = ChunkState.Lighted;
        dstMesh.colors = currentGeomBuffer.colors;
    }

    /// <summary>
    /// Saves (writing only if dirty), raises the released event, unlinks the chunk from the
    /// neighbour grid in both directions and destroys the prefab instances parented to it. The Mesh
    /// is kept, and Init reuses it when the chunk is initialised again.
    /// </summary>
    public void Release()
    {
        meshCreateCount--;
        Save();
        terrain.RaiseChunkReleasedEvent(this);
        CurrentChunkState = ChunkState.UnInitialized;
        // set me free.
        for ( int i = 0; i < 9; i++ )
        {
            var remote = chunkNeighbours[i];
            if ( remote == null )
            {
                continue;
            }
            // The neighbour at slot i sees this chunk at the mirrored slot 8 - i; e.g. the -x
            // neighbour (3) holds this chunk at 5 (+x). At i = 4 remote is this chunk itself, so
            // its own slot is cleared.
            remote.chunkNeighbours[8 - i] = null;
            chunkNeighbours[i] = null;
        }
        
        // Children are the prefab instances from CreateGameObjectsAt; Destroy takes effect at the
        // end of the frame.
        foreach (Transform tform in transform)
        {
                 Destroy( tform.gameObject );
        }
        additionalGameObjects.Clear();
    }

    /// <summary>
    /// Short label for logs; the y part is always printed as 0.
    /// </summary>
    public string ToString2()
    {
        return "Chunk " + mChunkX + "/" + 0 + "/" + mChunkZ;
    }

    /// <summary>
    /// Incremented by Init and decremented by Release, so it counts chunks initialised and not yet
    /// released.
    /// </summary>
    public static int meshCreateCount = 0;
    /// <summary>
    /// Resets the chunk for the given coordinates so a pooled chunk can be reused: resets block
    /// data, height map and lights, places it, and builds its bounds, neighbour grid and random
    /// stream. chunkY is stored and named, but the world position always has y = 0.
    /// </summary>
    internal void Init( BlockTerrain parentTerrain, int chunkX, int chunkY, int chunkZ, long index )
    {
        mPreviousStates = new List<ChunkState>();

        // Hidden until FinishRebuild has a mesh to show.
        GetComponent<Renderer>().enabled = false;

        if ( mesh == null )
        {
            mesh = new Mesh();
        }
        meshCreateCount++;
        meshfilter = gameObject.GetComponent<MeshFilter>();
        meshcollider = gameObject.GetComponent<MeshCollider>();

        terrain = parentTerrain;
        
        NWCommonHelper.MemSetInt( mBlockData, 0 );
        NWCommonHelper.MemSetInt( heightMap, 0 );
        deferredChunkGameObjects.Clear();
        
        // Recomputes the shared strides from the current static dimensions, keeping get1DIndex in
        // step with them.
        zoffset = ydim*xdim;
        xoffset = ydim;
        zoffsetXL = ydimXL*xdimXL;
        xoffsetXL = ydimXL;

        name = "Chunk_" + chunkX + "_" + chunkY + "_" + chunkZ;
        CurrentChunkState = ChunkState.UnInitialized;
        mChunkX = chunkX;
        mChunkY = chunkY;
        mChunkZ = chunkZ;
        mChunkIndex = index;

        transform.position = new Vector3( mChunkX*sChunkDim, 0, mChunkZ*sChunkDim ) +
                             parentTerrain.transform.position;

        // Box used by Raycast to reject rays that miss the chunk.
        mBoundingBox = new Bounds( transform.position + BlockTerrain.chunkCenterOffset,
            BlockTerrain.chunkBBSize );
        // A fresh grid; neighbours must be linked in again before the chunk can be built or lit.
        chunkNeighbours = new Chunk[9];
        // The offsets depend only on the static strides, so they are built once per instance.
        if ( neighbourOffsets == null )
        {
            neighbourOffsets = new int[6];
            neighbourOffsets[0] = -xoffset;
            neighbourOffsets[1] = xoffset;
            neighbourOffsets[2] = -zoffset;
            neighbourOffsets[3] = zoffset;
            neighbourOffsets[4] = -1;
            neighbourOffsets[5] = 1;
        }
        InitLightPropagationContainers();
        // Packs x and z, each shifted by 32768, into the low and high 16 bits; every pair within
        // -32768..32767 gives its own seed, e.g. (-32768, -32767) gives 65536, so a chunk's random
        // stream is repeatable.
        int seed = mChunkX + 32768 + ( mChunkZ + 32768 )*65536;
        chunkRand = new NWRandom( seed );
    }

    /// <summary>
    /// Reads one chunk record at filePos and fills the interior cells, registering lights for
    /// glowing blocks and queuing prefab creation. The header fields are read but only the block
    /// array is used; heightMap and maxHeight are left for GenerateHeightMap. Always returns true.
    /// </summary>
    public bool Load( Stream worldDataStream, int filePos )
    {
        int magic, modX, modZ, chunkDim, chunkHeight, numberOfBlocks;
        int[] blocksData;
        // Reads happen under the terrain's IO lock, the same lock Save writes under, so reads here
        // and writes there do not interleave.
        lock (terrain.mIOLock)
        {
            worldDataStream.Position = filePos;
            magic = StreamHelpers.ReadInt32(worldDataStream);
            modX = StreamHelpers.ReadInt32(worldDataStream);
            modZ = StreamHelpers.ReadInt32(worldDataStream);
            chunkDim = StreamHelpers.ReadInt32(worldDataStream);
            chunkHeight = StreamHelpers.ReadInt32(worldDataStream);
            blocksData = StreamHelpers.ReadInt32Array(worldDataStream);
        }

        var bctr = 0;
        var index = xoffset + zoffset + 1;
        // Data is stored x outer, z middle, y inner over the 16 × 64 × 16 interior, the same order
        // Save writes; the array must hold at least 16384 entries.
        for ( var x = 1; x < xdim - 1; x++ )
        {
            for ( var z = 1; z < zdim - 1; z++ )
            {
                for ( var y = 1; y < ydim - 1; y++ )
                {
                    index = get1DIndex( x, y, z );
                    mBlockData[index] = blocksData[bctr];

                    int blockId = blocksData[bctr];
                    var block = materials.blockTypes[blockId];
                    if ( block.mLightColor != Color.black )
                    {
                        // Brightness is the light colour's grayscale times 15, truncated: 0.5
                        // gives 7. Light positions are unpadded in all three axes.
                        AddLight( x - 1, y - 1, z - 1, (byte)( block.mLightColor.grayscale*15 ) );
                    }

                    // Prefab positions keep the padded y, as blockOffset does in
                    // RebuildMeshGeometry.
                    var pos = new Vector3( x - 1, y, z - 1 );
                    // One entry is queued for a block with prefabs; CreateGameObjectsAt itself
                    // creates every prefab of the block.
                    if ( block.chunkLocalPrefabs.Count > 0 )
                    {
                        deferredChunkGameObjects.Enqueue( new Touple<Vector3, BlockBase>( pos, block ) );
                    }

                    bctr++;
                    index += zoffset;
                }
            }
        }
        CurrentChunkState = ChunkState.BlockDataLoaded;
        return true;
    }

    /// <summary>
    /// Scans each interior column from the top padding cell down and records the first non-empty
    /// padded y in heightMap and the largest in maxHeight; columns with no block keep their
    /// previous entry.
    /// </summary>
    public void GenerateHeightMap()
    {
        maxHeight = 0;
        var index = xoffset + zoffset + 1;

        for ( var x = 1; x < xdim - 1; x++ )
        {
            for ( var z = 1; z < zdim - 1; z++ )
            {
                index = get1DIndex( x, ydim - 1, z );
                for ( int y = ydim - 1; y >= 1; y-- )
                {
                    if ( mBlockData[index] != 0 )
                    {
                        maxHeight = Math.Max( maxHeight, y );
                        // Subtraction binds tighter than <<, so this is (z - 1) * 16 + (x - 1).
                        // Setting y to 0 ends the scan of this column.
                        heightMap[( z - 1 << 4 ) + x - 1] = (byte)y;
                        y = 0;
                    }
                    else
                    {
                        index--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Raises the saved event, then, only if dirty, writes the interior block data as a record at
    /// this chunk's file offset, appending a new record the first time.
    /// </summary>
    public void Save()
    {
        terrain.RaiseChunkSavedEvent(this);
        if ( !this.dirty )
        {
            return;
        }
        // 16 × 64 × 16 = 16384 entries, filled in the same x, z, y order Load reads.
        int[] blocksData = new int[sChunkDim*( ydim - 2 )*sChunkDim];

        int bctr = 0;

        for ( int x = 1; x < xdim - 1; x++ )
        {
            for ( int z = 1; z < zdim - 1; z++ )
            {
                for ( int y = 1; y < ydim - 1; y++ )
                {
                    blocksData[bctr] = mBlockData[get1DIndex( x, y, z )];

                    bctr++;
                }
            }
        }

        // Remaining: Save to file database.
        lock ( terrain.mIOLock )
        {
            Stream stream = terrain.worldDataStream;

            int filePos;
            // An unknown chunk is appended at the end of the stream and its offset recorded; a
            // known one is rewritten in place, which keeps working because the record always holds
            // the same number of values.
            if ( !terrain.mChunkFileOffset.TryGetValue( mChunkIndex, out filePos ) )
            {
                filePos = (int)stream.Length;

                terrain.mChunkFileOffset[mChunkIndex] = filePos;
                stream.Position = filePos;
            }
            else
            {
                stream.Position = filePos;
            }

            // Header order must match the reads in Load.
            StreamHelpers.WriteInt32( stream, MAGIC_CHUNK_NUMBER_PC );
            StreamHelpers.WriteInt32( stream, mChunkX );
            StreamHelpers.WriteInt32( stream, mChunkZ );
            StreamHelpers.WriteInt32( stream, sChunkDim );
            StreamHelpers.WriteInt32( stream, ydim - 2 );

            StreamHelpers.WriteInt32Array( stream, blocksData );
            this.dirty = false;
        }
    }

    /// <summary>
    /// The queue is drained, so calling this twice creates no duplicates.
    /// </summary>
    internal void InstantiateDeferredGameObjects()
    {
        while ( deferredChunkGameObjects.Count > 0 )
        {
            var toInstantiate = deferredChunkGameObjects.Dequeue();
            var pos = toInstantiate.mA;
            CreateGameObjectsAt( toInstantiate.mB, pos );
        }
    }

    /// <summary>
    /// Instantiates each prefab of the block as a child of the chunk, placed at the block position
    /// plus the prefab's own position, and records it under pos; repeated calls for one pos add
    /// further instances.
    /// </summary>
    internal void CreateGameObjectsAt( BlockBase block, Vector3 pos)
    {
        foreach (var chunkLocalPrefab in block.chunkLocalPrefabs)
        {
            var instance = (GameObject)Instantiate(chunkLocalPrefab);
            instance.transform.parent = this.transform;
            instance.transform.localPosition = pos + chunkLocalPrefab.transform.position;

            List<GameObject> objectsAtPos;
            if ( !additionalGameObjects.TryGetValue( pos, out objectsAtPos ) )
            {
                objectsAtPos = new List<GameObject>();
                additionalGameObjects[pos] = objectsAtPos;
            }
            objectsAtPos.Add( instance );
        }
    }

    /// <summary>
    /// Destroys everything recorded at pos and leaves the emptied list in the dictionary; unknown
    /// positions are ignored.
    /// </summary>
    internal void DeleteGameObjectsAt( Vector3 pos )
    {
        List<GameObject> objectsAtPos;
        if ( !additionalGameObjects.TryGetValue( pos, out objectsAtPos ) )
        {
            return;
        }
        foreach ( var gameObject in objectsAtPos )
        {
            Destroy( gameObject );
        }
        objectsAtPos.Clear();
    }

    /// <summary>
    /// Block id at a world position with no check that it lies in this chunk: local x and z are
    /// masked, so a position in another chunk reads the matching cell here. x and z are shifted
    /// past the padding, y is not.
    /// </summary>
    public int GetBlock( Vector3 pos )
    {
        Vector3 relativePos = GetPosInChunkCoords( pos );

        var bi = get1DIndex( (int) relativePos.x + 1, (int) relativePos.y, (int) relativePos.z + 1 );

        return mBlockData[bi];
    }

    /// <summary>
    /// Editor gizmos: the boxes from the last Raycast and, with debugBlockLight or debugSunlight, a
    /// label with the light level of every padded cell, 18 × 66 × 18 = 21384 labels; sunlight wins
    /// when both flags are set.
    /// </summary>
    private void OnDrawGizmos()
    {
    Gizmos.color = Color.blue;
        foreach ( Bounds aabb in debugBB )
        {
        Gizmos.DrawWireCube(aabb.center, aabb.size);
        }
        Gizmos.color = Color.red;
        foreach ( Bounds aabb in blockBB )
        {
            Gizmos.DrawWireCube( aabb.center, aabb.size );
        }

        Vector3 chunkpos = transform.position;
        Bounds bounds = new Bounds();
        bounds.SetMinMax( Vector3.zero,
            new Vector3( xdim, ydim, zdim ) );

  if ( debugBlockLight || debugSunlight)
        {
        Vector3 xyz = Vector3.zero;
        
            Vector3 floatOffset = new Vector3(0,ydim-2,0);

        byte[] data = mBlockLights;
                  
            if ( debugSunlight )
            {
                data = mBlockSunLight;
            }
            
            for ( var z = (int)bounds.min.z; z < (int)bounds.max.z; z++ )
            {
                xyz.z = z;
                for ( var x = (int)bounds.min.x; x < (int)bounds.max.x; x++ )
                {
                    xyz.x = x;

                    for ( var y = (int)bounds.min.y; y < (int)bounds.max.y; y++ )
                    {
                        int index = get1DIndex( x, y, z );

                        // Array x maps to unpadded x - 1, so x - 0.5 centres the label on that
                        // block's x; the same holds for z.
                        TextGizmo.Draw( new Vector3( x - 0.5f, y + 0.5f, z - 0.5f ) + chunkpos, string.Empty + data[index] );
                    }
                }
            }
        }
    }
}
