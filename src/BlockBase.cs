using System;
using System.Collections.Generic;
using NWCommon.Container;
using UnityEngine;

public class BlockBase : MonoBehaviour
{
	public string materialName = string.Empty;
	internal Triple<Vector3[],Vector2[],int[]> [] mTriangleData;
	internal List<List<int>> [] mLightData;
	internal List<List<Vector3>> [] mLightDataDebug;
	[NonSerialized]
	public Texture2D iconTexture;

	public bool selectableMaterial; // should the material blocks be draw in 3D swipe down menu at playtime?
	public bool pipetteExact;
	public bool generatorMaterial; //is this a blocktype that should generate a port, that can be plugged into?
	public bool Solid = true;
	public bool SolidSameMaterial;
	public bool IsCollider = true;
	public bool IgnoreRayCast;
	public int mBlockID;
	public int mVariant;
	public int mLightRedux = 15;
	public Color mLightColor = Color.black;
	public int mValue;
	public string walkSound;
	public Material blockMaterial;
	public Material meshPreviewMaterial;
	internal int materialIndex;
	public List<GameObject> chunkLocalPrefabs;
	public List<GameObject> globalPrefabs;
	public GameObject alternativeIconMesh;
	public bool useFrontUVCopy;
	public bool unLit;
	//Physics settings up
	public Vector3 gravity = new Vector3(0,-9.81f,0);

	public bool useLightProbes = true;

	public virtual bool IsTrigger
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsTool
	{
		get
		{
			return false;
		}
	}
	public virtual void Compile()
	{
		// ID in the low 10 bits, variant from bit 10 up, e.g. ID 5 with variant 2 gives 5 + 2048 =
		// 2053.
		mValue = mBlockID + (mVariant << 10);
	}


	public virtual GameObject CreateGameObject()
	{
		return null;
	}

	/// <summary>
	/// Tests every triangle in mTriangleData and keeps the nearest hit no farther than distance.
	/// The triangles are taken in the same space as the ray.
	/// </summary>
	public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
	{

		hitInfo = new RaycastHit ();
		if (IgnoreRayCast)
			return false;
		
		float minDist = float.MaxValue;
		float u= 0, v= 0;
		int minTIndex = 0, minTriIndex = 0;
		bool hasHit = false;
		for(int i = 0; i < mTriangleData.Length; i++)
		{
			Triple<Vector3[],Vector2[],int[]> data = mTriangleData[i];

			for(int n = 0; n < data.mC.Length/3; n++)
			{
				float t, tu, tv;
				if(RayIntersectTriangle(ray.origin, ray.direction, data.mA [data.mC[n*3]], data.mA [data.mC[n*3+1]], data.mA [data.mC[n*3+2]], out t, out tu, out tv))
				{
					// Hits behind the origin (beyond a rounding margin for an origin on a face) or
					// beyond the limit are skipped, so hasHit stays false when no hit is in range.
					if(t < -0.0001f || t > distance)
						continue;

					hasHit = true;
					if(t < minDist)
					{
						minDist = t;
						u = tu;
						v = tv;
						minTIndex = i;
						minTriIndex = n;
					}

				}
			}
		}
		if(hasHit)
		{
			hitInfo.point = ray.origin + ray.direction * minDist;
			hitInfo.barycentricCoordinate = new Vector2(u,v);
			hitInfo.distance = minDist;
			Triple<Vector3[],Vector2[],int[]> data = mTriangleData[minTIndex];
			Vector3 v0 = data.mA [data.mC[minTriIndex*3]];
			Vector3 v1 = data.mA [data.mC[minTriIndex*3+1]];
			Vector3 v2 = data.mA [data.mC[minTriIndex*3+2]];

			// The normal comes from the winding of the nearest triangle, not from the ray
			// direction.
			hitInfo.normal = Vector3.Cross(v1-v0, v2-v0).normalized;
		}
		return hasHit;
	}

