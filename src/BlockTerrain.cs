using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NWCommon;
using System;
using System.Threading;
using NWCommon.Container;
using NWCommon.Exception;
using TerrainGenerators;
using System.IO;

/// <summary>
/// Main class of the terrain handling. Handles the generation and allocation of chunks and manages the visibility of them.
/// </summary>
public class BlockTerrain : MonoBehaviour 
{
    /// <summary>
    /// TerrainGenerationType. Sets the Generation of the World according to the type
    /// </summary>
    public enum TerrainGenerationType
    {
		/// <summary>
		/// Generates a flat sinus world plane
		/// </summary>
        TG_Basic,
		/// <summary>
		/// Generates a world with Hills and Valleys
		/// </summary>
		TG_Extended,
		/// <summary>
		/// Generates a flat world with defined blocks.
		/// </summary>
        TG_FlatLand
    }
	#region Events
	/// <summary>
	/// ModifiedBlocksHandler
	/// </summary>
	public delegate void ModifiedBlocksHandler(object sender, NWCommon.EventArgs<Queue<Touple<Vector3, int>>> e);
	/// <summary>
	/// Notifies that there are modified blocks
	/// If someone modified this event (ModifiedBlocksReceived += YourTerrainChangedListenerDelegate) then the blocks will not change immediatly. 
	/// Instead you have to update them in YourTerrainChangedListenerDelegate(object sender, NWCommon.EventArgs<Queue<Touple<Vector3, int>>> e) 
	/// by calling SetBlockReal for each queued block
	/// </summary>
	public event ModifiedBlocksHandler ModifiedBlocksReceived;
	/// <summary>
	/// notifies that a new Chunk is loaded
	/// </summary>
	public event EventHandler<NWCommon.EventArgs<Chunk>> ChunkDataLoaded;
	/// <summary>
	/// notifies that a chunk state was saved into the stream
	/// </summary>
	public event EventHandler<NWCommon.EventArgs<Chunk>> ChunkSaved;
	/// <summary>
	/// notifies that a chunk gameObjectes are released to the chunkPool
	/// </summary>
	public event EventHandler<NWCommon.EventArgs<Chunk>> ChunkReleased;
	#endregion
	#region MultiThreading
	private bool m_IsDone = true;
	object m_Handle = new object();
	
	/// <summary>
	/// Start the Threads
	/// </summary>
	private void StartThreads()
	{
		threadPool = new List<ChunkWorkerThread>();
		for (int i = 0; i < threadCount; i++)
		{
			ChunkWorkerThread thread = new ChunkWorkerThread(i, ProcessQueue);
			threadPool.Add(thread);
		}
	}
	/// <summary>
	/// Stop the Threads
	/// </summary>
	private void StopThreads()
	{
		if (threadPool != null)
		{
			foreach (ChunkWorkerThread thread in threadPool)
			{
				thread.Running = false;
			}
			bool isAnyActive = true;
			while(isAnyActive)
			{
				isAnyActive = false;
				ChunkWorkerThread.Sleep(10);
				foreach (ChunkWorkerThread thread in threadPool)
				{
					if (thread.Running || thread.Start)
					{
						isAnyActive = true;
						break;
					}
				}
			}
			threadPool.Clear();
		}
	}
	#endregion
	public void Close()
	{
		ClearChunks();
		if (worldDataStream != null)
			ApplicationStorage.Close(worldDataStream);
		worldDataStream = null;
	}

	/// <summary>
	/// Initializing the chunks and starts the thread
	/// </summary>
    public void Init()
    {
        mNonDetermRand = new NWRandom();
        if (terrainSolid.mainTexture)
            terrainSolid.mainTexture.mipMapBias = textureBias;
        mChunkFileOffset = new Dictionary<long, int>();
        mChunkHashMap = new Dictionary<long, Chunk>();
        visibleChunks = new List<long>();
        if (useMultiThreading)
            StartThreads();
        // long.MinValue can never equal a real key, so the first update always treats the target
        // as having moved.
        lastActiveIndex = long.MinValue; // so the chunks will be inited!
        // 2^16 = 65536 chunks per axis. The key for any in-range coordinate pair is below 2^32, so
        // it fits easily in a long.
        mMaxWorldChunkCountPerDimension = (long)Mathf.Pow(2, 16);
        mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
        mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension;

		chunkBBSize = new Vector3( BlockData.CHUNK_DEPTH, Chunk.ydim - 2, BlockData.CHUNK_HORIZONTAL);
        chunkCenterOffset = chunkBBSize * 0.5f;
        // These nine offsets address a 3x3 block of chunks in key space. The order is row z-1,
        // then row z, then row z+1, each from x-1 to x+1. Index 4 is the chunk itself.
        // ConnectChunks, the neighbour rebuild mapping and RebuildChunks all depend on this order.
        neighbourIndexOffsets[0] = -1 - mMaxWorldChunkCountPerDimension;
        neighbourIndexOffsets[1] = -mMaxWorldChunkCountPerDimension;
        neighbourIndexOffsets[2] = 1 - mMaxWorldChunkCountPerDimension;

        neighbourIndexOffsets[3] = -1;
        neighbourIndexOffsets[4] = 0;
        neighbourIndexOffsets[5] = 1;

        neighbourIndexOffsets[6] = -1 + mMaxWorldChunkCountPerDimension; 
        neighbourIndexOffsets[7] = mMaxWorldChunkCountPerDimension;      
        neighbourIndexOffsets[8] = 1 + mMaxWorldChunkCountPerDimension;

        // This needs the chunk sizes from BlockData. It must run before RebuildChunks is used.
        InitNeighbourRebuildMapping();
        if (materials != null && !materials.Compiled)
        {
            materials.Compile();
        }
        // Cache the Material of the Mesh Pipeline
        Chunk.materials = materials;
        // This fills the static radius tables. It must run after the neighbour offsets are set,
        // because the circle ring tables are built from them.
        PreCalcRadiusOffsets();
        // The generator array is indexed by the enum value. Adding an enum member needs a matching
        // generator entry here, or that slot stays null.
        int terrainGenCount = NWPlatformSpecific.GetEnumCount(typeof(TerrainGenerationType));
        terrainGenerators = new TerrainGenerators.TerrainGenBase[terrainGenCount];
        terrainGenerators[(int)TerrainGenerationType.TG_Basic] = new BasicTerrain(seed, baseHeight);
        terrainGenerators[(int)TerrainGenerationType.TG_Extended] = new ExtendedTerrain(seed, baseHeight);
        terrainGenerators[(int)TerrainGenerationType.TG_FlatLand] = new FlatLand(seed, baseHeight, new int[] { 2, 3, 4 });
        SimplexNoise.Init(seed);
    }
    #region helperMethods
    /// <summary>
    /// Get the Unique Key by the chunk coords
    /// </summary>
    /// <param name="chunkX"></param>
    /// <param name="chunkZ"></param>
    /// <returns></returns>
    public static long GetIndexByChunkCoord(int chunkX, int chunkZ)
    {
        // Keys are chunkX + 32768 + (chunkZ + 32768) * 65536 when Init has set the size to 65536.
        // So chunk (0,0) maps to 2147516416, and chunk (1,0) maps to 2147516417. Coordinates
        // outside -32768..32767 wrap into another row. Before Init runs the size is 0, and every
        // key collapses to chunkX.
        return chunkX + mMaxWorldChunkCountPerDimensionHalf + (chunkZ + mMaxWorldChunkCountPerDimensionHalf) * mMaxWorldChunkCountPerDimension;
    }
    /// <summary>
    /// Gets the unique key by the position
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public long GetIndexByPosition(Vector3 pos)
    {
        Vector3 chunk = Chunk.GetChunkPos(pos);
        return GetIndexByChunkCoord((int)chunk.x, (int)chunk.z);
    }

