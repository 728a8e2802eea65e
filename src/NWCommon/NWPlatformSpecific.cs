using System;
using System.IO;

namespace NWCommon
{
	public static class NWPlatformSpecific
	{
		public static int GetEnumCount(Type enumType)
		{
			return Enum.GetValues(enumType).Length;
		}

		/// <summary>Copies from the source's current position to its end, then rewinds the copy to 0.</summary>
		public static void CopyStream(Stream from, Stream to)
		{
			from.CopyTo(to);
			to.Position = 0;
		}
	}
}
