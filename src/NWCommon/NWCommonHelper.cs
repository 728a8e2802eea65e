/*
 * Sets every element of a whole array to one value with Array.Fill.
 */
using System;

namespace NWCommon
{
	/// <summary>Fills whole arrays with one value.</summary>
	public static class NWCommonHelper
	{
		/// <summary>
		/// A null array throws; an empty one stays unchanged.
		/// </summary>
		public static void MemSetByte(byte[] array, byte value) { Array.Fill(array, value); }
		public static void MemSetBool(bool[] array, bool value) { Array.Fill(array, value); }
		public static void MemSetInt(int[] array, int value) { Array.Fill(array, value); }
	}
}
