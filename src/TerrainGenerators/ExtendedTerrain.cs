/*
 * Generates a chunk from simplex noise, with a per-column temperature that picks materials from
 * three bands split by the two static thresholds. The first pass computes each column's
 * temperature and height, writes the surface block for its band and stores the temperature in the
 * chunk's temperature array. The second pass scans each column downward using numbers drawn
 * beforehand from the chunk's generator. It places band-specific surface items, records trees,
 * fills the layers below the surface and fills empty cells up to sandLevel. The third pass builds
 * trunks and crowns from the records.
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
    public class ExtendedTerrain : TerrainGenBase
    {
        /// <summary>
        /// Both thresholds are static, so changing either affects every instance and every chunk
        /// generated afterwards.
        /// </summary>
        public static float arcticTreshhold = -0.1f;
        public static float desertTreshhold = 0.45f;

        public Perlin perlinFunc1, perlinFunc2;
        public float mBaseHeight;
        public ExtendedTerrain(int seed, float baseHeight)
        {
            mBaseHeight = baseHeight;
            perlinFunc1 = new Perlin();
            perlinFunc2 = new Perlin();
            perlinFunc1.Initialize(seed);
            perlinFunc2.Initialize(seed + 2);

        }


        override public void GenerateChunk(Chunk ch)
        {
            List<DeferredCreation> deferredObjects = new List<DeferredCreation>();

            float perlinScaleCoeff = 0.0390625f;

            int chunkWidth = Chunk.sChunkDim;
            int chunkHeight = Chunk.sChunkHeight;

            int cpX = ch.mChunkX * chunkWidth;
            int cpZ = ch.mChunkZ * chunkWidth;

            NWRandom rand = ch.ChunkRand;
            BlockTerrain terrainInstance = ch.terrain;


            int[] blockData = ch.mBlockData;
            float[] chunkTemperature = ch.mChunkTemperature;
            // The cast happens before the multiplication: a base height of 10.7 gives 10 * 2 = 20
            // and a sandLevel of 19.
            int baseHeightLevel = (int)mBaseHeight*2;
            int sandLevel = baseHeightLevel - 1;
            const float perlinCoeff1 = 1.0f;

            // Temperature noise advances 1/(chunkWidth*16) per block, so one unit of input spans
            // the width of 16 chunks.
            float temperaturePerlinCoeff = 1f / (chunkWidth * 16);
            const float perlinCoeff3 = 18;
            float treeEndHeigth = 32;
            const float perlinCoeff4 = 1.25f;

            const int xoff = 1;
            const int yoff = 1;
            // xoff and yoff are 1, so zoff is 1 and z stays the world z.
            const int zoff = xoff * yoff;

            // find terrain surface levels
            for (int cz = 1; cz < chunkWidth + 1; ++cz)
            {
                int x = ch.mChunkX * chunkWidth;
                int z = zoff*(cpZ + cz-1);
                int cZ = cz * Chunk.zoffset; 
                for (int cx = 1; cx < chunkWidth + 1; ++cx)
                {
                    int cIdx = cZ + cx * Chunk.xoffset;
                    
                    // Noise 0 gives 0.3, which lies between the two thresholds, while noise 0.5
                    // gives 0.5, which is above the desert threshold.
                    float temperature = SimplexNoise.GetNoise(x * temperaturePerlinCoeff, z * temperaturePerlinCoeff) * 0.4f + 0.3f;

                    // Height is the squared absolute noise times 0.175·chunkHeight, plus 18·(noise
                    // + 0.95) from a layer at 0.3 of the base frequency.
                    int y = ((int)(perlinCoeff1 * Math.Pow(Math.Abs(SimplexNoise.GetNoise(x * perlinScaleCoeff, z * perlinScaleCoeff)), 2) * 0.175f * chunkHeight));
                    y += (int)(perlinCoeff3 * (SimplexNoise.GetNoise((x * perlinScaleCoeff*0.3f), (z * perlinScaleCoeff*0.3f)) +0.95f));

                    // Low heights are lifted. With baseHeightLevel 20, y 6 becomes 20 + (6 - 10) =
                    // 16, and y 10 to 19 all become 20, forming flat ground at base level.
                    if (y < baseHeightLevel/2) y = baseHeightLevel + (y - baseHeightLevel/2);
                    else if (y < baseHeightLevel) y = baseHeightLevel;
                    
                    if (y <= 1) y = 1; 
                    if (y > chunkHeight - 2) y = chunkHeight - 2;

                    // Non-desert columns cool by 0.01 per block of height, so 0.3 at y 50 becomes
                    // -0.2, in the cold band. Desert columns keep their value.
                    if (temperature < desertTreshhold)
                    {
                        temperature = temperature - 0.01f * y;
                    }
                    // The value is stored per column at cz + cx·Chunk.zdim, and the later passes
                    // read it back from there.
                    chunkTemperature[cz + cx*Chunk.zdim] = temperature;
                    if (temperature > desertTreshhold)
                        blockData[cIdx + y] = 12;
                    else if (temperature > arcticTreshhold)
                        blockData[cIdx + y] = 2;
                    else blockData[cIdx + y] = 1026;

                    // A surface below sandLevel gets material 3 instead of its band's material.
                    if (y < sandLevel)
                        blockData[cIdx + y] = 3;
                    ++x;
                }
            }


            // The lookup below reads indices 1 to chunkWidth·chunkWidth of this array; for example
            // cz 1, cx 1 reads index 1.
            int[] rands = new int[(chunkWidth + 2) * (chunkWidth + 2)];

            for (int i = 0; i < rands.Length; ++i) { 
                 rands[i] = rand.Next(0, 1024);
            }



            for (int cz = 1; cz < chunkWidth + 1; ++cz)
            {
                int cZ = cz * Chunk.zoffset;
                for (int cx = 1; cx < chunkWidth + 1; ++cx)
                {
                    int cIdx = cZ + cx * Chunk.xoffset;

        
                    int rn = rands[(cz - 1) * chunkWidth + 1 + (cx - 1)];
                    int yPoint = 0;

                    for (int i = chunkHeight; i >= 0; --i)
                    {
                        int tmpIdx = cIdx + i;
                        if (blockData[tmpIdx] > 0 || yPoint > 0)
                        {
                            // Items and trees only appear on surfaces at or above sandLevel.
                            if (yPoint == 0 && i >= sandLevel)
                            {

                                float temperatureLevel = chunkTemperature[cz + cx * Chunk.zdim];
                                // The middle band uses rn 513 to 542 and four single values to
                                // pick items. The cold band keeps that range but turns the single
                                // values into 544, and the desert band uses 544 for all of them.
                                if (temperatureLevel > arcticTreshhold && temperatureLevel < desertTreshhold)
                                {
                                    if (rn > 512 && rn < 512 + 31)
                                        blockData[tmpIdx + 1] = 543;
                                    if (rn == 512 + 44) blockData[tmpIdx + 1] = 556;
                                    if (rn == 512 + 43) blockData[tmpIdx + 1] = 555;
                                    if (rn == 512 + 6) blockData[tmpIdx + 1] = 518;
                                    if (rn == 512 + 45) blockData[tmpIdx + 1] = 557;
                                }
                                else if (temperatureLevel < arcticTreshhold)
                                {
                                    if (rn > 512 && rn < 512 + 31)
                                        blockData[tmpIdx + 1] = 543;
                                    if (rn == 512 + 44) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 43) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 6) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 45) blockData[tmpIdx + 1] = 544;
                                }
                                else
                                {
                                    if (rn > 512 && rn < 512 + 31)
                                        blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 44) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 43) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 6) blockData[tmpIdx + 1] = 544;
                                    if (rn == 512 + 45) blockData[tmpIdx + 1] = 544;
                                }

                                // Trees need rn 1 to 6 (6 in 1024) away from the edges. Desert
                                // columns record a trunk with leaf value -1. Elsewhere the trunk
                                // is 17 for rn 1 to 4 and 186 for 5 to 6, and the leaves are 185
                                // for rn 1 or 4 and 18 otherwise.
                                if (rn > 0 && rn < 7 && cx > 2 && cx < chunkWidth - 3 && cz > 2 && cz < chunkWidth - 3)
                                {
                                    if (temperatureLevel > desertTreshhold)
                                    {

                                        deferredObjects.Add(new DeferredCreation(cx, i, cz, 81, 4, 6, -1));//cactus

                                    }
                                    else
                                    {
                                        int treeType = rn < 5 ? 17 : 186;
                                        int leafType = (rn % 3 == 1) ? 185 : 18;
                        
                                        deferredObjects.Add(new DeferredCreation(cx, i, cz, treeType, 4, 6, leafType));//tree
                                        
                                    }
                                }

                            }
                            ++yPoint;
                        }

                         // Below the surface, the first cell is 12 in the desert band and 3
                         // elsewhere, and every deeper cell ends as 4.
                         if (yPoint > 1)
                          {
                              float temperatureLevel = chunkTemperature[cz + cx * Chunk.zdim];
                              if (temperatureLevel > desertTreshhold) blockData[tmpIdx] = 12;
                              else if (temperatureLevel > arcticTreshhold) blockData[tmpIdx] = 3;
                              else blockData[tmpIdx] = 3;
                         }
                         if (yPoint > 2)
                         {
                             float temperatureLevel = chunkTemperature[cz + cx * Chunk.zdim];
                             if (temperatureLevel > desertTreshhold) blockData[tmpIdx] = 4;
                             else if (temperatureLevel > arcticTreshhold) blockData[tmpIdx] = 4;
                             else blockData[tmpIdx] = 4;
                         }


                         // Cells below the surface were already filled, so only empty cells above
                         // the surface reach here. With the surface at 15 and sandLevel 19, cells
                         // 16 to 18 become 9, and 19 becomes 80 in the cold band and 9 otherwise.
                         if (i <= sandLevel && blockData[tmpIdx] == 0)
                         {
                             float temperatureLevel = chunkTemperature[cz + cx * Chunk.zdim];
                             
                             if (temperatureLevel > desertTreshhold) blockData[tmpIdx] = 9;
                             else if (temperatureLevel > arcticTreshhold) blockData[tmpIdx] = 9;
                             else blockData[tmpIdx] = 80;
                             if (i < sandLevel)
                                blockData[tmpIdx] = 9;
                         }
                }
                }
            }



                // creating deferred objects (trees)
                foreach (DeferredCreation dc in deferredObjects)
                {
                    // The trunk stands on the surface block and reaches the cell just below the
                    // crown's centre, so no gap is left under the crown.
                    int treeHeight = rand.Next(dc.additional1, dc.additional2);
                    for (int i = dc.y + 1; i <= dc.y + treeHeight; ++i)
                    {
                        blockData[Chunk.get1DIndex(dc.x, i, dc.z)] = dc.material;
                    }

                    const int treeAmp = 2;
                    // Only records whose leaf value is not -1 get a crown, so desert records leave
                    // a bare trunk of 4 or 5 blocks.
                    if (dc.additional3 != -1)
                        for (int l = -treeAmp; l < treeAmp + 1; ++l)
                            for (int m = -treeAmp; m < treeAmp + 1; ++m)
                                for (int k = -treeAmp; k < treeAmp + 1; ++k)
                                {
                                    if (k == 0 && m == 0 && l < 0) continue;
                                    double rNum = rand.NextDouble();

                                    // The placement test is the same as in BasicTerrain:
                                    // (|k|+1)(|l|+1)(|m|+1)·r < 4.5.
                                    double dist = (treeAmp + 1) * (treeAmp + 1) * (treeAmp + 1)
                                        - ((Math.Abs(k) + 1) * (Math.Abs(l) + 1) * (Math.Abs(m) + 1)) * rNum;
                                    if (dist > 2.5f * (treeAmp + 1) * (treeAmp + 1))
                                        terrainInstance.SetBlockReal(new Vector3(k + dc.x + cpX - 1, l + dc.y + 1 + treeHeight, m + dc.z + cpZ - 1), dc.additional3);
                                    
                                }


                }
                ch.dirty = false;
            }
        
    }
}
