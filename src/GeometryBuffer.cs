/*
 * Holds reusable scratch arrays for building one chunk's mesh. Vertices, UVs, colours and one
 * index list per material are written into fixed 65536-entry buffers, while vertexCount and
 * indexCount track how much of each is filled. Reset clears the counts before a build, and
 * CopyArrays then trims the filled parts into exact-size arrays.
 */
using UnityEngine;

public class GeometryBuffer
{
    const int sChunkDim = Chunk.sChunkDim;
	const int sChunkDimTimes2 = sChunkDim * 2;
	const int chunkDimAndMask = sChunkDim - 1;
	
    internal Vector3[] chunkVertices;
	internal Vector2[] chunkUVs;
    internal Color[] chunkColors;
    internal int[][] chunkIndeces;
    internal int lightVertexCount;
    internal bool[] mBrightnessCheck = new bool[xdimXL * ydimXL * zdimXL];
    internal float[] LA_Sun_float = new float[xdim * ydim * zdim];
    internal float[] LA_Lights_float = new float[xdim * ydim * zdim];
    
    internal int vertexCount;
    internal int[] indexCount;
    
    internal Vector3[] vertices;
    internal Vector2[] uvs;
    internal Color[] colors;
    internal int[][] indeces;
    internal int materialCount;
    
    public GeometryBuffer(int materialCount_)
    {
        materialCount = materialCount_;
        
    	// Fixed capacity: anything writing vertices or indices must stay below 65536 entries per
    	// array.
    	chunkVertices = new Vector3[65536];
    	chunkUVs = new Vector2[65536];
        chunkColors = new Color[65536];
        chunkIndeces = new int[materialCount][];
        for( int i = 0; i < materialCount; i++ )
        {
    	    chunkIndeces[i] = new int[65536];        
        }
        indeces = new int[materialCount][];
        indexCount = new int[materialCount];
    }
    
    static int sChunkHeight = Chunk.sChunkHeight;
    
                
    internal static int[] trivialMeshIndices = new int[3];    
        
    /// <summary>
    /// Each axis gets one padding cell per side so values can be read across the chunk edge.
    /// </summary>
    static int xdim = Chunk.sChunkDim + 2;//[-] [1]-[16] [+]
    static int ydim = Chunk.sChunkHeight + 2;//[-] [1]-[64] [+]
    static int zdim = Chunk.sChunkDim + 2;//[-] [1]-[16] [+]
    /// <summary>
    /// These strides make y the innermost axis, x the next and z the outermost.
    /// </summary>
    static int zoffset = ydim * xdim;
    static int xoffset = ydim;
    
    /// <summary>
    /// The XL grid spans three chunk widths plus two cells in x and z, but only one chunk's height.
    /// </summary>
    static int xdimXL = xdim*3 + 2;
    static int ydimXL = ydim;
    static int zdimXL = zdim*3 + 2;
            
    /// <summary>
    /// Only the counts are reset; old data past them stays in the buffers and is ignored because
    /// CopyArrays copies just up to the counts.
    /// </summary>
    internal void Reset()
    {
        vertexCount = 0;
        for (int i = 0; i < materialCount; ++i)
        {
            indexCount[i] = 0;
        }
    }
    
    /// <summary>
    /// Allocates new arrays on each call, so arrays handed out from an earlier build are not
    /// overwritten.
    /// </summary>
    internal void CopyArrays()
    {
        vertices = new Vector3[vertexCount];
        System.Array.Copy(chunkVertices, vertices, vertexCount);
        
        uvs = new Vector2[vertexCount];
        System.Array.Copy(chunkUVs, uvs, vertexCount);

        for (int i = 0; i < materialCount; ++i)
        {
            indeces[i] = new int[indexCount[i]];
            System.Array.Copy(chunkIndeces[i], indeces[i], indexCount[i]);
        }
    }
    
}
