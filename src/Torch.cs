/*
 * Orients a torch by the hit face: 0 on a top face, 1–2 on x-facing faces and 3–4 on z-facing
 * faces, chosen by the ray's sign. Its light sits one cell below pos in chunk coordinates, flagged
 * when the block ID is 50; removal deletes that light before clearing the block.
 */
using UnityEngine;

public class Torch : MeshBlock
{
	public Torch ()
	{
	}

	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		Chunk c = null;
		Vector3 posInChunk = Chunk.GetPosInChunkCoords ( pos ) + Vector3.down;
		if ( !addToChunk )
		{
			c = t.GetChunkByPos ( pos );
			c.RemoveLight ( (int) posInChunk.x, (int) posInChunk.y, (int) posInChunk.z);
			t.SetBlock ( pos, 0);
		}
		else
		{
			int orientation = 0;
			Vector3 ray = r.direction;
			if ( hit.normal.y == 1 )
			{
				orientation = 0;
			}
			else if ( Mathf.Abs ( hit.normal.x ) > Mathf.Abs ( hit.normal.z ) )
			{
				orientation = ray.x > 0 ? 2 : 1;
			}
			else
			{
				orientation = ray.z > 0 ? 4 : 3;
			}

			c = t.GetChunkByPos ( pos );
			if ( mLightColor != Color.black )
			{
				LightCube lightCube = new LightCube ( posInChunk, (byte) (mLightColor.grayscale * 15), new Vector3 ( c.mChunkX * Chunk.sChunkDim, c.mChunkY, c.mChunkZ * Chunk.sChunkDim ), mBlockID == 50 );
				c.mLights.Add ( lightCube );
			}
			t.SetBlock ( pos, mBlockID + (orientation << 10));
			PostSetOrRemove ( c, pos, false);
		}
		// On placement this runs after the call above, now with addToChunk true; on removal it is
		// the only post step.
		PostSetOrRemove ( c, pos, addToChunk);
		return c;
	}
}
