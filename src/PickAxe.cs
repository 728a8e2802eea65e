/*
 * A tool that always removes, since it passes false to the base SetOrRemove whatever it is given.
 */
using UnityEngine;

public class PickAxe : MeshBlock
{
	public PickAxe ()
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
		return base.SetOrRemove (t, pos, r, hit, false);
	}
}
