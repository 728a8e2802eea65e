/*
 * Defines small lighting data holders. LightNode pairs an int index with a chunk, and LightCube
 * stores an offset, a chunk base position and a brightness byte.
 */
using System;
using UnityEngine;

internal struct LightNode
{
    public int index;
    public Chunk chunk;

    public LightNode(int indx, Chunk ch)
    {
        index = indx;
        chunk = ch;
    }
}
public class LightCube : IDisposable
{
    public Vector3 mOffset;
    public Vector3 mChunkBasePos;
    public byte mBrightness;

    public LightCube(Vector3 offsetPos, byte brightness, Vector3 chunkBasePos, bool fire)
    {
        this.mOffset = offsetPos;
        this.mChunkBasePos = chunkBasePos;
        this.mBrightness = brightness;
    }

    public void Dispose()
    {
    }
}
