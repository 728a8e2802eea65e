/*
 * Orients a stair by the horizontal ray direction, adding 4 when the hit normal does not point up;
 * removal just clears the cell. Example: a ray toward -x on a top face gives 2.
 */
using UnityEngine;

public class Stair : MeshBlock
{
	public Stair ()
	{
	}

	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		if ( !addToChunk )
		{
			return t.SetBlock ( pos, 0);
		}
		else
		{
			int orientation = 0;
			Vector3 ray = r.direction;
			if ( hit.normal.y <= 0 )
			{
				orientation = 4;
			}

			if ( Mathf.Abs ( ray.x ) > Mathf.Abs ( ray.z ) )
			{
				orientation += ray.x > 0 ? 1 : 2;
			}
			else
			{
				orientation += ray.z > 0 ? 0 : 3;
			}

			return t.SetBlock ( pos, mBlockID + (orientation << 10) );
		}
	}
}
