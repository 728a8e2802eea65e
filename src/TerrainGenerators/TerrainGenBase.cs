namespace TerrainGenerators
{
	/// <summary>A terrain generator fills a chunk's block data; it runs on the chunk worker threads.</summary>
	public abstract class TerrainGenBase
	{
		public abstract void GenerateChunk(Chunk ch);
	}
}
