/*
 * Keeps fence connection masks in step with their neighbours: the variant, stored shifted left by
 * 10 above the block ID, has one bit per side (forward 1, left 2, back 4, right 8). Placing builds
 * the new mask from solid or fence neighbours and adds the facing bit to each neighbouring fence;
 * removing clears that bit again.
 */
using UnityEngine;

public class Fence : MeshBlock
{
	public Fence ()
	{
	}

	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		if( !addToChunk )
		{
			int b = t.GetBlock ( pos + Vector3.back );
			int f = t.GetBlock ( pos + Vector3.forward );
			int l = t.GetBlock ( pos + Vector3.left );
			int ri = t.GetBlock ( pos + Vector3.right );
			// Removal edits only fence neighbours; the Solid tests below change nothing for a
			// non-fence, because the cast then yields null.
			if ( t.materials.blockTypes [b] is Fence )
			{
				Fence fence = t.materials.blockTypes [b] as Fence;
				if ( fence != null )
				{
					// Masking with 14 clears bit 1, the back neighbour's link toward this cell;
					// the masks 7, 11 and 13 below clear bits 8, 4 and 2 in the same way.
					t.SetBlock ( pos + Vector3.back, fence.mBlockID + ((fence.mVariant & 14) << 10) );
				}
			}
			if ( t.materials.blockTypes [l].Solid || t.materials.blockTypes [l] is Fence )
			{
				Fence fence = t.materials.blockTypes [l] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.left, fence.mBlockID + ((fence.mVariant & 7) << 10) );
				}
			}
			if ( t.materials.blockTypes [f].Solid || t.materials.blockTypes [f] is Fence  )
			{
				Fence fence = t.materials.blockTypes [f] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.forward, fence.mBlockID + ((fence.mVariant & 11) << 10) );
				}
			}
			if ( t.materials.blockTypes [ri].Solid || t.materials.blockTypes [ri] is Fence  )
			{
				Fence fence = t.materials.blockTypes [ri] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.right, fence.mBlockID + ((fence.mVariant & 13) << 10) );
				}
			}

			return t.SetBlock ( pos, 0);
		}
		else
		{
			int orientation = 0;
			int b = t.GetBlock ( pos + Vector3.back );
			int f = t.GetBlock ( pos + Vector3.forward );
			int l = t.GetBlock ( pos + Vector3.left );
			int ri = t.GetBlock ( pos + Vector3.right );
			// A solid block counts as a connection for the new fence but is never rewritten; only
			// fence neighbours receive the matching bit.
			if ( t.materials.blockTypes [b].Solid || t.materials.blockTypes [b] is Fence )
			{
				Fence fence = t.materials.blockTypes [b] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.back, fence.mBlockID + ((fence.mVariant | 1) << 10) );
				}
				orientation += 4;
			}
			if ( t.materials.blockTypes [l].Solid || t.materials.blockTypes [l] is Fence )
			{
				Fence fence = t.materials.blockTypes [l] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.left, fence.mBlockID + ((fence.mVariant | 8) << 10) );
				}
				orientation += 2;
			}
			if ( t.materials.blockTypes [f].Solid || t.materials.blockTypes [f] is Fence  )
			{
				Fence fence = t.materials.blockTypes [f] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.forward, fence.mBlockID + ((fence.mVariant | 4) << 10) );
				}
				orientation += 1;
			}
			if ( t.materials.blockTypes [ri].Solid || t.materials.blockTypes [ri] is Fence  )
			{
				Fence fence = t.materials.blockTypes [ri] as Fence;
				if ( fence != null )
				{
					t.SetBlock ( pos + Vector3.right, fence.mBlockID + ((fence.mVariant | 2) << 10) );
				}
				orientation += 8;
			}
			// Example: a fence behind and a solid block to the right give 4 + 8 = 12, stored as
			// mBlockID + (12 << 10).
			return t.SetBlock ( pos, mBlockID + (orientation << 10) );
		}
	}
}
