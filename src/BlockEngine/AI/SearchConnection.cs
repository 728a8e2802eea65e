using System.Collections.Generic;

namespace BlockEngine.AI
{
	/// <summary>
	/// The 16 moves A* expands from a cell: 4 straight and 4 diagonal on the level, 4 steps up and
	/// 4 steps down. An animal stands in a walkable cell and is two cells tall, so each move lists
	/// the extra cells its body sweeps through, which must not be colliders.
	/// </summary>
	public class SearchConnection
	{
		const float cStraightCost = 1f;
		const float cDiagonalCost = 1.414f;
		const float cUpCost = 1.5f;
		const float cDownCost = 1.25f;

		static SearchConnection sInstance;

		public static SearchConnection Instance
		{
			get
			{
				if (sInstance == null)
					sInstance = new SearchConnection();
				return sInstance;
			}
		}

		public LoopParameter[] mStaticExpandParams;

		public SearchConnection()
		{
			List<LoopParameter> moves = new List<LoopParameter>();
			int[,] straight = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
			for (int i = 0; i < 4; i++)
			{
				int dx = straight[i, 0], dz = straight[i, 1];
				moves.Add(Move(dx, 0, dz, cStraightCost));
				// Up: the cell above the head must be free to rise.
				moves.Add(Move(dx, 1, dz, cUpCost, new Vec3i(0, 2, 0)));
				// Down: the head passes the cell above the one in front before dropping.
				moves.Add(Move(dx, -1, dz, cDownCost, new Vec3i(dx, 1, dz)));
			}
			for (int dx = -1; dx <= 1; dx += 2)
				for (int dz = -1; dz <= 1; dz += 2)
					// Diagonal: both side cells, feet and head, must be free so no corner is cut.
					moves.Add(Move(dx, 0, dz, cDiagonalCost, new Vec3i(dx, 0, 0), new Vec3i(dx, 1, 0), new Vec3i(0, 0, dz), new Vec3i(0, 1, dz)));
			mStaticExpandParams = moves.ToArray();
		}

		static LoopParameter Move(int dx, int dy, int dz, float cost, params Vec3i[] nonBlockers)
		{
			return new LoopParameter(new List<Vec3i> { new Vec3i(dx, dy, dz) }, new List<Vec3i>(nonBlockers), cost);
		}
	}
}
