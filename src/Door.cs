/*
 * Models a door as two stacked cells whose variant, stored shifted left by 10 above the block ID,
 * packs orientation (bits 0–1), a toggle bit worth 4 and a top-half bit worth 16. Placing writes
 * both halves, triggering flips bit 4 in both, and removing clears both cells.
 */
using UnityEngine;

public class Door : MeshBlock
{
	public Door ()
	{
	}

	public override bool IsTrigger 
	{
		get
		{
			return true;
		}
	}

	public override Chunk Trigger (BlockTerrain t, Vector3 pos)
	{
		int blockType = t.GetBlock (pos);
		int top = mVariant & 16;
		// This flips bit 4: a set bit gives 0 and a clear bit gives 4, so each trigger reverses
		// the previous one.
		int mirror = (mVariant & 4) > 0 ? 0 : 4;
		int orientation = mVariant & 3;
		if (top > 0)
		{
			t.SetBlock ( pos + Vector3.down, mBlockID + ((orientation + mirror) << 10));
		}
		else
		{
			t.SetBlock ( pos + Vector3.up, mBlockID + ((orientation + mirror + 16) << 10));
		}
		Chunk c = t.SetBlock ( pos, mBlockID + ((orientation + mirror + top) << 10));
		return c;
	}


	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		if ( !addToChunk )
		{
			bool top = ( mVariant & 16 ) > 0;
			if ( top )
			{
				t.SetBlock ( pos + Vector3.down, 0);
			}
			else
			{
				t.SetBlock ( pos + Vector3.up, 0);
			}
			 return t.SetBlock ( pos, 0);
		}
		else
		{
			int orientation = 0;
			Vector3 ray = r.direction;
			ray.y = 0;
			// Example: a ray of (0.2, -0.5, -0.9) has |x| < |z| and z < 0, so orientation is 0.
			if ( Mathf.Abs ( ray.x ) > Mathf.Abs ( ray.z ) )
			{
				orientation = ray.x > 0 ? 2 : 1;
			}
			else
			{
				orientation = ray.z > 0 ? 3 : 0;
			}
			t.SetBlock ( pos + Vector3.up, mBlockID + ((orientation + 16) << 10));
			return t.SetBlock ( pos, mBlockID + (orientation << 10) );
		}
	}
}
