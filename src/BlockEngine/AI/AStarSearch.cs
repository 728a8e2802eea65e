/*
 * Runs an A* search over block terrain cells that can be paused and resumed, from a start position
 * until a caller-supplied INodeComparer accepts a dequeued node. The constructor puts the start
 * node in the open queue only if it is walkable. Each Run call dequeues the lowest-estimate nodes,
 * closes them and expands them through the SearchConnection's move templates. A found path is
 * rebuilt from parent links into PathResult. A static SearchConfig, shared by every instance,
 * scales path cost by the block material of each reached cell.
 */
using System.Collections.Generic;
using UnityEngine;
using SollaRio.Container;

namespace BlockEngine.AI
{
	public class AStarSearch
	{
		/// <summary>
		/// Added to every node on a found path so positions point at block centers instead of block
		/// corners.
		/// </summary>
		static internal Vector3 cubeHalfOffset = Vector3.one * 0.5f;

		/// <summary>
		/// Created lazily by the first constructor and shared by all searches, so editing it
		/// affects every later search.
		/// </summary>
		public static SearchConfig sDefaultSearchConfig;

		public Vector3 Start { get; private set; }
		public Vector3 End { get; private set; }
		public PathNode StartNode { get; private set; }
		public PathNode EndNode { get; private set; }

		public List<PathNode> PathResult
		{ 
			get
			{
				return mPathResult;
			}
		}

		public float PathCosts {
			get
			{
				if (mPathResult == null)
					return 0;
				// The last entry is the goal node, and its mCost is the accumulated move cost;
				// this is 0 until Run has found a path.
				return mPathResult[mPathResult.Count - 1].mCost;
			}
		}

		#region Privates

		private PriorityQueue<float, PathNode> mOpenNodes;
		private HashSet<PathNode> mClosedNodes;		

		private float mHeuristicFactor = 1;

		private INodeComparer mFinishTest;

		/// <summary>
		/// Holds the exact queue entry last inserted for a cell, so a cheaper route can remove that
		/// same entry from mOpenNodes before adding the new one.
		/// </summary>
		private Dictionary<PathNode, KeyValuePair<float, PathNode>> mNodeAccessCache;

		private List<PathNode> mPathResult;

		private LoopParameter[] mStaticExpandParams = new LoopParameter[16];

		private BlockTerrain mTerrain;

		#endregion

		public AStarSearch(BlockTerrain terrain, Vector3 start, Vector3 end, float heuristicFactor, 
		                   SearchConnection sc, INodeComparer finishTest)
		{
			if (sDefaultSearchConfig == null)
				InitDefaultSearchConfig();

			mStaticExpandParams = sc.mStaticExpandParams;

			mOpenNodes = new PriorityQueue<float, PathNode>();
			mClosedNodes = new HashSet<PathNode>(new PathNodeEqualityComparer());

			mNodeAccessCache = new Dictionary<PathNode, KeyValuePair<float, PathNode>>(new PathNodeEqualityComparer());

			mTerrain = terrain;

			Start = start;
			End = end;
			mHeuristicFactor = heuristicFactor;
			mFinishTest = finishTest;

			// Only the end node's position matters; finish tests and the distance heuristic read
			// nothing else from it.
			PathNode endNode = new PathNode(end, 0.0f, 0.0f, null);
			// The start estimate is the plain distance, not scaled by mHeuristicFactor;
			// coordinates are floored into integer cells.
			PathNode startNode = new PathNode(start, 0.0f, (end - start).magnitude, null);					

			StartNode = startNode;
			EndNode = endNode;

			// When the start is not walkable, the queue stays empty and the first Run returns true
			// with PathResult still null.
			if (IsWalkableIndex(mTerrain, startNode.x, startNode.y, startNode.z, 0, 0, 0))
			{
				AddNodeToOpenList(startNode);
			}
		}

		/// <summary>
		/// The default finish test needs the exact floored cell of the end position.
		/// </summary>
		public AStarSearch(BlockTerrain terrain, Vector3 start, Vector3 end, float heuristicFactor, SearchConnection sc)
			:this(terrain, start, end, heuristicFactor, sc, new PositionFoundTest())
		{			
		}

		public void InitDefaultSearchConfig()
		{
			sDefaultSearchConfig = new SearchConfig();
			// 1024 entries cover every value of the 10-bit material mask used in ExpandNode.
			sDefaultSearchConfig.mPathCost = new float[1024];
			
			for (int i = 0; i < 1024; i++)
				sDefaultSearchConfig.mPathCost[i] = 1.0f;

			sDefaultSearchConfig.mPathCost[9] = 5.0f;
		}
	
