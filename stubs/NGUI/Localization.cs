// Stand-in for NGUI's Localization: looks keys up in a string table, falling back to the key.
using System.Collections.Generic;

public static class Localization
{
	public static Dictionary<string, string> dictionary = new Dictionary<string, string>();

	public static string Get(string key)
	{
		string text;
		return key != null && dictionary.TryGetValue(key, out text) ? text : key;
	}
}
