namespace BlockEngine.AI
{
	/// <summary>An integer cell offset.</summary>
	public struct Vec3i
	{
		public int x, y, z;

		public Vec3i(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
