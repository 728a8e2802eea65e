/*
 * Acts as a tool: removal defers to the base behaviour, while placement acts only on a block whose
 * value is 46, replacing it with the variant 1 entry of that block and running that entry's
 * post-set step.
 */
using UnityEngine;

public class Lighter : MeshBlock
{
	public Lighter ()
	{
	}

	public override bool IsTool 
	{
		get
		{
			return true;
		}
	}

	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		if ( !addToChunk )
		{
			return base.SetOrRemove (t, pos, r, hit, false);
		}
		else
		{
			int blockID = t.GetBlock ( pos );
			BlockBase baseType = t.materials.blockTypes [ blockID ];
			if ( baseType.mValue != 46 )
			{
				return null;
			}
			int newValue = baseType.mBlockID + (1 << 10);
			BlockBase litBase = t.materials.blockTypes [ newValue ];
			Chunk c = t.SetBlock ( pos, newValue );
			litBase.PostSetOrRemove ( c, pos, true );
			return c;
		}
	}
}
