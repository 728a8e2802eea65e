/*
 * Writes the same layered column at a fixed height into every interior column of a chunk, with no
 * noise or randomness. From baseHeightLevel downward the column holds mDefaultMaterial[0], then
 * [1], then [2] all the way to the bottom. The seed is not used.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TerrainGenerators {
    public class FlatLand : TerrainGenBase {

        public float mBaseHeight;
        public int[] mDefaultMaterial;
        static List<DeferredCreation> mDeferredObjects;
        public FlatLand(int seed, float baseHeight, int[] defaultMaterial)
        {
            mBaseHeight = baseHeight;
            mDefaultMaterial = defaultMaterial;
            mDeferredObjects = new List<DeferredCreation>();
        }


        override public void GenerateChunk(Chunk ch) {
            int chunkWidth = Chunk.sChunkDim;
            int chunkHeight = Chunk.sChunkHeight;

            int cpX = ch.mChunkX * chunkWidth;
            int cpZ = ch.mChunkZ * chunkWidth;

            BlockTerrain terrainInstance = ch.terrain;


            int[] blockData = ch.mBlockData;
            BlockBase mainBlockType = terrainInstance.materials.blockTypes[mDefaultMaterial[0]];
            BlockBase mainBlockType1 = terrainInstance.materials.blockTypes[mDefaultMaterial[1]];
            BlockBase noWalkableType = terrainInstance.materials.blockTypes[mDefaultMaterial[2]];
            

            int baseHeightLevel = (int)mBaseHeight;

            // find terrain surface levels
            for (int cz = 1; cz < chunkWidth + 1; ++cz) {
                int x = ch.mChunkX * chunkWidth;
                int z = cpZ + cz - 1;
                int cZ = cz * Chunk.zoffset;

                for (int cx = 1; cx < chunkWidth + 1; ++cx) {
                    int cIdx = cZ + cx * Chunk.xoffset;
                    int y = baseHeightLevel;
                    // The column needs at least three materials and a baseHeightLevel of at least
                    // 2. Example with base 10: cell 10 gets [0], cell 9 gets [1], cell 8 gets [2],
                    // and the loop below fills 0 to 7 with [2].
                    blockData[cIdx + y] = mDefaultMaterial[0];
                    blockData[cIdx + y - 1] = mDefaultMaterial[1];
                    blockData[cIdx + y - 2] = mDefaultMaterial[2];

                    y = 0;
                    // The upper bound is baseHeightLevel minus (Length - 1). With three materials
                    // that is base - 2, which meets the block already written there.
                    for (; y < baseHeightLevel - (mDefaultMaterial.Length - 1); ++y) {
                        blockData[cIdx + y] = mDefaultMaterial[2];
                    }
                    ++x;
                }
            }

            mDeferredObjects.Clear();
            // Clears the chunk's dirty flag once its blocks are written.
            ch.dirty = false;
        }

    }
}
