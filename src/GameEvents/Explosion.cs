/*
 * Counts elapsed time until lifeTime passes, then carves a ball of blocks out of the terrain
 * around the object and cleans up. A static table of integer offsets within radius 4 is built on
 * the first Awake and shared by all instances. The explosion walks that table, asks each hit
 * block's type to set or remove itself, and gathers the touched chunks with in-chunk positions. It
 * rebuilds those chunks in one call before spawning particles and sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NWCommon.Container;

namespace GameEvents
{
	public class Explosion: MonoBehaviour
	{
		/// <summary>
		/// Holds seconds summed from Time.deltaTime, not milliseconds, and is compared against
		/// lifeTime.
		/// </summary>
		protected float mMSec;
        public GameObject mParticleSystem;
        public string explosionSound;
        
        public float lifeTime = 5;

        public BlockTerrain terrain;

		bool mFirstUpdate = true;

        private static Vector3[] mSphereOffsets = null;
        public static void PreCalcSphereOffsets()
        {
            BinaryArray<float, Vector3> results = new BinaryArray<float, Vector3>();

            int maxRadius = 4;
            Vector3 offset = Vector3.zero;

            for (int x = -maxRadius; x <= maxRadius; x++)
            {
                for (int y = -maxRadius; y <= maxRadius; y++)
                {
                    for (int z = -maxRadius; z <= maxRadius; z++)
                    {
                        offset.x = x;
                        offset.z = z;
                        offset.y = y;

                        float radius = offset.magnitude;
                        // The strict test keeps offsets inside radius 4: (4,0,0) with magnitude 4
                        // is dropped, while (3,2,0) at about 3.61 is kept.
                        if (radius < maxRadius)
                        {
                            results.Add(radius, offset);
                        }
                    }
                }
            }
            
            mSphereOffsets = results.ValueList.ToArray();
        }

		void Awake()
		{
            // Built by the first instance to wake, then reused by every later one.
            if (mSphereOffsets == null) 
            {
                PreCalcSphereOffsets();
            }

            if (terrain == null)
            {
                // Falls back to the first BlockTerrain found in the scene when none is assigned,
                // since DoExposion reads blocks through it.
                terrain = (BlockTerrain)FindObjectOfType(typeof(BlockTerrain));
            }
        }
        
        void Update()
        {
            float dt = Time.deltaTime;
            mMSec += dt;
            if (mMSec > lifeTime)
            {
                DoExposion(transform.position, 1);
                // Disabling stops further Update calls, so the explosion fires only once.
                this.enabled = false;
            }
        }
        
        private void DoExposion(Vector3 center, float expansionRadius)
        {
			List<Touple<Chunk, Vector3>> chunks = new List<Touple<Chunk, Vector3>>();

            for (int i = 0; i < mSphereOffsets.Length; i++)
            {
                Vector3 point = mSphereOffsets[i] + center;
                
                // Floor rather than a cast so negative coordinates round down: y of -0.5 gives -1,
                // where a cast would give 0.
                int xx = (int)Math.Floor(point.x);
                int yy = (int)Math.Floor(point.y);
                int zz = (int)Math.Floor(point.z);

                // Leaves the lowest two layers and the top layer untouched; for example, yy of 1
                // is skipped.
                if (yy <= 1 || yy >= Chunk.sChunkHeight - 1)
                {
                    continue;
                }
                
                int blk = terrain.GetBlock(point);

                BlockBase b = terrain.materials.blockTypes[blk];
                
                // A non-null result is the chunk that changed; points that return null add nothing
                // to the rebuild list.
                Chunk c = b.SetOrRemove(terrain, point, new Ray(), new RaycastHit(), false);
                
                if (c != null)
                {
                    chunks.Add(new Touple<Chunk, Vector3>(c, Chunk.GetPosInChunkCoords(point)));
                }
            }
            
            // Rebuilding after the loop handles all touched chunks in a single call rather than
            // once per block.
            terrain.RebuildChunks(chunks);

            // Instantiate the particle system at the position of this transform
            GameObject instance = (GameObject)Instantiate(mParticleSystem, transform.position, Quaternion.identity);
            if (!string.IsNullOrEmpty(explosionSound))
            {
                AudioController.Play(explosionSound);
            }

            // The explosion object and the particle instance are both destroyed five seconds
            // later.
            Destroy(gameObject, 5);
            Destroy(instance, 5);
        }

		public void Trigger()
		{
		}
	}
}
