/*
 * Fills a chunk's block array from a noise height field, then decorates the surface and grows
 * trees. GenerateChunk makes three passes over the interior columns. The first writes one surface
 * block per column from two Perlin functions. The second scans each column downward to place
 * surface items, fill the layers below the surface and record tree spots, and the third builds the
 * recorded trees. All randomness comes from the chunk's own generator, so the result depends on
 * the order of its draws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using NWCommon;
using NWCommon.BlockTerrainTypes;
using NWCommon.TreeTypes;
using NWCommon.Blocks;

namespace TerrainGenerators
{
    public class BasicTerrain : TerrainGenBase
    {
        public Perlin perlinFunc1, perlinFunc2;
        public float mBaseHeight;
        public BasicTerrain(int seed, float baseHeight)
        {
            mBaseHeight = baseHeight;
            perlinFunc1 = new Perlin();
            perlinFunc2 = new Perlin();
            perlinFunc1.Initialize(seed);
            // The second function gets seed + 2, so the two noise layers are seeded differently.
            perlinFunc2.Initialize(seed+2);

        }


        override public void GenerateChunk(Chunk ch)
        {
            List<DeferredCreation> deferredObjects = new List<DeferredCreation>();
            
            // Each world block advances the noise input by 0.0390625, so one unit of input spans
            // 25.6 blocks; the second layer steps four times as fast.
            float perlinScaleCoeff = 0.0390625f;

            int chunkWidth = Chunk.sChunkDim; 
            int chunkHeight = Chunk.sChunkHeight; 

            int cpX = ch.mChunkX * chunkWidth;
            int cpZ = ch.mChunkZ * chunkWidth;

            NWRandom rand = ch.ChunkRand;
            BlockTerrain terrainInstance = ch.terrain;


            int[] blockData = ch.mBlockData;

            const float perlinCoeff1 = 1f;
            const float perlinCoeff2 = 9f;
            const float perlinCoeff3 = 24;
            int baseHeightLevel = (int)mBaseHeight;

            // find terrain surface levels
            for (int cz = 1; cz < chunkWidth + 1; ++cz)
            {
                // Index 0 is a one-cell border, so column cx is world x = cpX + cx - 1; x starts
                // at cpX and is incremented per column.
                int x = ch.mChunkX * chunkWidth;
                int z = cpZ + cz-1;
                int cZ = cz * Chunk.zoffset;
                for (int cx = 1; cx < chunkWidth + 1; ++cx)
                {
                    int cIdx = cZ + cx * Chunk.xoffset;

                    // The first layer squares the absolute noise and scales it by chunkHeight:
                    // noise 0.5 with a chunk height of 128 gives 32. The second layer adds 9 times
                    // its noise.
                    int y = ((int)(perlinCoeff1*Math.Pow(Math.Abs(perlinFunc1.Noise2((x * perlinScaleCoeff), (z * perlinScaleCoeff))), 2) * chunkHeight));
                    y += (int)(perlinCoeff2*perlinFunc2.Noise2((x * perlinScaleCoeff * 4), (z * perlinScaleCoeff * 4)));

                    // Heights at or below 1 shrink to a fifth before adding 1, which flattens low
                    // ground: -10 becomes (int)-2 + 1 = -1, and only then is the base height
                    // added.
                    if (y <= 1) y = ((int)(0.2f * y)) + 1;
                    y += baseHeightLevel; 
                    if (y <= 1) y = 1;
                    // The clamp keeps the surface between 1 and chunkHeight - 2, so the cell above
                    // it, used for items, still lies inside the column.
                    if (y > chunkHeight - 2) y = chunkHeight - 2;

                    // A surface below height 24 gets one material and a higher one gets another;
                    // this is the only block written per column in this pass.
                    if (y < perlinCoeff3) blockData[cIdx + y] = 2;
                    else blockData[cIdx + y] = 79;
                    ++x;
                }
            }


            // add trees
            for (int cz = 1; cz < chunkWidth + 1; ++cz)
            {
                int cZ = cz * Chunk.zoffset;
                for (int cx = 1; cx < chunkWidth + 1; ++cx)
                {
                    int cIdx = cZ + cx * Chunk.xoffset;

                    // One draw per column, taken in column order before the column is scanned.
                    int rn = rand.Next(0, 1024);
                    int yPoint = 0;

                    // The scan runs from the top down. yPoint counts cells from the first
                    // non-empty block downward, so yPoint 0 marks the surface.
                    for (int i = chunkHeight; i >= 0; --i)
                    {
                        int tmpIdx = cIdx + i;
                        if (blockData[tmpIdx] > 0 || yPoint > 0)
                        {
                            if (yPoint == 0)
                            {
                                // Items go on the cell above the surface. rn 513 to 542 covers 30
                                // of the 1024 values, and four single values pick the other items.
                                if (rn > 512 && rn < 512 + 31)
                                    blockData[tmpIdx + 1] = 543;
                                if (rn == 512 + 44) blockData[tmpIdx + 1] = 556;
                                if (rn == 512 + 43) blockData[tmpIdx + 1] = 555;
                                if (rn == 512 + 6) blockData[tmpIdx + 1] = 518;
                                if (rn == 512 + 45) blockData[tmpIdx + 1] = 557;

                                // Trees need rn 1 to 4 (4 in 1024) and cx and cz between 3 and
                                // chunkWidth - 4, which keeps the crown, reaching two cells either
                                // side, within the interior columns.
                                if (rn > 0 && rn < 5 && cx > 2 && cx < chunkWidth - 3 && cz > 2 && cz < chunkWidth - 3)
                                {

                                    deferredObjects.Add(new DeferredCreation(cx, i, cz, 17, 4, 6, 18));//tree

                                }
                            }
                            ++yPoint;
                        }

                        // Trace: the surface keeps its block, and the next cell down (yPoint 2)
                        // becomes 3. Every deeper cell is set to 3, then overwritten by 4, down to
                        // index 0.
                        if (yPoint > 1)
                            blockData[tmpIdx] = 3;
                        if (yPoint > 2)
                            blockData[tmpIdx] = 4;
                    }

                }
            }



                // creating deferred objects (trees)
                foreach (DeferredCreation dc in deferredObjects)
                {
                    // Trunk height 4 or 5; the upper bound of Next is exclusive. The trunk stands on
                    // the surface block and reaches the cell just below the crown's centre.
                    int treeHeight = rand.Next(dc.additional1, dc.additional2);
                    // The trunk is written in chunk-local indices, from dc.y + 1 to dc.y +
                    // treeHeight.
                    for (int i = dc.y + 1; i <= dc.y + treeHeight; ++i)
                    {
                        blockData[Chunk.get1DIndex(dc.x, i, dc.z)] = dc.material;
                    }

                    const int treeAmp = 2;
                    if (dc.material == 17)
                        for (int l = -treeAmp; l < treeAmp + 1; ++l)
                            for (int m = -treeAmp; m < treeAmp + 1; ++m)
                                for (int k = -treeAmp; k < treeAmp + 1; ++k)
                                {
                                    // Cells straight below the crown centre belong to the trunk
                                    // and are skipped before any draw, so each tree takes 123
                                    // NextDouble draws.
                                    if (k == 0 && m == 0 && l < 0) continue;
                                    double rNum = rand.NextDouble();

                                    // A cell is placed when (|k|+1)(|l|+1)(|m|+1)·r < 4.5, that is
                                    // 27 - 22.5. Cells with a product up to 4, like the centre or
                                    // an edge neighbour, are always placed, while a corner with
                                    // product 27 needs r < 1/6.
                                    double dist = (treeAmp + 1) * (treeAmp + 1) * (treeAmp + 1)
                                        - ((Math.Abs(k) + 1) * (Math.Abs(l) + 1) * (Math.Abs(m) + 1)) * rNum;
                                    if (dist > 2.5f * (treeAmp + 1) * (treeAmp + 1))
                                        terrainInstance.SetBlockReal(new Vector3(k + dc.x + cpX - 1, l + dc.y + treeHeight + 1, m + dc.z + cpZ - 1), 18);
                                }


                }

                // Clears the chunk's dirty flag once its blocks are written.
                ch.dirty = false;
            }
        
    }
}
