/*
 * Keeps a character out of the block terrain. Move applies a motion, raises the target out of
 * solid blocks with a column scan, then tests two BlockSphereCollider instances, one near the top
 * and one near the feet. It joins their CollisionFlags into the grounded and headed state and,
 * when correct is set, pushes the position back by their summed repulsion. Awake runs one zero
 * move, so both spheres and the flags exist before any caller moves the character.
 */
using UnityEngine;
using RalteVik;

[ExecuteInEditMode]
public class BlockCharacterController : MonoBehaviour
{
	public float minMoveDistance = 0;

	public BlockTerrain terrain;

	Transform t;
	Ray bottomRay, upRay, leftRay;
	public Vector3 debugDirection;
	public float slopeLimit = 45f;
	public float stepOffset = 0.55f;
	public float skinWidth = 0.08f;
	public Vector3 center = Vector3.zero;
	public float radius = 0.5f;
	public float height = 2f;
	public bool detectCollisions = true;
	public bool correct = true;
	public int pushBackSteps = 3;

	Vector3 feetPos;

	public bool isGrounded
	{
		get
		{
			return grounded;
		}
	}

	public bool isHeaded
	{
		get
		{
			return headed;
		}
	}

	public bool executeInEdit;
	BlockSphereCollider upperSphere;
	BlockSphereCollider lowerSphere;

	bool grounded;
	bool headed;

	void Awake()
	{
		t = transform;
		Move (Vector3.zero);
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireCube (transform.position + center, new Vector3 (radius * 2, height, radius * 2));

		if (lowerSphere != null)
			lowerSphere.OnDrawGizmos ();
		if (upperSphere != null)
			upperSphere.OnDrawGizmos ();
	}

	#region STATIC

	/// <summary>
	/// The cast truncates toward zero, so negative values snap toward zero: with snapValue 0.5, 2.7
	/// gives 5.4, then 5, then 2.5, and -2.7 gives -2.5.
	/// </summary>
	public static Vector3 SnapPos(Vector3 pos, float snapValue)
	{
		pos.x = snapValue * (int)(pos.x/snapValue);
		pos.y = snapValue * (int)(pos.y/snapValue);
		pos.z = snapValue * (int)(pos.z/snapValue);
		return pos;
	}
	#endregion


	/// <summary>
	/// Given a position with x/z, finds the lowest free slot in the map, without blocks above 
	/// </summary>
	/// <returns>The free position.</returns>
	/// <param name="pos">Position.</param>
	public Vector3 GetFreePosition(Vector3 pos)
	{
		if (pos.y < 0)
			pos.y = 0;
		// Steps up one unit at a time while the block is both a collider and solid, stopping at
		// the chunk height, so a position already in a free cell is returned unchanged.
		while(pos.y < Chunk.sChunkHeight)
		{
			int blockID = terrain.GetBlock (pos);
			BlockBase b = terrain.materials.blockTypes [blockID];
			if (!b.IsCollider || !b.Solid)
				break;

			pos.y ++;
		}
		return pos;
	}
	#region COLLISION DETECTION

	public CollisionFlags Move(Vector3 motion)
	{
		// Cleared first so an early return below never leaves a stale grounded flag from the
		// previous call.
		grounded = false;
		CollisionFlags collisionFlags = CollisionFlags.None;

		if (!enabled)
			return collisionFlags;

		Vector3 p = transform.position + center;
		Vector3 finalPosition = p + motion;

		if (!detectCollisions) {
			transform.position = finalPosition - center;
			return collisionFlags;
		}

		if (terrain == null || !terrain.Initialized) {
			Debug.LogWarning ("Terrain not initialized");
			return collisionFlags;
		}

		// Lifting the target out of solid blocks before the sphere tests keeps the spheres from
		// starting deep inside the terrain.
		finalPosition = GetFreePosition (finalPosition);

		feetPos = finalPosition +  Vector3.down * (height*0.5f);
		Vector3 lowerSpherePos = feetPos - Vector3.one * radius;
		Vector3 upperSpherePos = feetPos + Vector3.up * radius;

		if (lowerSphere == null)
			lowerSphere = new BlockSphereCollider (terrain);
		if (upperSphere == null)
			upperSphere = new BlockSphereCollider (terrain);

		lowerSphere.pushBackSteps = pushBackSteps;
		upperSphere.pushBackSteps = pushBackSteps;

		Vector3 repulseVec = Vector3.zero;
		collisionFlags = upperSphere.Set (finalPosition + Vector3.up * (height*0.5f) + Vector3.down * radius, radius);
		collisionFlags |= lowerSphere.Set (upperSpherePos, radius);

		repulseVec = upperSphere.RepulseVec + lowerSphere.RepulseVec;
		// With skinWidth 0.08 only 92% of the push is applied, which leaves a small overlap so
		// contact, and the Below flag, persists on the next call.
		repulseVec *= 1 - skinWidth;

		if ((collisionFlags & CollisionFlags.Below) != 0)
			grounded = true;
		headed = (collisionFlags & CollisionFlags.Above) != 0;
		if (correct)
			transform.position = finalPosition + repulseVec - center;
		else
			transform.position = finalPosition - center;

		return collisionFlags;
	}

	#endregion
}
