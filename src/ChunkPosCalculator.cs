/*
 * Each frame, also in edit mode, stores this object's position converted by Chunk into in-chunk
 * and chunk coordinates.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChunkPosCalculator: MonoBehaviour
{
    public Vector3 ChunkRel = Vector3.zero;
    public Vector3 ChunkCoords = Vector3.zero;
    
    void Update()
    {
        ChunkRel = Chunk.GetPosInChunkCoords(transform.position);
        ChunkCoords = Chunk.GetChunkPos(transform.position);

    }
    
}
