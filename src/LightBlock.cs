using UnityEngine;

public class LightBlock : MeshBlock
{
	public LightBlock ()
	{
	}

	public override Chunk SetOrRemove (BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{
		if ( !addToChunk )
		{
			// The light cell is taken one block below pos (after the wrap into the chunk, so the
			// bottom layer gives -1), while the chunk comes from pos itself; placement uses the
			// same offset so removal finds the same light.
			Vector3 posInChunk = Chunk.GetPosInChunkCoords ( pos ) + Vector3.down;
			Chunk c = t.GetChunkByPos ( pos );
			c.RemoveLight ( (int) posInChunk.x, (int) posInChunk.y, (int) posInChunk.z);
			return t.SetBlock ( pos, 0);
		}
		else
		{
			if ( mLightColor != Color.black )
			{
				Vector3 posInChunk = Chunk.GetPosInChunkCoords ( pos ) + Vector3.down;
				Chunk c = t.GetChunkByPos ( pos );
				// Light level is the colour's grayscale scaled to 0-15.
				c.AddLight ( (int) posInChunk.x, (int)posInChunk.y, (int)posInChunk.z, (byte) (mLightColor.grayscale * 15) );
			}
			return t.SetBlock ( pos, mValue );
		}
	}
}