		private void AddNodeToOpenList(PathNode node)
		{
			// The priority is fixed at insertion, so a node whose estimate changes must be removed
			// and re-added, not edited.
			KeyValuePair<float, PathNode> pqItem = new KeyValuePair<float,PathNode>(node.mEstimatedCosts, node);
			mOpenNodes.Add(pqItem);
			mNodeAccessCache[node] = pqItem;
		}

		/// <summary>
		/// Converts to chunk-local coordinates through the ref arguments, then reads the block
		/// array entries at idx-1, idx and idx+1 as floor, feet and head. The cell is walkable when
		/// the floor is a collider and the other two are not. Returns false when no chunk holds the
		/// position.
		/// </summary>
		public static bool IsWalkableIndex(BlockTerrain terrain, int x, int y, int z, int dx, int dy, int dz)
		{			
			Chunk mainChunk = null;
			terrain.GetChunkNormalizedPosition(ref x, ref y, ref z, out mainChunk);

			if (mainChunk == null)
				return false;

			int idx = Chunk.get1DIndex(x + 1, y, z + 1);
			int floorBlock = mainChunk.mBlockData[idx - 1];
			int feetBlock = mainChunk.mBlockData[idx];
			int headBlock = mainChunk.mBlockData[idx + 1];

			BlockBase floorBlockInfo = terrain.materials.blockTypes[floorBlock];
			BlockBase feetBlockInfo = terrain.materials.blockTypes[feetBlock];
			BlockBase headBlockInfo = terrain.materials.blockTypes[headBlock];

			bool walkable = floorBlockInfo.IsCollider;
			bool blockedFeet = feetBlockInfo.IsCollider;
			bool blockedHead = headBlockInfo.IsCollider;

			bool afterDelta = false;
			bool beforeDelta = false;

			return walkable && !blockedFeet && !blockedHead && !afterDelta && !beforeDelta;
		}

		/// <summary>
		/// Returns false when no chunk is found, so an unloaded cell never blocks a move here.
		/// </summary>
		public static bool IsBlockedIndex(BlockTerrain terrain, int x, int y, int z)
		{
			Chunk mainChunk = null;
			terrain.GetChunkNormalizedPosition(ref x, ref y, ref z, out mainChunk);

			if (mainChunk == null)
				return false;

			int idx = Chunk.get1DIndex(x + 1, y, z + 1);

			bool blockedHere = terrain.materials.blockTypes[mainChunk.mBlockData[idx]].IsCollider;
			return blockedHere;
		}

		private void ExpandNode(PathNode node)
		{
			KeyValuePair<float, PathNode> cachedValueNode;
			PathNode newNode = null;

			// Each parameter set is one move. It is rejected when any offset cell fails the walk
			// check, or any extra cell is blocked.
			foreach (LoopParameter param in mStaticExpandParams)
			{
				bool rejected = false;
				foreach (Vec3i offset in param.mOffsetList)
				{
					if (!IsWalkableIndex(mTerrain, node.x + offset.x, node.y + offset.y, node.z + offset.z, offset.x, offset.y, offset.z))
					{
						rejected = true;
						break;
					}
				}
						
				if (rejected == false)
				{
					foreach (Vec3i offset in param.mAdditionalRequiredNonBlockersList)
					{
						if (IsBlockedIndex(mTerrain, node.x + offset.x, node.y + offset.y, node.z + offset.z))
						{
							rejected = true;
							break;
						}
					}
				}

				if (rejected)
					continue;

				// The first offset of a template is the destination cell; later offsets are only
				// checked for walkability, so mOffsetList must not be empty.
				Vector3 neighbourPosition = new Vector3(node.x + param.mOffsetList[0].x, node.y + param.mOffsetList[0].y, node.z + param.mOffsetList[0].z);
				newNode = new PathNode(neighbourPosition, 
				                       node.mCost + param.mCostOffset, -1, node);
				if (mClosedNodes.Contains(newNode))
					continue;

				Chunk nodeChunk = mTerrain.GetChunkByPos(neighbourPosition);

				// Depends on the ChunkState enum order; neighbours in chunks without loaded block
				// data are skipped.
				if (nodeChunk == null || nodeChunk.CurrentChunkState < Chunk.ChunkState.BlockDataLoaded)
					continue;

				// The low 10 bits are the material, used both for the cost lookup and by
				// MaterialFoundTest.
				int curBlock = mTerrain.GetBlock(neighbourPosition) & 0x3ff;
				newNode.mMaterial = curBlock;

				float childHeuristic = sDefaultSearchConfig.mPathCost[curBlock];

				// The material factor scales the whole accumulated cost, not just this step.
				// Example: mCost 3 on material 9 gives 5*3 = 15; a distance of 4 to the end with
				// factor 1 adds 4, so the estimate is 19.
				newNode.mEstimatedCosts = childHeuristic * newNode.mCost
					+ SearchHeuristic.EuclidianDistance(newNode, EndNode)
					* mHeuristicFactor;

				//if node already was visited recently (was used extensively maybe?)				
				if (mNodeAccessCache.TryGetValue(newNode, out cachedValueNode))
				{
					// A route that is not cheaper than the queued one is dropped.
					if (newNode.mCost < cachedValueNode.Value.mCost)
					{
						mOpenNodes.Remove(cachedValueNode);
						AddNodeToOpenList(newNode);
					}
				}
				else
				{
					AddNodeToOpenList(newNode);
				}
			}
		}

