namespace TerrainGenerators
{
	/// <summary>
	/// An object (tree, cactus) placed after the surface pass: in-chunk x and z, surface y, its
	/// block id and three generator-specific numbers (e.g. height range, crown type).
	/// </summary>
	public class DeferredCreation
	{
		public int x, y, z, material, additional1, additional2, additional3;

		public DeferredCreation(int x, int y, int z, int material, int additional1, int additional2, int additional3)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.material = material;
			this.additional1 = additional1;
			this.additional2 = additional2;
			this.additional3 = additional3;
		}
	}
}
