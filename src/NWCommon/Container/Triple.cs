namespace NWCommon.Container
{
	/// <summary>Three values, read through mA, mB and mC (a reference type, so it may be null).</summary>
	public class Triple<A, B, C>
	{
		public A mA;
		public B mB;
		public C mC;

		public Triple(A a, B b, C c)
		{
			mA = a;
			mB = b;
			mC = c;
		}
	}
}
