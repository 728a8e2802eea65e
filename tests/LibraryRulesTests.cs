/*
 * Checks the general-purpose containers that the game's saves and its name generation lean on,
 * each away from the menus. RoundTrip writes ValuesDictionary values of many kinds as XML, turns
 * the XML into text and parses it back, so both escaping and number formatting are tested.
 * BinaryArray is filled out of key order, with one duplicate key, and then searched at its keys,
 * between them and beyond them. MarkovNameGenerator is asked for thirty names in a row, and each
 * is checked against its own sample data and against the names before it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NWCommon.Container;
using TemplatesDatabase;
using UnityEngine;
using Xunit;

/// <summary>The author's libraries the saves, the music and new worlds rest on: ValuesDictionary, BinaryArray, MarkovNameGenerator.</summary>
public class LibraryRulesTests : GameTest
{
	/// <summary>Saved to XML text and loaded back, as the .dcdi and settings.txt are.</summary>
	static ValuesDictionary RoundTrip(ValuesDictionary values)
	{
		// The reload goes through root.ToString() and XElement.Parse instead of reusing the
		// element, so a value that survives only as an in-memory tree, such as an unescaped quote
		// or bracket, fails here.
		XElement root = new XElement("Root");
		values.Save(root);
		ValuesDictionary read = new ValuesDictionary();
		read.Load(XElement.Parse(root.ToString()));
		return read;
	}

	[Fact]
	public void ValuesDictionaryKeepsEveryStoredTypeThroughXml()
	{
		Start();
		Guid guid = Guid.NewGuid();
		ValuesDictionary inner = new ValuesDictionary();
		inner.SetValue("Depth", 2);
		ValuesDictionary values = new ValuesDictionary();
		values.SetValue("Text", "a \"quoted\" <text> & more");
		values.SetValue("Empty", "");
		values.SetValue("Int", -123456789);
		// 1f / 3f has no short decimal form, so the exact equality below needs the float written
		// with enough digits to round-trip; 1e-30f also has to survive in exponent form.
		values.SetValue("Float", 1f / 3f);
		values.SetValue("Small", 1e-30f);
		values.SetValue("Bool", true);
		values.SetValue("Guid", guid);
		values.SetValue("Bytes", new byte[] { 0, 1, 254, 255 });
		values.SetValue("Vector", new Vector3(0.1f, -2.5f, 1e6f));
		values.SetValue("Rotation", new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
		values.SetValue("Enum", BlockTerrain.TerrainGenerationType.TG_FlatLand);
		values.SetValue("Nested", inner);

		ValuesDictionary read = RoundTrip(values);
		Assert.Equal("a \"quoted\" <text> & more", read.GetValue<string>("Text"));
		Assert.Equal("", read.GetValue<string>("Empty"));
		Assert.Equal(-123456789, read.GetValue<int>("Int"));
		Assert.Equal(1f / 3f, read.GetValue<float>("Float"));
		Assert.Equal(1e-30f, read.GetValue<float>("Small"));
		Assert.True(read.GetValue<bool>("Bool"));
		Assert.Equal(guid, read.GetValue<Guid>("Guid"));
		Assert.Equal(new byte[] { 0, 1, 254, 255 }, read.GetValue<byte[]>("Bytes"));
		Assert.Equal(new Vector3(0.1f, -2.5f, 1e6f), read.GetValue<Vector3>("Vector"));
		Quaternion q = read.GetValue<Quaternion>("Rotation");
		Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.9f }, new[] { q.x, q.y, q.z, q.w });
		Assert.Equal(BlockTerrain.TerrainGenerationType.TG_FlatLand, read.GetValue<BlockTerrain.TerrainGenerationType>("Enum"));
		Assert.Equal(2, read.GetValue<ValuesDictionary>("Nested").GetValue<int>("Depth"));

		// The two-argument GetValue returns the given default for a missing key, while the generic
		// one-argument form throws.
		Assert.Equal(7, read.GetValue("Missing", 7));
		Assert.Throws<KeyNotFoundException>(() => read.GetValue<int>("Missing"));
	}

	[Fact]
	public void BinaryArrayKeepsKeysSortedAndSearchFindsTheGreatestKeyNotAbove()
	{
		BinaryArray<float, string> list = new BinaryArray<float, string>();
		list.Add(12, "noon");
		list.Add(4, "dawn");
		list.Add(20, "dusk");
		// The second key 4 is added after the first, and the expected lists show that equal keys
		// keep their insertion order.
		list.Add(4, "dawn again");
		list.Add(0, "midnight");

		Assert.Equal(new List<float> { 0, 4, 4, 12, 20 }, list.KeyList);
		Assert.Equal(new List<string> { "midnight", "dawn", "dawn again", "noon", "dusk" }, list.ValueList);
		// Search returns the value of the greatest key not above the query: -1 is below key 0 and
		// gives null, 11.99 falls between 4 and 12 and gives the later of the two 4 entries, and
		// 100 gives the last value.
		Assert.Null(list.Search(-1));
		Assert.Equal("midnight", list.Search(0));
		Assert.Equal("dawn again", list.Search(4));
		Assert.Equal("dawn again", list.Search(11.99f));
		Assert.Equal("noon", list.Search(12));
		Assert.Equal("dusk", list.Search(100));
		list.Clear();
		Assert.Null(list.Search(12));
	}

	[Fact]
	public void MarkovNamesAreNewEveryTimeAndKeepTheMinimumLength()
	{
		// The static data serves both as the sample and as the list that no name may copy; the
		// asserted minimum length 2 matches the last constructor argument.
		SollaRio.MarkovNameGenerator names = new SollaRio.MarkovNameGenerator(SollaRio.MarkovNameGenerator.data, 1, 2);
		HashSet<string> seen = new HashSet<string>();
		for (int i = 0; i < 30; i++)
		{
			string name = names.NextName;
			Assert.True(name.Length >= 2);
			Assert.DoesNotContain(name, SollaRio.MarkovNameGenerator.data);
			// HashSet.Add returns false for a repeat, so all thirty names must be distinct.
			Assert.True(seen.Add(name));
		}
	}
}
