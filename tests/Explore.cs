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
	public void Enter()
	{
		var sw = Stopwatch.StartNew();
		Start();
		o.WriteLine("start " + sw.ElapsedMilliseconds);
		Run("call PlayButton UIButton OnClick", "call NewWorldButton UIButton OnClick", "set NameInput UIInput value W", "set SeedInput UIInput value 1",
			"call GenerationToggle UIButton OnClick", "set Game Game forceCompletion true", "call StartButton UIButton OnClick");
		o.WriteLine("entered " + sw.ElapsedMilliseconds + " loading " + game.terrain.Loading + " pos " + game.player.transform.position);
		for (int i = 0; i < 10; i++) { Run("frames 1"); o.WriteLine(i + " pos " + game.player.transform.position + " grounded " + game.player.IsGrounded); }
		o.WriteLine("done " + sw.ElapsedMilliseconds);
		o.WriteLine("cam " + Camera.main.transform.position + " fwd " + Camera.main.transform.forward);
		var map = Member<System.Collections.Generic.Dictionary<long, Chunk>>(game.terrain, "mChunkHashMap");
		int lit = 0; foreach (var c in map.Values) if (c.CurrentChunkState >= Chunk.ChunkState.Lighted) lit++;
		o.WriteLine("chunks " + map.Count + " lit " + lit);
		foreach (var c in map.Values) { o.WriteLine(c.name + " " + c.CurrentChunkState + " verts " + c.GetComponent<MeshFilter>().sharedMesh?.vertexCount); break; }
		for (int y = 4; y < 11; y++) o.WriteLine(y + ": " + game.terrain.GetBlock(new Vector3(0, y, -1)));
	}
}
