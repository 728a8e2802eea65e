using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using UnityEngine;

namespace NWCommon
{
	/// <summary>
	/// Binary reading and writing on streams, big-endian on every platform. An Int32 array is its
	/// count followed by the values, 4 bytes each; a float is its IEEE bits as an Int32; a string
	/// is its UTF-8 byte count followed by the bytes.
	/// </summary>
	public static class StreamHelpers
	{
		static byte[] ReadBytes(Stream s, int count)
		{
			byte[] b = new byte[count];
			int off = 0;
			while (off < count)
			{
				int n = s.Read(b, off, count - off);
				if (n <= 0) throw new EndOfStreamException();
				off += n;
			}
			return b;
		}

		public static int ReadInt32(this Stream s)
		{
			return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(s, 4));
		}

		public static void WriteInt32(this Stream s, int value)
		{
			byte[] b = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(b, value);
			s.Write(b, 0, 4);
		}

		public static int[] ReadInt32Array(this Stream s)
		{
			int count = s.ReadInt32();
			byte[] b = ReadBytes(s, count * 4);
			int[] values = new int[count];
			for (int i = 0; i < count; i++)
				values[i] = BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(i * 4));
			return values;
		}

		public static void WriteInt32Array(this Stream s, int[] values)
		{
			byte[] b = new byte[4 + values.Length * 4];
			BinaryPrimitives.WriteInt32BigEndian(b, values.Length);
			for (int i = 0; i < values.Length; i++)
				BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(4 + i * 4), values[i]);
			s.Write(b, 0, b.Length);
		}

		public static float ReadFloat(this Stream s)
		{
			return BitConverter.Int32BitsToSingle(s.ReadInt32());
		}

		public static Vector3 ReadVector(this Stream s)
		{
			float x = s.ReadFloat(), y = s.ReadFloat(), z = s.ReadFloat();
			return new Vector3(x, y, z);
		}

		public static void WriteVector(this Stream s, Vector3 v)
		{
			s.WriteInt32(BitConverter.SingleToInt32Bits(v.x));
			s.WriteInt32(BitConverter.SingleToInt32Bits(v.y));
			s.WriteInt32(BitConverter.SingleToInt32Bits(v.z));
		}

		public static string ReadString(this Stream s)
		{
			return Encoding.UTF8.GetString(ReadBytes(s, s.ReadInt32()));
		}

		/// <summary>The whole content of the stream, whatever its position (which is kept).</summary>
		public static byte[] GetBytes(this Stream s)
		{
			long pos = s.Position;
			s.Position = 0;
			byte[] b = ReadBytes(s, (int)s.Length);
			s.Position = pos;
			return b;
		}
	}
}
