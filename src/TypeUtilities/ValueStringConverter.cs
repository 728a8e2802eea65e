/*
 * Turns values into invariant-culture strings and back with a converter chosen by exact type. A
 * fixed table covers string, int, float, bool, Guid, byte arrays, Vector3 and Quaternion, one
 * shared name-based converter serves any enum, and anything else raises NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TypeUtilities
{
	/// <summary>
	/// Converts the stored value types to and from strings in the invariant culture: floats
	/// round-trip exactly, vectors and quaternions are "x,y,z" and "x,y,z,w", byte arrays base64,
	/// enums their member names.
	/// </summary>
	public static class ValueStringConverter
	{
		/// <summary>
		/// Pairs the to-string and from-string lambdas of one table entry; the type argument is
		/// ignored because each instance serves a single type.
		/// </summary>
		class Converter : IValueStringConverter
		{
			Func<object, string> mTo;
			Func<string, object> mFrom;

			public Converter(Func<object, string> to, Func<string, object> from)
			{
				mTo = to;
				mFrom = from;
			}

			public string ConvertToString(object value) { return mTo(value); }
			public object ConvertFromString(Type type, string data) { return mFrom(data); }
		}

		class EnumConverter : IValueStringConverter
		{
			public string ConvertToString(object value) { return value.ToString(); }
			/// <summary>
			/// Parsing needs the concrete enum type, which is why the interface passes it;
			/// Enum.Parse also accepts a numeric string.
			/// </summary>
			public object ConvertFromString(Type type, string data) { return Enum.Parse(type, data); }
		}

		static CultureInfo sCulture = CultureInfo.InvariantCulture;
		static IValueStringConverter sEnumConverter = new EnumConverter();
		/// <summary>
		/// Keys match exactly, so the runtime type must be one of these; bool writes "True" or
		/// "False", and bool.Parse accepts either case.
		/// </summary>
		static Dictionary<Type, IValueStringConverter> sConverters = new Dictionary<Type, IValueStringConverter>
		{
			{ typeof(string), new Converter(v => (string)v, s => s) },
			{ typeof(int), new Converter(v => ((int)v).ToString(sCulture), s => int.Parse(s, sCulture)) },
			{ typeof(float), new Converter(v => F((float)v), s => P(s)) },
			{ typeof(bool), new Converter(v => (bool)v ? "True" : "False", s => bool.Parse(s)) },
			{ typeof(Guid), new Converter(v => ((Guid)v).ToString(), s => new Guid(s)) },
			{ typeof(byte[]), new Converter(v => Convert.ToBase64String((byte[])v), s => Convert.FromBase64String(s)) },
			{ typeof(Vector3), new Converter(
				v => { Vector3 a = (Vector3)v; return F(a.x) + "," + F(a.y) + "," + F(a.z); },
				s => { float[] f = Split(s, 3); return new Vector3(f[0], f[1], f[2]); }) },
			{ typeof(Quaternion), new Converter(
				v => { Quaternion q = (Quaternion)v; return F(q.x) + "," + F(q.y) + "," + F(q.z) + "," + F(q.w); },
				s => { float[] f = Split(s, 4); return new Quaternion(f[0], f[1], f[2], f[3]); }) },
		};

		/// <summary>
		/// "R" gives text that parses back to the same float, e.g. 0.1f becomes "0.1".
		/// </summary>
		static string F(float f) { return f.ToString("R", sCulture); }
		static float P(string s) { return float.Parse(s, NumberStyles.Float, sCulture); }

		static float[] Split(string s, int count)
		{
			string[] parts = s.Split(',');
			// "1,2" read as a Vector3 throws here instead of leaving a component unset;
			// NumberStyles.Float allows spaces around each number.
			if (parts.Length != count)
				throw new FormatException("Expected " + count + " comma-separated numbers: " + s);
			return Array.ConvertAll(parts, P);
		}

		static IValueStringConverter Find(Type type)
		{
			IValueStringConverter converter;
			if (sConverters.TryGetValue(type, out converter))
				return converter;
			if (type.IsEnum)
				return sEnumConverter;
			throw new NotSupportedException("No string conversion for " + type.FullName);
		}

		public static string ConvertToString(object value)
		{
			// Dispatches on value.GetType(), so a null value throws before any converter runs.
			return Find(value.GetType()).ConvertToString(value);
		}

		public static object ConvertFromString(Type type, string data)
		{
			return Find(type).ConvertFromString(type, data);
		}
	}
}
