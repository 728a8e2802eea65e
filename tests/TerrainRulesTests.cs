/*
 * Checks the terrain's storage, its generation and its path finding. The first test writes blocks
 * into two chunks, quits and reads the .dcda by hand. Each changed chunk is one record of fixed
 * size whose five-int header holds the chunk coordinates and sizes, and a later save overwrites
 * that record instead of appending. Generate rebuilds the terrain with a given generator and seed
 * over an empty data stream and gathers the blocks of a fixed area, so the results of two calls
 * can be compared value by value. The last test runs AStarSearch on flat land, first open and then
 * with walls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BlockEngine.AI;
using NWCommon;
using UnityEngine;
using Xunit;

/// <summary>The terrain's rules: chunk records in the .dcda, generators per seed, A* over the blocks.</summary>
public class TerrainRulesTests : GameTest
{
	/// <summary>
	/// 20 header bytes (five Int32) plus 4 bytes for each of the 256 × 64 = 16384 blocks and for
	/// one more int: 20 + 4 × 16385 = 65560 bytes.
	/// </summary>
	const int cRecord = 20 + 4 * (256 * 64 + 1);

	[Fact]
	public void ChangedChunksAreSavedAsRecordsLoadedBackAndOverwrittenInPlace()
	{
		EnterNewWorld("Vault");
		// Four changes fall in chunk (0, 0), including y 1 and y 63 near both ends of the height,
		// and (-5, 20, -9) falls in chunk (-1, -1), so two records are written.
		Terrain.SetBlock(new Vector3(3, 1, 4), 7);
		Terrain.SetBlock(new Vector3(3, 63, 4), 1);
		Terrain.SetBlock(new Vector3(15, 8, 15), 0);
		Terrain.SetBlock(new Vector3(-5, 20, -9), 5);
		// 1070 = 46 + (1 << 10), which is TNT with variant 1, the lit state in the placement
		// tests.
		Terrain.SetBlock(new Vector3(10, 40, 10), 1070);
		StandIn.Quit();

		string file = Path.Combine(WorldData, "Vault.dcda");
		Assert.Equal(2 * cRecord, new FileInfo(file).Length);
		using (FileStream s = File.OpenRead(file))
		{
			int[][] headers = { ReadHeader(s, 0), ReadHeader(s, cRecord) };
			Assert.Contains(headers, h => h[1] == 0 && h[2] == 0);
			Assert.Contains(headers, h => h[1] == -1 && h[2] == -1);
			// Apart from its chunk coordinates, each header holds the same first value and the
			// sizes 16 and 64.
			Assert.All(headers, h => Assert.Equal(new[] { 1234567891, h[1], h[2], 16, 64 }, h));
		}

		StandIn.Reset();
		Start();
		EnterSavedWorld("Vault");
		Assert.Equal(7, Block(3, 1, 4));
		Assert.Equal(1, Block(3, 63, 4));
		Assert.Equal(0, Block(15, 8, 15));
		Assert.Equal(5, Block(-5, 20, -9));
		// Digging (15, 8, 15) leaves its neighbours as grass, both in the same chunk and in the
		// next one.
		Assert.Equal(2, Block(14, 8, 15));
		Assert.Equal(2, Block(16, 8, 16));
		// the lit TNT's explosion object is made once, however often the deferred objects are made
		Chunk home = Terrain.GetChunkByPos(new Vector3(10, 40, 10));
		// Invoked once more through reflection, in addition to the call made while loading.
		typeof(Chunk).GetMethod("InstantiateDeferredGameObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(home, null);
		Assert.Single(home.GetComponentsInChildren<GameEvents.Explosion>());

		Terrain.SetBlock(new Vector3(3, 1, 4), 4);
		Click("HUDBackButton");
		// Saving the changed chunk again keeps the file at two records, so the record is
		// overwritten in place, and the new block 4 reads back.
		Assert.Equal(2 * cRecord, new FileInfo(file).Length);
		EnterSavedWorld("Vault");
		Assert.Equal(4, Block(3, 1, 4));
		Assert.Equal(1, Block(3, 63, 4));
	}

	/// <summary>
	/// Reads five Int32 values in a row from position with the stream's ReadInt32 extension.
	/// </summary>
	static int[] ReadHeader(Stream s, long position)
	{
		s.Position = position;
		return Enumerable.Range(0, 5).Select(i => s.ReadInt32()).ToArray();
	}

	/// <summary>The blocks the terrain makes for two chunks' columns with that generator and seed.</summary>
	int[] Generate(BlockTerrain.TerrainGenerationType type, int seed, int[] flatMaterials = null)
	{
		// Close and Init reset the terrain so that the new seed and generator take effect; an
		// empty MemoryStream as data means every chunk is generated and none is loaded.
		Terrain.Close();
		Terrain.seed = seed;
		Terrain.mChunkGenerationType = type;
		Terrain.Init();
		if (flatMaterials != null)
			((TerrainGenerators.FlatLand)Member<TerrainGenerators.TerrainGenBase[]>(Terrain, "terrainGenerators")[2]).mDefaultMaterial = flatMaterials;
		Terrain.InitFromDataStream(new MemoryStream());
		List<int> blocks = new List<int>();
		// x runs from -8 to 23, z from 0 to 15 and y from 0 to 63, giving 32 × 16 × 64 = 32768
		// values across the chunk border at x 0. y is innermost, so the first 64 values are the
		// column at (-8, 0).
		for (int x = -8; x < 24; x++)
			for (int z = 0; z < 16; z++)
				for (int y = 0; y < 64; y++)
					blocks.Add(Block(x, y, z));
		return blocks.ToArray();
	}

	[Fact]
	public void BasicGeneratorIsTheSameForASeedAndDiffersForAnother()
	{
		Start();
		int[] a = Generate(BlockTerrain.TerrainGenerationType.TG_Basic, 11);
		Assert.Equal(a, Generate(BlockTerrain.TerrainGenerationType.TG_Basic, 11));
		Assert.NotEqual(a, Generate(BlockTerrain.TerrainGenerationType.TG_Basic, 12));
		// The basic world must have both air and solid blocks, so an all-air result cannot pass.
		Assert.Contains(0, a);
		Assert.Contains(a, b => b != 0);
	}

	[Fact]
	public void ExtendedGeneratorIsTheSameForASeedAndDiffersForAnother()
	{
		Start();
		int[] a = Generate(BlockTerrain.TerrainGenerationType.TG_Extended, 11);
		Assert.Equal(a, Generate(BlockTerrain.TerrainGenerationType.TG_Extended, 11));
		Assert.NotEqual(a, Generate(BlockTerrain.TerrainGenerationType.TG_Extended, 12));
		Assert.NotEqual(a, Generate(BlockTerrain.TerrainGenerationType.TG_Basic, 11));
	}

	[Fact]
	public void FlatGeneratorLaysItsThreeMaterialsWhateverTheSeed()
	{
		Start();
		int[] a = Generate(BlockTerrain.TerrainGenerationType.TG_FlatLand, 11, new[] { 2, 3, 4 });
		Assert.Equal(a, Generate(BlockTerrain.TerrainGenerationType.TG_FlatLand, 12, new[] { 2, 3, 4 }));
		int[] column = Generate(BlockTerrain.TerrainGenerationType.TG_FlatLand, 11, new[] { 5, 12, 4 }).Take(10).ToArray();
		// With materials {5, 12, 4}, y 0–6 are 4, y 7 is 12, y 8 is 5 and y 9 is air: the third
		// material fills the bottom and the first forms the top layer.
		Assert.Equal(new[] { 4, 4, 4, 4, 4, 4, 4, 12, 5, 0 }, column);
	}

	[Fact]
	public void AStarFindsTheStraightWalkAWalkAroundAWallAndNoneBetweenPillarCorners()
	{
		EnterNewWorld("Maze");
		AStarSearch straight = new AStarSearch(Terrain, new Vector3(2, 9, 2), new Vector3(8, 9, 2), 1, SearchConnection.Instance);
		Assert.True(straight.Run(1000));
		// From x 2 to x 8 is six steps of cost 1 and seven nodes counting the start. Node
		// positions are block centres, hence 8.5, 9.5, 2.5.
		Assert.Equal(7, straight.PathResult.Count);
		Assert.Equal(new Vector3(8.5f, 9.5f, 2.5f), straight.PathResult.Last().mPosition);
		Assert.Equal(6f, straight.PathCosts, 3);

		// a wall two blocks high from z -1 to 5 at x 5: the walk goes round it
		for (int z = -1; z <= 5; z++)
			for (int y = 9; y <= 10; y++)
				Terrain.SetBlock(new Vector3(5, y, z), 1);
		AStarSearch around = new AStarSearch(Terrain, new Vector3(2, 9, 2), new Vector3(8, 9, 2), 1, SearchConnection.Instance);
		Assert.True(around.Run(5000));
		Assert.DoesNotContain(around.PathResult, n => n.x == 5 && n.z >= -1 && n.z <= 5);
		// The walk around the wall must cost more than the straight 6.
		Assert.True(around.PathCosts > 6f);

		// four pillars two high beside the start: no straight step, and no diagonal cuts a pillar's corner
		foreach (Vector3 side in new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back })
			for (int y = 9; y <= 10; y++)
				Terrain.SetBlock(new Vector3(20, y, 20) + side, 1);
		AStarSearch trapped = new AStarSearch(Terrain, new Vector3(20, 9, 20), new Vector3(30, 9, 20), 1, SearchConnection.Instance);
		Assert.True(trapped.Run(5000));
		// Run still returns true while PathResult stays null.
		Assert.Null(trapped.PathResult);
	}
}
