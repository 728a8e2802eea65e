namespace NWCommon.Container
{
	/// <summary>A pair of values, read through mA and mB.</summary>
	public class Touple<A, B>
	{
		public A mA;
		public B mB;

		public Touple(A a, B b)
		{
			mA = a;
			mB = b;
		}
	}
}
