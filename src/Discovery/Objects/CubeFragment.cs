/*
 * Spawns a small textured, spinning tetrahedron that falls under gravity and removes itself after
 * a set lifetime. Awake builds a twelve-vertex mesh once, with fixed geometry and a default atlas
 * tile, and tints it with the sky light color read from Game.instance. Init then points the same
 * mesh at another tile of a 16×16 atlas, sets the start position, velocity, lifetime and scale,
 * and picks a new random spin. Update adds gravity to the velocity and the velocity to the
 * position each frame, and turns the accumulated spin from radians into degrees for the transform.
 */
using UnityEngine;

namespace Discovery.Objects{
	/// <summary>
	/// Awake fetches the MeshFilter to assign the mesh, so both components must be present.
	/// </summary>
	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class CubeFragment : DynamicObject {
		
		public static int instanceCount=0;
		/// <summary>
		/// Update compares the accumulated time against this, so a fragment left at 0 ends on its
		/// first frame with a positive delta.
		/// </summary>
		public float mLifetime = 0;
		private Color DiffuseColor;
		
		protected Mesh mMesh;
		private float mSize = 1;
		protected Vector3[] mVertices;
		protected Vector2[] mUVs;
		protected Color[] mColors;
		protected int[] mTriangleIndices;
		
		/// <summary>
		/// Spin angles accumulate here in radians, together with their per-second rates; Update
		/// converts the angles to degrees.
		/// </summary>
		private float mRotX;
		private float mRotZ;
		private float mRotDX;
		private float mRotDZ;
		
		private MeshFilter meshfilter;
		
		private void Awake(){
			mMSec = 0;
			if(mMesh == null) mMesh = new Mesh();
			mVertices = new Vector3[12];
			mUVs = new Vector2[12];
			mColors = new Color[12];
			mTriangleIndices = new int[12];
			mSize = 1.0f;
			mPosition = Vector3.zero;
			
			DiffuseColor = Game.instance.sky.lightColor;
			// The three apex vertices get this darker tint, 75% of the light color.
			Color ShadowColor = DiffuseColor * 0.75f;
			
			//Calculate UV constants.
			int TilesInX = 16;
			int TilesInY = 16;
			
			// Each atlas cell is 1/16 = 0.0625 of the texture. With u=0 and v=15 here, SpriteU=0,
			// SpriteV=0.9375, Init_UX=0.0625 and Init_UY=1.0, which is the top-left tile in UV
			// space.
			float UVTileUnit_X = 1.0f / TilesInX;
			float UVTileUnit_Y = 1.0f / TilesInY;
			
			float u = 0;
			float v = 15;
			
			//Texture U and V cordinate of blocks.
			float SpriteU = (u) * UVTileUnit_X;
			float SpriteV = (v) * UVTileUnit_Y;
			
			float Init_UX = SpriteU + UVTileUnit_X;
			float Init_UY = SpriteV + UVTileUnit_Y;
			
			//Looking down side pyramid
			mColors[0] = DiffuseColor;
			mUVs[0].x = Init_UX - 0.0f;
			mUVs[0].y = Init_UY - 0.0f;
			mVertices[0].x = +1.0f;
			mVertices[0].y = -1.0f;
			mVertices[0].z = +1.0f;
			
			mColors[1] = DiffuseColor;
			mUVs[1].x = SpriteU;
			mUVs[1].y = Init_UY;
			mVertices[1].x = -1.0f;
			mVertices[1].y = -1.0f;
			mVertices[1].z = +1.0f;
			
			mColors[2] = ShadowColor;
			mUVs[2].x = SpriteU;
			mUVs[2].y = SpriteV;
			mVertices[2].x = +0.0f;
			mVertices[2].y = +1.0f;
			mVertices[2].z = +0.0f;
			
			//Looking front side pyramid
			mColors[3] = DiffuseColor;
			mUVs[3].x = Init_UX;
			mUVs[3].y = Init_UY;
			mVertices[3].x = +0.0f;
			mVertices[3].y = -1.0f;
			mVertices[3].z = -1.0f;
			
			mColors[4] = DiffuseColor;
			mUVs[4].x = SpriteU;
			mUVs[4].y = Init_UY;
			mVertices[4].x = +1.0f;
			mVertices[4].y = -1.0f;
			mVertices[4].z = +1.0f;
			
			mColors[5] = ShadowColor;
			mUVs[5].x = SpriteU;
			mUVs[5].y = SpriteV;
			mVertices[5].x = +0.0f;
			mVertices[5].y = +1.0f;
			mVertices[5].z = +0.0f;
			
			//Looking left side pyramid
			mColors[6] = DiffuseColor;
			mUVs[6].x = Init_UX;
			mUVs[6].y = Init_UY;
			mVertices[6].x = -1.0f;
			mVertices[6].y = -1.0f;
			mVertices[6].z = +1.0f;
			
			mColors[7] = DiffuseColor;
			mUVs[7].x = SpriteU;
			mUVs[7].y = Init_UY;
			mVertices[7].x = +0.0f;
			mVertices[7].y = -1.0f;
			mVertices[7].z = -1.0f;
			
			mColors[8] = ShadowColor;
			mUVs[8].x = SpriteU;
			mUVs[8].y = SpriteV;
			mVertices[8].x = +0.0f;
			mVertices[8].y = +1.0f;
			mVertices[8].z = +0.0f;
			
			//Looking rear side pyramid
			mColors[9] = DiffuseColor;
			mUVs[9].x = Init_UX;
			mUVs[9].y = Init_UY;
			mVertices[9].x = -1.0f;
			mVertices[9].y = -1.0f;
			mVertices[9].z = +1.0f;
			
			mColors[10] = DiffuseColor;
			mUVs[10].x = SpriteU;
			mUVs[10].y = Init_UY;
			mVertices[10].x = +1.0f;
			mVertices[10].y = -1.0f;
			mVertices[10].z = +1.0f;
			
			mColors[11] = DiffuseColor;
			mUVs[11].x = SpriteU;
			mUVs[11].y = SpriteV;
			mVertices[11].x = +0.0f;
			mVertices[11].y = -1.0f;
			mVertices[11].z = -1.0f;
			
			// Each triangle uses its own three vertices in order, so RecalculateNormals gives flat
			// faces with no smoothing across edges.
			mTriangleIndices[0] = 0;
			mTriangleIndices[1] = 1;
			mTriangleIndices[2] = 2;
			mTriangleIndices[3] = 3;
			mTriangleIndices[4] = 4;
			mTriangleIndices[5] = 5;
			mTriangleIndices[6] = 6;
			mTriangleIndices[7] = 7;
			mTriangleIndices[8] = 8;
			mTriangleIndices[9] = 9;
			mTriangleIndices[10] = 10;
			mTriangleIndices[11] = 11;
			
			// NextDouble returns a value in [0,1), so each spin rate falls in [-15, 15) radians
			// per second.
			mRotDX = (float)(Game.instance.terrain.NonDetermRand.NextDouble() - 0.5) * 30;
			mRotDZ = (float)(Game.instance.terrain.NonDetermRand.NextDouble() - 0.5) * 30;
			
			mMesh.vertices = mVertices;
			mMesh.uv = mUVs;
			mMesh.colors = mColors;
			mMesh.triangles = mTriangleIndices;
			mMesh.RecalculateNormals();
			meshfilter = GetComponent<MeshFilter>();
			meshfilter.mesh = mMesh;
		}	
		/// <summary>
		/// Only UVs and colors are rewritten here; the vertices and triangles stay as Awake built
		/// them, so Awake must already have created the mesh. texY counts rows from the top:
		/// texX=3, texY=2 gives v=13, SpriteU=0.1875, SpriteV=0.8125, Init_UX=0.25 and
		/// Init_UY=0.875.
		/// </summary>
		public void Init(Vector3 pos,Vector3 dir, float texX, float texY, float lt, float size){
			mSize = size;
			mPosition = pos;
			mDirection = dir;
			mLifetime = lt;
			
			DiffuseColor = Game.instance.sky.lightColor;
			Color ShadowColor = DiffuseColor * 0.75f;
			
			//Calculate UV constants.
			int TilesInX = 16;
			int TilesInY = 16;
			
			float UVTileUnit_X = 1.0f / TilesInX;
			float UVTileUnit_Y = 1.0f / TilesInY;
			
			float u = texX;
			float v = (15-texY);
			
			//Texture U and V cordinate of blocks.
			float SpriteU = (u ) * UVTileUnit_X;
			float SpriteV = (v ) * UVTileUnit_Y;
			
			float Init_UX = SpriteU + UVTileUnit_X;
			float Init_UY = SpriteV + UVTileUnit_Y;
			
			//Looking down side pyramid
			mColors[0] = DiffuseColor;
			mUVs[0].x = Init_UX - 0.0f;
			mUVs[0].y = Init_UY - 0.0f;
			
			mColors[1] = DiffuseColor;
			mUVs[1].x = SpriteU;
			mUVs[1].y = Init_UY;
			
			mColors[2] = ShadowColor;
			mUVs[2].x = SpriteU;
			mUVs[2].y = SpriteV;
			
			//Looking front side pyramid
			mColors[3] = DiffuseColor;
			mUVs[3].x = Init_UX;
			mUVs[3].y = Init_UY;
			
			mColors[4] = DiffuseColor;
			mUVs[4].x = SpriteU;
			mUVs[4].y = Init_UY;
			
			mColors[5] = ShadowColor;
			mUVs[5].x = SpriteU;
			mUVs[5].y = SpriteV;
			
			//Looking left side pyramid
			mColors[6] = DiffuseColor;
			mUVs[6].x = Init_UX;
			mUVs[6].y = Init_UY;
			
			mColors[7] = DiffuseColor;
			mUVs[7].x = SpriteU;
			mUVs[7].y = Init_UY;
			
			mColors[8] = ShadowColor;
			mUVs[8].x = SpriteU;
			mUVs[8].y = SpriteV;
			
			//Looking rear side pyramid
			mColors[9] = DiffuseColor;
			mUVs[9].x = Init_UX;
			mUVs[9].y = Init_UY;
			
			mColors[10] = DiffuseColor;
			mUVs[10].x = SpriteU;
			mUVs[10].y = Init_UY;
			
			mColors[11] = DiffuseColor;
			mUVs[11].x = SpriteU;
			mUVs[11].y = SpriteV;
			
			mRotDX = (float)(Game.instance.terrain.NonDetermRand.NextDouble() - 0.5) * 30;
			mRotDZ = (float)(Game.instance.terrain.NonDetermRand.NextDouble() - 0.5) * 30;
			
			mMesh.uv = mUVs;
			mMesh.colors = mColors;
			
			// The geometry spans -1..1, so size acts as a half-width; a size of 0.5 gives a
			// fragment one unit across.
			transform.localScale = Vector3.one * size;
		}
		private void Update() {
			// The velocity is updated before the position, so this frame's gravity already affects
			// this frame's move.
			float msec = Time.deltaTime;
			mMSec += msec;
			Direction += UnityEngine.Physics.gravity * msec;
			mPosition += mDirection * msec;
			transform.position = mPosition;
			mRotX += mRotDX * msec;
			mRotZ += mRotDZ * msec;
			
			// Quaternion.Euler takes degrees, so the radian angles are converted here; the Y
			// rotation stays 0.
			transform.localRotation = Quaternion.Euler(mRotX * 180.0f / Mathf.PI, 0.0f, mRotZ * 180.0f / Mathf.PI);
			// The comparison is strict, so an age exactly equal to the lifetime survives one more
			// frame; removal goes through ObjectPoolController.Destroy.
			if (mMSec > mLifetime) {
				ObjectPoolController.Destroy(this.gameObject);
			}
		}
	}
}
