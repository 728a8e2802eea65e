namespace NWCommon
{
	/// <summary>Block ids, the same ones the terrain generators write (3 under the surface, 4 deeper).</summary>
	public enum Cube
	{
		Dirt = 3,
		Stone = 4,
	}
}
