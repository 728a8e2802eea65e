namespace NWCommon
{
	/// <summary>Chunk size in blocks, the same as Chunk.sChunkDim.</summary>
	public static class BlockData
	{
		public const int CHUNK_DEPTH = 16;
		public const int CHUNK_HORIZONTAL = 16;
	}
}