		/// <summary>
		/// Returns true when a path was found or the queue ran empty, and false when the step
		/// budget ran out with nodes still queued; call again to continue. Only expanded nodes use
		/// up a step.
		/// </summary>
		public bool Run(int steps)
		{
			while (mOpenNodes.Count > 0 && steps > 0)
			{
				PathNode node = mOpenNodes.DequeueValue();
				// The goal is tested when a node is dequeued, not when it is generated, so the
				// first accepted node has the lowest estimate.
				if (mFinishTest.Equals(node, EndNode))
				{
					//build full path
					mPathResult = new List<PathNode>();

					// Shifts positions on the shared node objects in place, building the list from
					// start to goal.
					node.mPosition += cubeHalfOffset;
					mPathResult.Insert(0, node);
					while (node.mParent != null)
					{
						node = node.mParent;
						node.mPosition += cubeHalfOffset;
						mPathResult.Insert(0, node);
					}
					return true;
				}

				mClosedNodes.Add(node);
				ExpandNode(node);
				steps--;
			}
			return mOpenNodes.Count > 0 ? false : true;
		}

		public void Draw()
		{
		}

		/// <summary>
		/// Uses Gizmos, so it only draws when called from a gizmo drawing callback.
		/// </summary>
		public static void DrawPath(List<PathNode> pathResult)
		{
			Gizmos.color = Color.white;

			if (pathResult == null)
				return;

			for (int i = 0; i < pathResult.Count - 1; ++i)
			{
				Gizmos.DrawLine(pathResult[i].mPosition, pathResult[i + 1].mPosition);
			}
		}
	}

	//Tests

	public class PositionFoundTest : INodeComparer
	{
		public PositionFoundTest()
		{
		}

		public bool Equals(PathNode n1, PathNode n2)
		{
			return n1.mPosition == n2.mPosition;
		}
	}

	public class MaterialFoundTest : INodeComparer
	{
		public List<int> mTargetMaterials = new List<int>();

		public MaterialFoundTest(List<int> targetMaterials)
		{
			mTargetMaterials = targetMaterials;
		}

		/// <summary>
		/// Ignores n2; the start node has material -1, so it matches only if -1 is in the list.
		/// </summary>
		public bool Equals(PathNode n1, PathNode n2)
		{
			return mTargetMaterials.Contains(n1.mMaterial);
		}
	}

	public class PathCostReachTest : INodeComparer
	{
		public float mTargetPathCost;

		public PathCostReachTest(float targetPathCost)
		{
			mTargetPathCost = targetPathCost;
		}

		/// <summary>
		/// Ignores n2 and succeeds only once the cost is strictly above the target.
		/// </summary>
		public bool Equals(PathNode n1, PathNode n2)
		{
			return n1.mCost > mTargetPathCost;
		}
	}

	//Container Types
	public class SearchConfig
	{
		//positionwise value, matches to the terrain arrays indices
		public float[] mPathCost; 
	}

	public class PathNode : System.IComparable<PathNode>
	{
		public PathNode mParent;
		public float mEstimatedCosts;
		public float mCost;
		public int x, y, z;
		public Vector3 mPosition;
		public int mMaterial;

		public PathNode(int x_, int y_, int z_, float cost, float estimatedcost, PathNode parent)
		{
			x = x_;
			y = y_;
			z = z_;
			mCost = cost;
			mEstimatedCosts = estimatedcost;
			mParent = parent;
			mPosition = new Vector3(x, y, z);
			mMaterial = -1;
		}

		/// <summary>
		/// Flooring maps negative fractions down, so -0.5 becomes cell -1, not 0.
		/// </summary>
		public PathNode(Vector3 pos, float cost, float estimatedcost, PathNode parent)
			: this((int)System.Math.Floor(pos.x), (int)System.Math.Floor(pos.y), (int)System.Math.Floor(pos.z), 
			       cost, estimatedcost, parent)
		{

		}

		public int CompareTo(PathNode b)
		{
			return mEstimatedCosts < b.mEstimatedCosts ? -1 : (mEstimatedCosts > b.mEstimatedCosts ? 1 : 0);
		}
	}
}
