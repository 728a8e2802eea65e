using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Explore : GameTest
{
	ITestOutputHelper o;
	public Explore(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Menu()
	{
		var sw = Stopwatch.StartNew();
		Start(1);
		var map = Member<System.Collections.Generic.Dictionary<long, Chunk>>(game.terrain, "mChunkHashMap");
		for (int i = 0; i < 200; i++) {
			Run("frames 1");
			Chunk c = game.terrain.GetChunkByPos(new Vector3(8, 10, -12));
			int lit = 0; foreach (var ch in map.Values) if (ch.CurrentChunkState >= Chunk.ChunkState.Lighted) lit++;
			if (i % 10 == 0 || (c != null && c.CurrentChunkState >= Chunk.ChunkState.Lighted)) o.WriteLine(i + " " + c?.CurrentChunkState + " verts " + c?.GetComponent<MeshFilter>().sharedMesh?.vertices?.Length + " lit " + lit + " t " + sw.ElapsedMilliseconds);
			if (c != null && c.CurrentChunkState >= Chunk.ChunkState.Lighted) break;
		}
	}
}
