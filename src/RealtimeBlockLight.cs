using UnityEngine;

using NWCommon.Lighting;

public class RealtimeBlockLight : MonoBehaviour {


    public BlockTerrain testTerrain;
    Chunk currChunk;
    LightCube lastLightAdd = null;
    public byte intensity = 14;

    void Start () {
    
    }
	
	// Update is called once per frame
	void LateUpdate () {
        // The light added last frame is removed first, so only one light exists as the object
        // moves between chunks; its lit neighbours are queued for relighting so the removal shows
        // even when no light is added below.
        if (lastLightAdd != null) {
            currChunk.mLights.Remove(lastLightAdd);
            lastLightAdd = null;
            foreach (Chunk ch in currChunk.chunkNeighbours) {
                if (ch != null && ch.CurrentChunkState == Chunk.ChunkState.Lighted && testTerrain.AddChunkToProcessQueue(ch, true))
                    ch.CurrentChunkState = Chunk.ChunkState.WaitingForRelight;
            }
        }

        long nIdx = testTerrain.GetIndexByPosition(transform.position);
        currChunk = null;

        if (testTerrain.mChunkHashMap.TryGetValue(nIdx, out currChunk)) {
            
            // Chunks before WaitingForRelight are skipped; no light is added, so nothing is removed next
            // frame.
            if (currChunk.CurrentChunkState < Chunk.ChunkState.WaitingForRelight) return;
            
            Vector3 blkPos = Chunk.GetPosInChunkCoords(transform.position); // obj - chunk origin
            // Placed one block below the object's block position.
            lastLightAdd = currChunk.AddLight((int)blkPos.x, (int)blkPos.y-1, (int)blkPos.z, intensity);
            

            // Every lit neighbour is queued for relighting so light crossing chunk borders is updated.
            foreach (Chunk ch in currChunk.chunkNeighbours) {
                if (ch.CurrentChunkState == Chunk.ChunkState.Lighted && testTerrain.AddChunkToProcessQueue(ch, true))
                    ch.CurrentChunkState = Chunk.ChunkState.WaitingForRelight;
            }
        }

    }
}