    /// <summary>
    /// Gets the chunk coords by the key
    /// </summary>
    /// <param name="index">unique chunk key</param>
    /// <param name="chunkX">x coordinate</param>
    /// <param name="chunkZ">z coordinate</param>
    public void GetChunkCoordByIndex(long index, out int chunkX, out int chunkZ)
    {
        // This reverses GetIndexByChunkCoord. Integer division gives the row, which is chunkZ, and
        // the remainder gives chunkX. The keys are non-negative for coordinates in range, so
        // truncating division behaves like floor here.
        chunkZ = (int)(index / (mMaxWorldChunkCountPerDimension) - mMaxWorldChunkCountPerDimensionHalf);
        chunkX = (int)(index - ((chunkZ + mMaxWorldChunkCountPerDimensionHalf) * (mMaxWorldChunkCountPerDimension)) - mMaxWorldChunkCountPerDimensionHalf);
    }
    #endregion helperMethods
    #region precaluclations
    /// <summary>
    /// Pre Calculate the offsets of the circles with different radiuses so they do not have to be recalculated during the gameplay
    /// </summary>
    public void PreCalcRadiusOffsets()
    {
        // Each offset within a square of half-width maxVisibilityRange is stored under its
        // distance from the centre. The scan below reads them from index 0 upward and assumes they
        // come out sorted by that distance.
        BinaryArray<float, Vector2> tmpConstruct = new BinaryArray<float, Vector2>();
        for (int x = -maxVisibilityRange; x <= maxVisibilityRange; x++)
        {
            for (int z = -maxVisibilityRange; z <= maxVisibilityRange; z++)
            {
                Vector2 offset = new Vector2(x, z);
                float dist = offset.magnitude;
                tmpConstruct.Add(dist, offset);
            }
        }

        int taskedRadius = 0;
        int count = 0;
        List<Vector2> offsets = new List<Vector2>();
        List<long> indexes = new List<long>();

        // This sweep builds a cumulative set for each radius r, holding every offset with distance
        // < r. For example, r=1 holds only (0,0), and r=2 adds the 8 offsets at distances 1 and
        // 1.41. Entries exist only for 0..maxVisibilityRange-1, so visibilityRange must stay below
        // maxVisibilityRange.
        while (taskedRadius < maxVisibilityRange)
        {
            Vector2 cur = tmpConstruct.ValueList[count];
            float dist = tmpConstruct.KeyList[count];
            if (dist < (taskedRadius))
            {
                offsets.Add(cur);
                // This is the offset in key space, dx + 65536*dz. Adding it to a centre key gives
                // the neighbour's key without decoding the centre.
                long index = (int)cur.x + mMaxWorldChunkCountPerDimension * (int)cur.y;
                indexes.Add(index);
                count++;
            }
            else
            {
                mRadiusOffsets[taskedRadius] = offsets.ToArray();
                mRadiusIndexOffsets[taskedRadius] = indexes.ToArray();
                taskedRadius++;
            }
        }
        // Radius 0 is replaced by the centre chunk alone. Without this, the sweep above would
        // leave it empty.
        mRadiusOffsets[0] = new Vector2[] { Vector2.zero };
        mRadiusIndexOffsets[0] = new long[] { 0 };
        taskedRadius = 0;
        // For each radius this builds a ring of keys, one step outside the filled set, taken from
        // the 3x3 neighbours of its members. Entries exist only up to maxVisibilityRange-2.
        // Duplicates can appear in the ring.
        while (taskedRadius < maxVisibilityRange - 1)
        {
            List<long> localIndexes = new List<long>();
            HashSet<long> known = new HashSet<long>(mRadiusIndexOffsets[taskedRadius]);
            List<long> toCheck = new List<long>(mRadiusIndexOffsets[taskedRadius]);
            // Members of radius r-2 sit well inside the set, so their neighbours are all already
            // known. Dropping them from the check list only saves work.
            if (taskedRadius > 2)
            {
                long[] lastCircle = mRadiusIndexOffsets[taskedRadius - 2];
                for (int i = 0; i < lastCircle.Length - 1; i++)
                {
                    toCheck.Remove(lastCircle[i]);
                }
            }
            for (int index = toCheck.Count - 1; index >= 0; index--)
            {
                long cur = toCheck[index];
                for (int curNeighbour = 0; curNeighbour < 9; curNeighbour++)
                {
                    long neighbourIndex = neighbourIndexOffsets[curNeighbour] + cur;
                    if (!known.Contains(neighbourIndex))
                        localIndexes.Add(neighbourIndex);
                }
            }
            mCircleIndexOffsets[taskedRadius] = localIndexes.ToArray();
            taskedRadius++;
        }
    }
    #endregion precalculations
    #region worldInternals
    /// <summary>
    /// Inits the data streams and precalculated the locations of the chunks on the data streams
    /// </summary>
    /// <param name="s"></param>
    public void InitFromDataStream(Stream s)
    {
		// The chunk height is forced to 66 layers here, which is 64 usable plus 2 extra. The
		// record size below assumes this value.
		Chunk.ydim = 66;
		int headerLength = 20;
		// Each record is a 20-byte header of five Int32 values, followed by 4 * (256 * 64 + 1) =
		// 65540 bytes. The header's length fields are read but not used to skip, so every record
		// must have exactly this size.
		int blockLength = 4 * (256 * (Chunk.ydim - 2)  + 1);
        worldDataStream = s;
        worldDataStream.Position = 0;
        long lastPosition = 0;
        while (worldDataStream.Position < worldDataStream.Length)
        {
            lastPosition = worldDataStream.Position;
            Int32 version = StreamHelpers.ReadInt32(worldDataStream);
            int chunkX = StreamHelpers.ReadInt32(worldDataStream);
            int chunkZ = StreamHelpers.ReadInt32(worldDataStream);
			int blockDataLength = StreamHelpers.ReadInt32(worldDataStream);
            int heightMapDataLength = StreamHelpers.ReadInt32(worldDataStream);         
            long key = GetIndexByChunkCoord(chunkX, chunkZ);
            // Only the record's start offset is kept. The chunk's Load call reads the record again
            // from there later.
            mChunkFileOffset[key] = (int)lastPosition;
			worldDataStream.Position += blockLength;
        }
        worldDataStream.Position = 0;
    }