	/// <summary>
	/// Ray-triangle test using barycentric coordinates. On success pickDistance is measured in
	/// units of rayDirection, and it may be negative when the triangle lies behind the origin.
	/// </summary>
	protected bool RayIntersectTriangle(Vector3 rayPosition, Vector3 rayDirection, Vector3 tri0, Vector3 tri1, Vector3 tri2, out float pickDistance, out float barycentricU, out float barycentricV)
	{
		pickDistance = 0;
		barycentricU = 0;
		barycentricV = 0;

		Vector3 edge1 = tri1 - tri0;
		Vector3 edge2 = tri2 - tri0;
		
		// Begin calculating determinant - also used to calculate U parameter.
		Vector3 pVec = Vector3.Cross(rayDirection, edge2);
		
		// If determinant is near zero, ray lies in plane of triangle.
		float det = Vector3.Dot(edge1, pVec);
		
		// If the determinant is negative the triangle is backfacing.
		// If the determinant is close to 0, the ray misses the triangle.
		if (det > -0.0001f && det < 0.0001f)
			return false;

		float oneOverDet = 1 / det;

		// Calculate the U parameter and test it against the valid range.
		Vector3 tVec = rayPosition - tri0;
		barycentricU = Vector3.Dot(tVec, pVec) * oneOverDet;

		if (barycentricU < 0 || barycentricU > 1)
			return false;
		
		// Prepare to test the V parameter.
		Vector3 qVec = Vector3.Cross(tVec, edge1);
		
		// Calculate the V parameter and test it against the valid range.
		barycentricV = Vector3.Dot(rayDirection, qVec) * oneOverDet;

		if (barycentricV < 0 || barycentricU + barycentricV > 1)
			return false;
		
		pickDistance = Vector3.Dot(edge2, qVec);
		pickDistance = pickDistance * oneOverDet;
		return true;
	}



	/// <summary>
	/// Override this method to change behaviour, if this blockType can be set, when raycasted by ray "r" at position "pos".
	/// </summary>
	/// <param name="t">The terrain.</param>
	/// <param name="pos">Position.</param>
	/// <param name="r">The ray.</param>
	public virtual bool CanSetOnPos(BlockTerrain t, Vector3 pos, Ray r)
	{
		// The target is the block at pos. Placement is allowed only when that block is solid.
		int blockID = t.GetBlock (pos);
		BlockBase b = t.materials.blockTypes [blockID];
		return b.Solid;

	}

	/// <summary>
	/// Set or remove this block to position in terrain and adjust the position to fit into the grid
	/// </summary>
	/// <returns>The the chunk changed or null.</returns>
	/// <param name="t">The terrain.</param>
	/// <param name="hit">Hit.</param>
	/// <param name="addToChunk">If set to <c>true</c> add or remove from chunk.</param>
	public virtual Chunk SetOrRemove(BlockTerrain t, Vector3 pos, Ray r, RaycastHit hit, bool addToChunk)
	{

		// Removal writes block value 0. The chunk's game objects are updated only when SetBlock
		// returns a chunk.
		Chunk c = null;
		if (addToChunk) {
			c = t.SetBlock (pos, mValue);
		} else {
			c = t.SetBlock (pos, 0);
		}
		if (c != null)
			PostSetOrRemove (c, pos, addToChunk);
		return c;
	}

	public virtual void PostSetOrRemove(Chunk ch, Vector3 pos, bool addToChunk)
	{
		// Destroy old object
		Vector3 cordsInChunk = Chunk.GetPosInChunkCoords (pos);
		if (addToChunk)
		{
			// Old objects are deleted first so a replaced block never keeps the prefabs of the
			// previous type.
			ch.DeleteGameObjectsAt (cordsInChunk);
			ch.CreateGameObjectsAt (this, cordsInChunk);
		}
		else
			ch.DeleteGameObjectsAt (cordsInChunk);
	}

	/// <summary>
	///  Method is called when triggered by onTriggerEnter message
	/// </summary>
	/// <param name="t">T.</param>
	/// <param name="pos">Position.</param>
	public virtual Chunk Trigger(BlockTerrain t, Vector3 pos)
	{
		return null;
	}
}
