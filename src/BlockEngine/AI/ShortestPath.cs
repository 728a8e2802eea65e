using System;
using System.Collections.Generic;

namespace BlockEngine.AI
{
	/// <summary>
	/// Treats two nodes as equal when their grid coordinates match, whatever else they hold.
	/// </summary>
	class PathNodeEqualityComparer : IEqualityComparer<PathNode>
	{
		public PathNodeEqualityComparer ()
		{

		}

		#region IEqualityComparer[PathNode] implementation

		public bool Equals (PathNode n1, PathNode n2)
		{
			if(n1.x == n2.x &&
			   n1.y == n2.y &&
			   n1.z == n2.z)
				return true;
			
			return false;
		}

		public int GetHashCode (PathNode pn)
		{
			// XOR of the coordinates collides for permuted values, for example (1,2,3) and
			// (3,2,1), but Equals still tells such nodes apart.
			return (pn.x ^ pn.y ^ pn.z).GetHashCode();
		}
		#endregion

	}

	public struct LoopParameter
	{
		public List<Vec3i> mOffsetList; 
		public List<Vec3i> mAdditionalRequiredNonBlockersList; 
		public float mCostOffset; 

		/// <summary>
		/// Both lists are copied, so later changes to the caller's lists do not reach the
		/// parameter.
		/// </summary>
		public LoopParameter(List<Vec3i> offsetList, List<Vec3i> nonBlockersList, float costOffset)
		{
			this.mOffsetList = new List<Vec3i> (offsetList);
			this.mAdditionalRequiredNonBlockersList = new List<Vec3i> (nonBlockersList);
			this.mCostOffset = costOffset;
		}
	}

	public class SearchHeuristic
	{
		public SearchHeuristic()
		{
		}

		public static float ManhattenDistance(PathNode node, PathNode goal)
		{
			float dx = Math.Abs(node.x - goal.x);
			float dy = Math.Abs(node.y - goal.y);
			float dz = Math.Abs(node.z - goal.z);
			return (dx + dy + dz);
		}

		public static float DiagonalDistance(PathNode node, PathNode goal)
		{
			float dx = Math.Abs(node.x - goal.x);
			float dz = Math.Abs(node.z - goal.z);
			// Ignores height. For dx 3 and dz 2 it gives 3 + 2 - 0.59 * 2 = 3.82.
			return (dx + dz + (-0.59f) * Math.Min (dx, dz));
		}

		public static float EuclidianDistance(PathNode node, PathNode goal)
		{
			return (goal.mPosition - node.mPosition).magnitude;
		}
	}

	internal class ShortestPath
	{
		public ShortestPath()
		{

		}
	}
}