    internal bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, bool ignoreNonWalkable, bool returnSubBlockPosition)
    {
        hitInfo = new RaycastHit();
        if (ray.direction == Vector3.zero)
            return false;
        RaycastHit nearest = new RaycastHit();
        bool nearestValid = false;
        float distanceToCheck = distance;
        Vector3 direction = ray.direction;
        // Normalize on a property copy of the struct leaves the ray unchanged. The original
        // direction is restored at the end either way.
        if (ray.direction != Vector3.zero)
            ray.direction.Normalize();
        foreach (long index in visibleChunks)
        {
            Chunk curChunk = null;
            // Every visible chunk is tested, and the closest hit is kept. The distance is not
            // narrowed as hits are found.
            if (mChunkHashMap.TryGetValue(index, out curChunk) &&
                curChunk.Raycast(ray, out hitInfo, distanceToCheck, ignoreNonWalkable, returnSubBlockPosition))
            {
                float nearestDist = nearest.distance;
                float curDist = hitInfo.distance;
                if (!nearestValid || (nearestValid && curDist < nearestDist))
                {
                    nearest = hitInfo;
                    nearestValid = true;
                }
            }
        }
        ray.direction = direction;
        hitInfo = nearest;
        return nearestValid;
    }

    #endregion worldInternals

    #region Properties
    /// <summary>
    /// Is the terrain data loaded
    /// </summary>
    public bool IsDone
    {
        get
        {
            bool res = false;
            // Worker threads and the main thread can both touch this flag, so reads and writes
            // share one lock.
            lock (m_Handle)
            {
                res = m_IsDone;
            }
            return res;
        }
        set
        {
            lock (m_Handle)
            {
                m_IsDone = value;
            }
        }
    }
    /// <summary>
    /// Is the terrain still working
    /// </summary>
    public bool Loading
    {
        get
        {
            // These lists are read without their locks. The value is only a hint while workers are
            // running.
            return chunksToFinish.Count > 0 || chunksToProcess.Count > 0;
        }
    }
    /// <summary>
    /// Is the terrain initializd
    /// </summary>
    public bool Initialized
    {
        get
        {
            return mChunkHashMap != null && mChunkHashMap.Count > 0;
        }
    }
    /// <summary>
    /// Terminates all pending work and makes shure that the stuff has space
    /// </summary>
    public void FlushWorkingQueues()
    {
        // The loop gives up after 100 update passes in a row that changed neither queue. This
        // prevents hanging forever if the queues never empty.
        int idlePassesLeft = 100;
        InternalUpdate();
        while (idlePassesLeft > 0 && Loading)
        {
            int toProcess = chunksToProcess.Count, toFinish = chunksToFinish.Count;
            InternalUpdate();
            if (toProcess == chunksToProcess.Count && toFinish == chunksToFinish.Count)
                idlePassesLeft--;
            else
                idlePassesLeft = 100;
            ChunkWorkerThread.Sleep(5);
        }
    }
    #endregion Properties
    #region updating
    /// <summary>
    /// Check if the threadpool size was changed and the threads are still running
    /// </summary>
    private void CheckThreadPool()
    {
        // The thread count is kept within 1..256 so that the pool size and the buffer limit in
        // ProcessQueue stay sane.
        threadCount = Mathf.Clamp(threadCount, 1, 256);
        if (useMultiThreading)
        {
            if (threadPool == null || threadPool.Count == 0)
            {
                StartThreads();
            }
        }
        if (!useMultiThreading)
        {
            if (threadPool != null && threadPool.Count > 0)
            {
                StopThreads();
            }
        }
    }

    /// <summary>
    /// just debug method
    /// </summary>
    /// <param name="i"></param>
    private void PrintFileAndLineNumber(int i)
    {
    }
    /// <summary>
    /// Cleanup
    /// </summary>
    private void CleanupVolatileChunks()
    {
        while (volatileChunks.Count > 0)
        {
            Chunk cur = volatileChunks[0];
            volatileChunks.RemoveAt(0);

            // A temporary chunk that has since become visible is kept in the map. It is only
            // dropped from the volatile list.
            if (visibleChunks.Contains(cur.mChunkIndex))
            {
                continue;
            }
            else
            {
                Chunk toRelease = mChunkHashMap[cur.mChunkIndex];
                if (ChunkSaved != null)
                    ChunkSaved(this, new NWCommon.EventArgs<Chunk>(toRelease));
                UnityEngine.Debug.Log("Remove Volatile " + toRelease.ToString2());
                toRelease.Release();
                chunkPool.Enqueue(toRelease);
                mChunkHashMap.Remove(cur.mChunkIndex);
            }
        }
    }
    private void CleanupChunkMap()
    {
        // The keys are copied first because the loop removes entries from the dictionary.
        List<long> toRemove = new List<long>( mChunkHashMap.Keys);
        foreach (long key in toRemove)
        {
            if (visibleChunks.Contains(key))
            {
                continue;
            }
            else
            {
                Chunk toRelease = mChunkHashMap[key];
                if (ChunkSaved != null)
                    ChunkSaved(this, new NWCommon.EventArgs<Chunk>(toRelease));
                toRelease.Release();
                chunkPool.Enqueue(toRelease);
                mChunkHashMap.Remove(key);
            }
        }
    }
    /// <summary>
    /// Get the Chunk Containing the spacified position
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public Chunk GetChunkByPos(Vector3 pos)
    {
        long key = GetIndexByPosition(pos);
		Chunk chunk = null;
        mChunkHashMap.TryGetValue(key, out chunk);
		return chunk;
    }
	/// <summary>
	/// Gets a chunk and updates the position to the corresponding block position inside that chunk.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="targetChunk">Target chunk returns null if chunk does not exist.</param>
	public void GetChunkNormalizedPosition(ref int x, ref int y, ref int z, out Chunk targetChunk)
	{
		targetChunk = null;
		// Division in C# truncates toward zero. The decrement below turns it into floor division.
		// For example, x=-1 gives chunk -1 at local 15 with 16-wide chunks, and x=-16 gives chunk
		// -1 at local 0.
		int lChunkX = x / BlockData.CHUNK_DEPTH;
		int lChunkZ = z / BlockData.CHUNK_HORIZONTAL;

		if (x < 0 && x % BlockData.CHUNK_DEPTH != 0)
			lChunkX--;
		if (z < 0 && z % BlockData.CHUNK_HORIZONTAL != 0)
			lChunkZ--;

		x = x - lChunkX * BlockData.CHUNK_DEPTH;
		z = z - lChunkZ * BlockData.CHUNK_HORIZONTAL;

		// y is clamped into 0..sChunkHeight-1 instead of being rejected.
		y = y < 0 ? 0 : y > Chunk.sChunkHeight - 1 ? Chunk.sChunkHeight - 1 : y;

		long key = GetIndexByChunkCoord(lChunkX, lChunkZ);
		mChunkHashMap.TryGetValue(key, out targetChunk);
	}
    /// <summary>
    /// Set the block at the specified position to the new block id. Creates new Chunks if necessary.
	/// If ModifiedBlocksReceived has subscribers then use SetBlock to enqueue the block into the "modifiedBlocks" queue instead of directly setting it
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="newBlockID"></param>
    /// <returns></returns>
    public Chunk SetBlock(Vector3 pos, int newBlockID)
    {
		// When anyone subscribes, the change is only queued here. InternalUpdate hands the queue
		// to the subscribers once, then clears it, so they must apply the changes by calling
		// SetBlockReal inside the handler.
		if (ModifiedBlocksReceived != null)
		{
			modifiedBlocks.Enqueue(new Touple<Vector3, int>(pos, newBlockID));
			return null;
		}
		return SetBlockReal(pos, newBlockID);
		
    }
	/// <summary>
	/// Sets the block.
	/// </summary>
	/// <param name="pos">The position.</param>
	/// <param name="newBlockID">The new block identifier.</param>
	/// <returns></returns>
	public Chunk SetBlockReal(Vector3 pos, int newBlockID)
	{
		Vector3 chunkPos = Chunk.GetPosInChunkCoords(pos);

		int chunkXCoord = (int)chunkPos.x;
		int chunkZCoord = (int)chunkPos.z;
		int y = (int)chunkPos.y;

		long key = GetIndexByPosition(pos);
		bool created;
		// Writing into a chunk that is not loaded creates it and loads it. The new chunk goes on
		// the volatile list so it can be released later if it never becomes visible.
		Chunk chunk = FindOrCreateChunk(key, out created);

		if (created)
		{
			LoadOrGenerateChunk(chunk);
			if (!volatileChunks.Contains(chunk))
				volatileChunks.Add(chunk);
			UnityEngine.Debug.LogWarning("Volatile? " + chunk.ToString2());
		}

		// Block data has a one-block border on x and z, so local coordinate c is stored at c+1.
		int blockIndex = Chunk.get1DIndex(chunkXCoord  +1, y, chunkZCoord + 1);
		chunk.maxHeight = Math.Max(y, chunk.maxHeight);
		// The height map is 16 wide and indexed x + z*16. It only rises: clearing a block does not
		// lower it.
		chunk.heightMap[chunkXCoord + chunkZCoord * Chunk.sChunkDim] = Math.Max(y, chunk.heightMap[chunkXCoord + chunkZCoord * Chunk.sChunkDim]);
		chunk.mBlockData[blockIndex] = newBlockID;
		chunk.dirty = true;

		return chunk;
	}
	/// <summary>
	/// Gets the block id at the specified position. Creates new Chunks if necessary.
	/// </summary>
	/// <param name="pos">The position.</param>
	/// <returns></returns>
	public int GetBlock(Vector3 pos)
	{
		long key = GetIndexByPosition(pos);
		bool created;
		Chunk chunk = FindOrCreateChunk(key, out created);

		if (created)
		{
			LoadOrGenerateChunk(chunk);
			if (!volatileChunks.Contains(chunk))
				volatileChunks.Add(chunk);
			UnityEngine.Debug.LogWarning("Volatile? " + chunk.ToString2());
		}

		Vector3 chunkPos = Chunk.GetPosInChunkCoords(pos);
		return chunk.mBlockData[Chunk.get1DIndex((int)chunkPos.x + 1, (int)chunkPos.y, (int)chunkPos.z + 1)];
	}
    /// <summary>
    /// Imports .mca files - but Currently not implemented!
    /// </summary>
    public void ImportMCA()
    {
    }
    #endregion updating

    #region propreties


    /// <summary>
    /// Gets or sets the visibility range of the terrain
    /// </summary>
    public int VisibilityRange
    {
        get
        {
            return visibilityRange;
        }
        set
        {
            visibilityRange = value;
            // MaxValue differs from every real key, so the next update rebuilds the visible set.
            lastActiveIndex = long.MaxValue;
			System.GC.Collect();
        }

    }
    public bool UseMultiThreading
    {
        get
        {
            return useMultiThreading;
        }
        set
        {
            useMultiThreading = value;
        }
    }
    public NWRandom NonDetermRand
    {
        get
        {
            return mNonDetermRand;
        }
    }
    #endregion propreties
    #region cleanup
    void OnApplicationQuit()
    {
		ClearChunks();
	}
	#endregion cleanup
	/// <summary>
	/// Clears the chunks.
	/// </summary>
	public void ClearChunks()
	{
		// Workers are stopped before the queues and map are cleared, so no thread touches chunks
		// while they are being released.
		StopThreads();
		chunkPool.Clear();
		chunksToFinish.Clear();
		chunksToProcess.Clear();
		chunksToProcessQueued.Clear();
		if (mChunkHashMap != null)
		{
			foreach (Chunk c in mChunkHashMap.Values)
			{
				c.Release();
			}
			mChunkHashMap.Clear();
		}
		if (mChunkFileOffset != null)
		{
			mChunkFileOffset.Clear();
		}
		Chunk[] chunks = GetComponentsInChildren<Chunk>(true);
		for(int i=0;i<chunks.Length;i++)
		{
			Chunk c = chunks[i];
			if (c.ownsGeometryBuffer)
				c.FreeGeometryBuffer();
			// Every Chunk child is destroyed, inactive and pooled ones included. Pooled chunks were
			// already removed from the queue above.
			DestroyImmediate(chunks[i].gameObject);
		}
		Chunk.geomBuffers.Clear();
        lastActiveIndex = long.MaxValue;
	}
	int lastVisibilityRange = 0;
	/// <summary>
	/// Unity Update
	/// </summary>
    void Update()
    {
		if (lastVisibilityRange != visibilityRange)
		{
			lastActiveIndex = long.MaxValue;
            lastVisibilityRange = visibilityRange;
			// For example, range 4 with 16-block chunks gives fog from 32 to 80 units. The
			// division is integer division, so range 1 starts the fog at 0.
			RenderSettings.fogStartDistance = visibilityRange / 2 * BlockData.CHUNK_DEPTH;
			RenderSettings.fogEndDistance = (visibilityRange+1) * BlockData.CHUNK_DEPTH;
		}
        InternalUpdate();
    }
    #region worldMain
    /// <summary>
    /// gets a chunk and creates new ones if nto allready loaded
    /// </summary>
    /// <param name="chunkIndex"></param>
    /// <returns></returns>
    Chunk FindOrCreateChunk(long chunkIndex, out bool newlyCreated)
    {
        newlyCreated = false;
        Chunk res;
        if (!mChunkHashMap.TryGetValue(chunkIndex, out res))
        {
            // Pooled chunks are reused before a new prefab is instantiated. A reused chunk keeps
            // no key, because Init assigns the new one.
            if (chunkPool.Count > 0)
            {
                res = chunkPool.Dequeue();
                res.gameObject.SetActive(true);
            }
            else
            {
                res = ((GameObject)GameObject.Instantiate(chunkPrefab, Vector3.zero, Quaternion.identity)).GetComponent<Chunk>();
                chunkcount++;
            }
			res.transform.parent = this.transform;
            int x, z;
            GetChunkCoordByIndex(chunkIndex, out x, out z);
            res.Init(this, x, 0, z, chunkIndex);
            mChunkHashMap[chunkIndex] = res;
			res.gameObject.layer = this.gameObject.layer;
            newlyCreated = true;
        }
        return res;
    }
    Chunk FindOrCreateChunk(long chunkIndex)
    {
        bool dummy;
        return FindOrCreateChunk(chunkIndex, out dummy);
    }
    /// <summary>
    /// loads the data from the data stream
    /// </summary>
    /// <param name="chunkToLoad"></param>
    internal void LoadOrGenerateChunk(Chunk chunkToLoad)
    {
        int index;
        // Chunks that were stored in the world file are read from it. All others are generated and
        // marked not dirty, so generated terrain is never treated as changed.
        if (mChunkFileOffset.TryGetValue(chunkToLoad.mChunkIndex, out index))
        {
            chunkToLoad.Load(worldDataStream, index);
			
        }
        else
        {
            terrainGenerators[(int)mChunkGenerationType].GenerateChunk(chunkToLoad);
            chunkToLoad.dirty = false;
            chunkToLoad.CurrentChunkState = Chunk.ChunkState.BlockDataLoaded;
        }
        chunkToLoad.GenerateHeightMap();
    }
    /// <summary>
    /// Connects the neighbours of a chunk
    /// </summary>
    /// <param name="ch"></param>
    /// <returns></returns>
    private bool ConnectChunks(Chunk ch)
    {
        // Missing neighbours are stored as null. The result is false if any of the nine, including
        // the chunk itself, is absent.
        bool res = true;
        for (int i = 0; i < 9; i++)
        {
            long key = neighbourIndexOffsets[i] + ch.mChunkIndex;
            Chunk nch;
            if (!mChunkHashMap.TryGetValue(key, out nch))
                res = false;
            ch.chunkNeighbours[i] = nch;
        }
        return res;
    }
    /// <summary>
    /// Processes the queue
    /// </summary>
    private void ProcessQueue()
    {
        {
			Chunk cur = null; 
			
			// Workers hold back when more geometry buffers are in use than there are threads. This
			// limits memory use.
			if (useMultiThreading && Chunk.activeBuffers > Math.Max(1, threadCount))
			{
				Thread.Sleep(5);
                return;
			}
			bool chunkExists = false;
			Chunk.ChunkState curState = Chunk.ChunkState.UnInitialized;
            lock (mProcessLock)
            {
                if (chunksToProcess.Count > 0)
                {
					chunkExists = mChunkHashMap.TryGetValue(chunksToProcess[0], out cur);
					// A key that is no longer in the map is dropped without reading a state.
					if (chunkExists)
						curState = cur.CurrentChunkState;
                    chunksToProcess.RemoveAt(0);
                }
            }
			
			if (!chunkExists)
			{
				if (useMultiThreading)
					Thread.Sleep(5);
                return;
			}
			// The state is read again after the lock, so a change made on the main thread in
			// between is what gets processed.
			Thread.Sleep(multiThreadDelayMS);
            switch (cur.CurrentChunkState)
            {
                case Chunk.ChunkState.UnInitialized:
                    LoadOrGenerateChunk(cur);
                    break;
				case Chunk.ChunkState.WaitingForRelight:
					cur.GetGeometryBuffer();
					cur.InitLightPropagation(true);
					cur.PropagateLight(true);
					cur.InitLightPropagation(false);
					cur.PropagateLight(false);
					cur.BlendInNeighbourChunks();
					cur.Relight();
					break;
				case Chunk.ChunkState.WaitingForRecolor:
					cur.GetGeometryBuffer();
					cur.Relight();
					break;
				case Chunk.ChunkState.NeighboursLoaded:
					cur.GetGeometryBuffer();
					cur.InitLightPropagation(true);
					cur.PropagateLight(true);
					cur.InitLightPropagation(false);
					cur.PropagateLight(false);
					cur.BlendInNeighbourChunks();
					cur.Relight();
					cur.RebuildMeshGeometry();
                    break;
                default:
                    UnityEngine.Debug.LogError("!!!!!!!!!!!!!! Job : " + cur.ToString2() + " State = " + cur.CurrentChunkState);
                    break;
            }
            // Finished chunks go back to the main thread. Unity objects such as meshes and
            // GameObjects are touched only in InternalUpdate.
            lock (mFinishLock)
            {
                chunksToFinish.Add(cur);
            }
        }
    }
    /// <summary>
    /// Knows the neighbours of already loaded state so they can update themself
    /// </summary>
    /// <param name="ch"></param>
    private void InformNeighbours(Chunk ch)
    {
        for (int i = 0; i < ch.chunkNeighbours.Length; i++)
        {
            Chunk curNeighbour = ch.chunkNeighbours[i];
            if (curNeighbour == null)
                continue;
            curNeighbour.informCount++;
            // A neighbour moves forward only once all of its own neighbours are loaded and it is
            // still behind NeighboursLoaded. The front of the queue gives it priority.
            if (curNeighbour.NeighboursLoaded && curNeighbour.CurrentChunkState < Chunk.ChunkState.NeighboursLoaded)
            {
                curNeighbour.CurrentChunkState = Chunk.ChunkState.NeighboursLoaded;
                AddChunkToProcessQueue(curNeighbour, false);
            }
        }
    }

    /// <summary>
    /// simple version to load the terrain
    /// </summary>
    /// <returns></returns>
    public IEnumerator InternalUpdateSimple()
    {
        Vector3 activePos = Vector3.zero;
        if (activeTarget != null)
            activePos = activeTarget.position;
        Vector3 activePosChunk = Chunk.GetChunkPos(activePos);
        int activeChunkX = (int)activePosChunk.x;
        int activeChunkZ = (int)activePosChunk.z;
        long activeIndex = GetIndexByChunkCoord(activeChunkX, activeChunkZ);
        // yield return null does not stop the method. Execution continues on the next frame
        // anyway.
        if (activeIndex == lastActiveIndex)
        {
            yield return null;
        }
        lastActiveIndex = activeIndex;
        long[] radiusIndexOffsets = mRadiusIndexOffsets[visibilityRange];
        long[] circleNeighbourIndexOffsets = mCircleIndexOffsets[visibilityRange];

        //Load border Chunks (for connecting the mesh)
        neededChunks.Clear();

        for (int curNIndex = 0; curNIndex < circleNeighbourIndexOffsets.Length; curNIndex++)
        {
            long neighbourIndex = activeIndex + circleNeighbourIndexOffsets[curNIndex];
            neededChunks.Add(neighbourIndex);
            Chunk ch = FindOrCreateChunk(neighbourIndex);
            if (ch.CurrentChunkState < Chunk.ChunkState.BlockDataLoaded)
            {
                LoadOrGenerateChunk(ch);
                ch.InstantiateDeferredGameObjects();
                RaiseChunkLoadedEvent(ch);
            }
            


        }
        visibleChunks.Clear();
        for (int curVisIndex = 0; curVisIndex < radiusIndexOffsets.Length; curVisIndex++)
        {
            long visibleIndex = activeIndex + radiusIndexOffsets[curVisIndex];
            Chunk ch = FindOrCreateChunk(visibleIndex);
            if (ch.CurrentChunkState < Chunk.ChunkState.BlockDataLoaded)
            {
                LoadOrGenerateChunk(ch);
                ch.InstantiateDeferredGameObjects();
                RaiseChunkLoadedEvent(ch);
            }
            
            visibleChunks.Add(visibleIndex);
        }
        CleanupStuff();
        // This simple path lights and meshes each chunk on the calling thread, one chunk per
        // frame.
        for (int curVisIndex = 0; curVisIndex < visibleChunks.Count; curVisIndex++)
        {
            Chunk ch = mChunkHashMap[visibleChunks[curVisIndex]];
            ConnectChunks(ch);
            if (ch.CurrentChunkState < Chunk.ChunkState.Lighted)
            {
				UnityEngine.Debug.Log(ch.ToString2());
                ch.GetGeometryBuffer();
				ch.InitLightPropagation(true);
				ch.PropagateLight(true);
				ch.InitLightPropagation(false);
                ch.PropagateLight(false);
				ch.BlendInNeighbourChunks();
                ch.Relight();
                ch.RebuildMeshGeometry();
                ch.FinishRebuild();
                ch.FinishRelight();
                ch.FreeGeometryBuffer();
                yield return null;
            }
            ch.GetComponent<Renderer>().enabled = true;
        }
    }
    /// <summary>
    /// cleanup
    /// </summary>
    private void CleanupStuff()
    {
        List<Chunk> toRemove = new List<Chunk>(mChunkHashMap.Values);
        foreach (Chunk ch in toRemove)
        {
            if (visibleChunks.Contains(ch.mChunkIndex))
            {
                continue;
            }
            else
            {
                ch.GetComponent<Renderer>().enabled = false;
                if (neededChunks.Contains(ch.mChunkIndex))
                    continue;
                long chunkIndex = ch.mChunkIndex;
                chunksToProcess.Remove(chunkIndex);
                chunksToFinish.Remove(ch);
                ch.Release();
                if (ch.ownsGeometryBuffer)
                    ch.FreeGeometryBuffer();
                chunkPool.Enqueue(ch);
                mChunkHashMap.Remove(chunkIndex);
            }
        }
    }
    /// <summary>
    /// The sophisticated heatseeking missile terrain updator
    /// </summary>
    /// <returns></returns>
    public int InternalUpdate()
    {
        if (worldDataStream == null)
        {
            return -2;
        }
        CheckThreadPool();
		// The queued changes are cleared whether or not anyone handled them.
		if (ModifiedBlocksReceived != null && modifiedBlocks.Count > 0)
		{
			ModifiedBlocksReceived(this, new NWCommon.EventArgs<Queue<Touple<Vector3,int>>>(modifiedBlocks));
		}
		modifiedBlocks.Clear();
        Vector3 activePos = Vector3.zero;
        if (activeTarget != null)
            activePos = activeTarget.position;
        Vector3 activePosChunk = Chunk.GetChunkPos(activePos);
        int activeChunkX = (int)activePosChunk.x;
        int activeChunkZ = (int)activePosChunk.z;
        long activeIndex = GetIndexByChunkCoord(activeChunkX, activeChunkZ);
        if (!useMultiThreading)
            ProcessQueue();
        else
        {

            bool startNext = true;
            // Nothing new is started while any worker still has its Start flag set. That means the
            // previous batch has not been picked up yet.
            foreach (ChunkWorkerThread th in threadPool)
            {
                if (th.Start)
                {
                    startNext = false;
                    break;
                }
            }
            if (!startNext)
                return -1;

        }
        // Math.Min(1, threadCount) is always 1 because threadCount is at least 1. At most one
        // finished chunk is taken per frame.
        int maxUpdates = Math.Min(1, threadCount);
		if(!useMultiThreading)
			maxUpdates = 1;
		
		for (;maxUpdates > 0  && chunksToFinish.Count > 0;maxUpdates--)
        {
            Chunk finishedChunk = chunksToFinish[0];
            chunksToFinish.RemoveAt(0);
            switch (finishedChunk.CurrentChunkState)
            {
                case Chunk.ChunkState.BlockDataLoaded:
                    finishedChunk.InstantiateDeferredGameObjects();
                    RaiseChunkLoadedEvent(finishedChunk);
                    InformNeighbours(finishedChunk);
                    break;
				case Chunk.ChunkState.NeighboursLoaded:
				case Chunk.ChunkState.Lighted:
                    InformNeighbours(finishedChunk);
                    break;
				case Chunk.ChunkState.FinishGeometryBuild:
					finishedChunk.FinishRebuild();
					finishedChunk.FinishRelight();
					finishedChunk.FreeGeometryBuffer();
                    break;
                case Chunk.ChunkState.FinishLight:
					finishedChunk.FinishRelight();
					finishedChunk.FreeGeometryBuffer();
                    break;
                default:
                    UnityEngine.Debug.Log("--- finishChunk : " + finishedChunk.ToString2() + " State = " + finishedChunk.CurrentChunkState);
					finishedChunk.FreeGeometryBuffer();
                    break;
            }
        }
		// Queued build and relight requests are skipped while the chunk still waits in
		// chunksToFinish. A skipped request is queued again after the clear, for a later pass.
		List<long> waiting = new List<long>();
		LinkedListNode<long> node = chunksToProcessQueued.First;
		while(node != null)
		{
			long key = node.Value;
			Chunk ch;
			if (!mChunkHashMap.TryGetValue(key, out ch))
			{
				node = node.Next;
				continue;
			}
			if (chunksToFinish.Contains(ch))
			{
				// there is something existing which should be updated
				waiting.Add(key);
				node = node.Next;
				continue;
			}
			
			switch (ch.chunkTask)
			{
				case Chunk.ChunkTask.Build:
					ch.CurrentChunkState = Chunk.ChunkState.NeighboursLoaded;
					AddChunkToProcessQueue(ch,false);
					break;
				case Chunk.ChunkTask.Relight:
					ch.CurrentChunkState = Chunk.ChunkState.WaitingForRelight;
					AddChunkToProcessQueue(ch,true);
					break;
				default:
					UnityEngine.Debug.LogError("aaaaaah chunksToProcessQueued : " + ch.ToString2() + " State = " + ch.CurrentChunkState + " Queued Task = " + ch.chunkTask);
					break;
			}
			
			node = node.Next;
		}

        chunksToProcessQueued.Clear();
		foreach (long key in waiting)
			chunksToProcessQueued.AddLast(key);
		if (refreshLight)
		{
			nextLightTime -= Time.deltaTime;
			// One visible chunk is revisited per pass for a lighting refresh. A successful request
			// delays the next one by lightTimeWait seconds, and a chunk that is not yet lit
			// retries at once.
			if (visibleChunks.Count > 0 && nextLightTime <= 0)
			{
				for (int i = 0; i < 1; i++)
				{
					Chunk relightChunk;
					if (mChunkHashMap.TryGetValue(visibleChunks[lightIndex], out relightChunk))
					{
						if (relightChunk.CurrentChunkState >= Chunk.ChunkState.Lighted)
						{
							if (AddChunkToProcessQueue(relightChunk, true))
								relightChunk.CurrentChunkState = Chunk.ChunkState.WaitingForRecolor;
							nextLightTime += lightTimeWait;
						}
						else
						{
							nextLightTime = 0;
						}
					}
					lightIndex = (lightIndex + 1) % visibleChunks.Count;
				}

			}
		}
        // The visible set is rebuilt only when the target has entered a new chunk and no work is
        // pending. Otherwise the workers are just released for the next batch.
        if (activeIndex == lastActiveIndex || Loading)
        {
            foreach (ChunkWorkerThread th in threadPool)
            {
                th.Start = true;
            }
            return 0;
        }
        lastActiveIndex = activeIndex;
        lightIndex = 0;
		long[] radiusIndexOffsets = mRadiusIndexOffsets[visibilityRange];
        long[] circleNeighbourIndexOffsets = mCircleIndexOffsets[visibilityRange];

        //Load border Chunks (for connecting the mesh)
        HashSet<long> known = new HashSet<long>();
        for (int curNIndex = 0; curNIndex < circleNeighbourIndexOffsets.Length; curNIndex++)
        {
            long neighbourIndex = activeIndex + circleNeighbourIndexOffsets[curNIndex];
            known.Add(neighbourIndex);
            FindOrCreateChunk(neighbourIndex);
        }
        List<long> toRemove = new List<long>(visibleChunks);
		
        visibleChunks.Clear();
        // Without an active target the position code above uses the origin; forward is then +z.
        Vector3 forward = activeTarget != null ? activeTarget.forward : Vector3.forward;
        forward.y = 0;
        forward.Normalize();
        for (int curVisIndex = 0; curVisIndex < radiusIndexOffsets.Length; curVisIndex++)
        {
            long visibleIndex = activeIndex + radiusIndexOffsets[curVisIndex];
            Chunk ch = FindOrCreateChunk(visibleIndex);
            Vector3 toObject = ch.mBoundingBox.center - activePos;
            toObject.y = 0;
            float direction = Vector3.Dot(forward, toObject.normalized);
            // In FoV mode, chunks behind or to the side of the target are skipped (dot product
            // below 0.2), unless they are within three chunk widths.
            if (onlyChunksInFoV && direction < 0.2f && toObject.magnitude > 3*BlockData.CHUNK_DEPTH)
                continue;
            visibleChunks.Add(visibleIndex);
            known.Add(visibleIndex);			
            toRemove.Remove(visibleIndex);
        }
        foreach (long childChunk in toRemove)
        {
            mChunkHashMap[childChunk].GetComponent<Renderer>().enabled = false;
        }
        // Chunks in neither the visible set nor the border ring are released to the pool. Their
        // pending work is dropped as well.
        List<Chunk> allChunks = new List<Chunk>(mChunkHashMap.Values);
        foreach (Chunk ch in allChunks)
        {
            if (known.Contains(ch.mChunkIndex))
            {
                continue;
            }
            else
            {
                long chunkIndex = ch.mChunkIndex;
                chunksToProcess.Remove(chunkIndex);
                chunksToFinish.Remove(ch);
                ch.Release();
                if (ch.ownsGeometryBuffer)
                    ch.FreeGeometryBuffer();
                chunkPool.Enqueue(ch);
                mChunkHashMap.Remove(chunkIndex);
            }
        }
        foreach (long key in visibleChunks)
        {
            Chunk ch = mChunkHashMap[key];
            ch.informCount = 0;
            ConnectChunks(ch);
            switch (ch.CurrentChunkState)
            {
                case Chunk.ChunkState.Lighted:
                    ch.GetComponent<Renderer>().enabled = true;
                    if (AddChunkToProcessQueue(ch,false))
					ch.CurrentChunkState = Chunk.ChunkState.WaitingForRecolor;
                    break;
                case Chunk.ChunkState.UnInitialized:
					AddChunkToProcessQueue(ch,true);
                    break;
                case Chunk.ChunkState.BlockDataLoaded:
                case Chunk.ChunkState.WaitingForDependencies:
                    if (ch.NeighboursLoaded)
                    {
                        if(ch.CurrentChunkState < Chunk.ChunkState.NeighboursLoaded)
                        ch.CurrentChunkState = Chunk.ChunkState.NeighboursLoaded;
                        AddChunkToProcessQueue(ch,false);
                    }
                    break;
                default:
                    break;
            }
        }
        return 0;
    }
    internal void RaiseChunkLoadedEvent(Chunk ch)
    {
        if (ChunkDataLoaded != null)
            ChunkDataLoaded(this,new NWCommon.EventArgs<Chunk>(ch));
    }

	internal void RaiseChunkSavedEvent(Chunk ch)
	{
		if (ChunkSaved != null)
			ChunkSaved(this, new NWCommon.EventArgs<Chunk>(ch));
	}

	internal void RaiseChunkReleasedEvent(Chunk ch)
	{
		if (ChunkReleased != null)
			ChunkReleased(this, new NWCommon.EventArgs<Chunk>(ch));
	}
	/// <summary>
	/// Adds the chunk to queue. addBack = false for priority queue (new message!!!!)
	/// </summary>
	/// <param name="ch"></param>
	/// <param name="addBack">if set to <c>true</c> [add back].</param>
    public bool AddChunkToProcessQueue(Chunk ch, bool addBack)
    {
        // A key is queued only once. Passing false moves it to the front, so the newest priority
        // request runs first.
        if(!chunksToProcess.Contains(ch.mChunkIndex))
        {
		if (addBack)
			chunksToProcess.Add(ch.mChunkIndex);
		else
			chunksToProcess.Insert(0,ch.mChunkIndex);
		return true;
        }
		return false;
    }
    /// <summary>
    /// Adds the chunk to queue.
    /// </summary>
    /// <param name="ch"></param>
    public void RebuildChunkQueuedFront(Chunk ch)
    {
        if (!chunksToProcessQueued.Contains(ch.mChunkIndex))
        {ch.chunkTask = Chunk.ChunkTask.Build;
            chunksToProcessQueued.AddFirst(ch.mChunkIndex);
        }
    }
	/// <summary>
	/// Recalcs the chunk light propagation. the "chunk" is the chunk containing the change.
	/// the propagation method will reinitialize all dependencies. this method will add all non "chunk" adjacent chunks to the queue
	/// if they are ready to displayed.
	/// </summary>
	/// <param name="ch">The chunk.</param>
	public void RecalcChunkLightPropagationQueuedLast(Chunk ch)
	{
		if (!chunksToProcessQueued.Contains(ch.mChunkIndex))
		{
			ch.chunkTask = Chunk.ChunkTask.Relight;
			chunksToProcessQueued.AddLast(ch.mChunkIndex);
		}
	}
    private void InitNeighbourRebuildMapping()
    {
		// Corner and edge cells of a chunk map to the neighbour slots that share that face, using
		// the 3x3 order from Init. Interior cells have no entry.
		neighbourRebuildMapping[Vector3.zero] = new List<int>() { 0,1,3 };
		neighbourRebuildMapping[new Vector3(BlockData.CHUNK_DEPTH - 1, 0, 0)] = new List<int>() { 1,2,5 };
        neighbourRebuildMapping[new Vector3(0, 0, BlockData.CHUNK_HORIZONTAL - 1)] = new List<int>() { 3,6,7 };
		neighbourRebuildMapping[new Vector3(BlockData.CHUNK_DEPTH - 1, 0, BlockData.CHUNK_HORIZONTAL - 1)] = new List<int>() { 5,7,8 };
        for(int i=0;i<BlockData.CHUNK_HORIZONTAL - 2;i++)
        {
            neighbourRebuildMapping[new Vector3(0, 0, i + 1)] = new List<int>() { 3};
			neighbourRebuildMapping[new Vector3(BlockData.CHUNK_DEPTH - 1, 0, i + 1)] = new List<int>() { 5};

			neighbourRebuildMapping[new Vector3(i + 1, 0, 0)] = new List<int>() { 1};
			neighbourRebuildMapping[new Vector3(i + 1, 0, BlockData.CHUNK_HORIZONTAL - 1)] = new List<int>() { 7};

        }
    }
    public void RebuildChunks(List<Touple<Chunk, Vector3>> visitedChunks)
    {
        bool spam = true;
        List<Chunk> hasToUpdate = new List<Chunk>();
        foreach (Touple<Chunk, Vector3> toUpdate in visitedChunks)
        {
            Chunk curUpdate = toUpdate.mA;
            if (!hasToUpdate.Contains(curUpdate))
            {

                hasToUpdate.Add(curUpdate);
            }
            Vector3 offset = toUpdate.mB;
            offset.y = 0;
            List<int> rebuildMapping;
            if (!neighbourRebuildMapping.TryGetValue(offset, out rebuildMapping))
                continue;
            foreach (int neighbourToUpdate in rebuildMapping)
            {

                Chunk neighbour = curUpdate.chunkNeighbours[neighbourToUpdate];
                if (neighbour == null)
                {
                    if (spam)
                    {
						UnityEngine.Debug.LogError("neighbor == null");
                        spam = false;
                    }
                    continue;
                }
                // Neighbours that are not visible are skipped, so edits only rebuild chunks that
                // are on screen.
                if (hasToUpdate.Contains(neighbour) || neighbour == curUpdate || !visibleChunks.Contains(neighbour.mChunkIndex))
                    continue;
                hasToUpdate.Add(neighbour);
            }
        }
		
        List<Chunk> affectedChunks = new List<Chunk>();
		foreach (Chunk ch in hasToUpdate)
		{
			for (int i = 0; i < ch.chunkNeighbours.Length; i++)
			{
				// Slot 4 is the chunk itself.
				if (i == 4)
					continue;
				Chunk curNeighbour = ch.chunkNeighbours[i];
				if (curNeighbour == null || affectedChunks.Contains(curNeighbour) || hasToUpdate.Contains(curNeighbour))
					continue;
				Chunk.ChunkState chState = ch.chunkNeighbours[i].CurrentChunkState;
				// Bordering chunks whose lighting may change get a relight at the back of the
				// queue, while the edited chunks get a full rebuild at the front.
				if (chState >= Chunk.ChunkState.NeighboursLoaded)
					affectedChunks.Add(curNeighbour);
			}
			RebuildChunkQueuedFront(ch);
		}
		foreach (Chunk ch in affectedChunks)
		{
			RecalcChunkLightPropagationQueuedLast(ch);
		}
    }
    #endregion worldMain
    #region debugging
    private void DrawChunk(long index, float bbScale, Color col)
    {
        Vector3 scale = chunkBBSize;
        scale.x = chunkBBSize.x * bbScale;
        scale.z = chunkBBSize.z * bbScale;
        Gizmos.color = col;
        int x, z;
        GetChunkCoordByIndex(index, out x, out z);
        Gizmos.DrawWireCube(new Vector3(x * BlockData.CHUNK_DEPTH, 0, z * BlockData.CHUNK_HORIZONTAL) + chunkCenterOffset, scale);
    }
    /// <summary>
    /// Debug OnDrawGizmos
    /// </summary>
    void OnDrawGizmos()
    {
        if (!showGizmos)
            return;
        Color dontExistColor = new Color(1, 0, 1, 0.5f);
        Color blockDataColor = ColorExt.Red;
        Color waitingDependColor = ColorExt.Orange;
        Color neighboursLoadedColor = ColorExt.Yellow;
        Color geomDoneColor = ColorExt.Green;
        Color doneColor = ColorExt.White;
        if (mChunkHashMap != null)
        {
            foreach (long index in mChunkHashMap.Keys)
            {
                int x, z;
                GetChunkCoordByIndex(index, out x, out z);
                Chunk ch = mChunkHashMap[index];
                switch (ch.CurrentChunkState)
                {
                    case Chunk.ChunkState.UnInitialized:
                        DrawChunk(index, 0.98f, dontExistColor);
                        break;
                    case Chunk.ChunkState.BlockDataLoaded:
                        DrawChunk(index, 0.98f, blockDataColor);
                        break;
                    case Chunk.ChunkState.WaitingForDependencies:
                        DrawChunk(index, 0.98f, waitingDependColor);
                        break;
                    case Chunk.ChunkState.NeighboursLoaded:
                        DrawChunk(index, 0.98f, neighboursLoadedColor);
                        break;
                    case Chunk.ChunkState.FinishGeometryBuild:
                        DrawChunk(index, 0.98f, geomDoneColor);
                        break;
                    case Chunk.ChunkState.Lighted:
                        DrawChunk(index, 0.98f, doneColor);
                        break;
                    default:
                        DrawChunk(index, 0.7f, Color.grey);
                        break;
                }

            }
        }
    }
	#endregion

    /// <summary>
    /// The Location of the worldfile
    /// </summary>
    public string filename = string.Empty;
    /// <summary>
    /// The location of an importfile (worldfile) filename will contain the new exported file
    /// </summary>
    public string importfilename = string.Empty;
    /// <summary>
    /// The stream containing the world data
    /// </summary>
    public Stream worldDataStream;
    /// <summary>
    /// The activeTarget is an object is the center origin of the visible chunks
    /// </summary>
    public Transform activeTarget;
    /// <summary>
    /// The type of generation of chunks
    /// </summary>
    public TerrainGenerationType mChunkGenerationType = TerrainGenerationType.TG_Extended;
    /// <summary>
    /// The base height of the terrain generator
    /// </summary>
    public float baseHeight = 8;
    /// <summary>
    /// The seed for the terrain generator
    /// </summary>
    public int seed = 0;
	/// <summary>
	/// The background sky color
	/// </summary>
	public Color SkyColor = Color.white;
	/// <summary>
	/// The sun value to initialize the lightvalues of the blocks
	/// </summary>
	public byte SunValue = 15;
    /// <summary>
    /// A Template for a chunk
    /// </summary>
    public GameObject chunkPrefab;
    /// <summary>
    /// Precalculated index offsets - makes them being accessed faster
    /// </summary>
    static long[] neighbourIndexOffsets = new long[9];

	public Materials materials;
    /// <summary>
    /// exploration mode
    /// </summary>
    public bool useShader = false;
    /// <summary>
    /// MAximum visibility range can only be changed while not being initialized
    /// </summary>
    public int maxVisibilityRange = 20;
    /// <summary>
    /// Visibility range. can be adjusted during gameplay
    /// </summary>
    public int visibilityRange = 1;
    /// <summary>
    /// enable player collider on chunks
    /// </summary>
    public bool enableChunkCollider = true;
    /// <summary>
    /// should the light be procedurally increased
    /// </summary>
    public bool refreshLight = true;
    /// <summary>
    /// material cache for the terrain
    /// </summary>
    public Material terrainSolid;
    public float textureBias;

#region ThreadingVariables

    internal object mIOLock = new object();
    internal object mFinishLock = new object();
    internal object mProcessLock = new object();
    public bool useMultiThreading = true;
    public int multiThreadDelayMS = 0;
    public List<ChunkWorkerThread> threadPool = new List<ChunkWorkerThread>();
    public int threadCount = 2;
#endregion ThreadingVariables
    #region worldVariables
    internal Dictionary<long, int> mChunkFileOffset = new Dictionary<long, int>();
    internal Dictionary<long, Chunk> mChunkHashMap = new Dictionary<long, Chunk>();
    internal List<long> visibleChunks = new List<long>();
    internal Queue<Chunk> chunkPool = new Queue<Chunk>();
    internal List<Chunk> chunksToFinish = new List<Chunk>();
    internal List<long> chunksToProcess = new List<long>();
    internal LinkedList<long> chunksToProcessQueued = new LinkedList<long>();

    /// <summary>
    /// Brings order to the chaos
    /// </summary>
    List<Chunk> volatileChunks = new List<Chunk>();

	/// <summary>
	/// The index at which the chunk will be checked for relighting the light. Do not change this value as it would result in horrible bugs
	/// </summary>
    private int lightIndex = 0;
    private static long mMaxWorldChunkCountPerDimension = 0;
    private static long mMaxWorldChunkCountPerDimensionHalf = 0;
    private static long mMaxWorldChunkCountPerDimensionFixOffset = 0;
    internal TerrainGenerators.TerrainGenBase[] terrainGenerators;

    internal Queue<Touple<Vector3, int>> modifiedBlocks = new Queue<Touple<Vector3,int>>();
    
    #region precalculatedVariables
    static Dictionary<int, Vector2[]> mRadiusOffsets = new Dictionary<int, Vector2[]>();
    static Dictionary<int, long[]> mRadiusIndexOffsets = new Dictionary<int, long[]>();
    static Dictionary<int, long[]> mCircleIndexOffsets = new Dictionary<int, long[]>();
    #endregion precalculatedVariables
    NWCommon.NWRandom mNonDetermRand;
    #endregion worldVariables

    #region debugging
    public bool showGizmos = false;
    internal static Vector3 chunkCenterOffset;
    internal static Vector3 chunkBBSize;
    /// <summary>
    /// debugging variables
    /// </summary>
    bool wasLoading = false;
    float finishTime = 0;
    float startTime = 0;
    float stopTime = 0;
    long lastActiveIndex = 0;
    float lastActiveOmega = float.MaxValue;
    int chunkcount = 0;
    #endregion debugging
	public float lightTimeWait = 2f;
	float nextLightTime = 0;
    #region visibilityControl
    public bool onlyChunksInFoV = false;
    HashSet<long> neededChunks = new HashSet<long>();
    Dictionary<Vector3, List<int>> neighbourRebuildMapping = new Dictionary<Vector3, List<int>>();
    #endregion visibilityControl

}
