/*
 * Checks each special block's placement rule through the variant bits stored above the block id.
 * Value packs a variant as id + (variant << 10). Put calls a block type's SetOrRemove with a ray
 * that ends at the target and a hit that carries only a face normal. Remove calls the same method
 * with the placing flag false on whatever block is already there. Other tests aim the player with
 * LookDown and press the buttons, so the crosshair picks the block; LightCount reads the chunk's
 * private mLights list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The block placement rules (job 8) in a flat world (grass top at y 8): through the player's buttons where the
/// crosshair decides, through the block's own SetOrRemove where the view ray and hit face are the rule's input.
/// </summary>
public class PlacementRulesTests : GameTest
{
	const int cDoor = 64, cFence = 85, cStair = 53, cTorch = 50;

	public PlacementRulesTests()
	{
		// xUnit makes a new instance per test, so each test starts in a new flat world.
		EnterNewWorld("Rules");
	}

	/// <summary>
	/// For example, a door's upper half is Value(64, 16) = 64 + 16 × 1024 = 16448.
	/// </summary>
	static int Value(int id, int variant) { return id + (variant << 10); }

	BlockBase Type(int value) { return Terrain.materials.blockTypes[value]; }

	Chunk Put(int value, Vector3 pos, Vector3 look, Vector3 normal)
	{
		// The ray starts one look vector before pos and points along look, so the rule gets both
		// the view direction and the hit face.
		RaycastHit hit = new RaycastHit { normal = normal };
		return Type(value).SetOrRemove(Terrain, pos, new Ray(pos - look, look), hit, true);
	}

	void Remove(Vector3 pos)
	{
		// The type comes from the block already at pos, so removing a door runs the door's own
		// removal.
		Type(Terrain.GetBlock(pos)).SetOrRemove(Terrain, pos, new Ray(), new RaycastHit(), false);
	}

	int LightCount(Vector3 pos) { return Member<List<LightCube>>(Terrain.GetChunkByPos(pos), "mLights").Count; }

	[Fact]
	public void DoorIsTwoHalvesFacingTheViewAClickTogglesBothAndDiggingRemovesBoth()
	{
		LookDown(70);
		Run("set Player PlayerLogic selectedMaterial " + cDoor);
		Press("LeftBumper");
		// looking along -z: facing 0; the upper half carries bit 16
		Assert.Equal(cDoor, Block(0, 9, -1));
		Assert.Equal(Value(cDoor, 16), Block(0, 10, -1));

		// A place press aimed at the door toggles bit 4 on both halves, turning 0 into 4 and 16
		// into 20; a second press turns them back.
		Press("LeftBumper");
		Assert.Equal(Value(cDoor, 4), Block(0, 9, -1));
		Assert.Equal(Value(cDoor, 20), Block(0, 10, -1));
		Press("LeftBumper");
		Assert.Equal(cDoor, Block(0, 9, -1));
		Assert.Equal(Value(cDoor, 16), Block(0, 10, -1));

		// Digging the lower half also clears the upper one.
		Press("RightBumper");
		Assert.Equal(0, Block(0, 9, -1));
		Assert.Equal(0, Block(0, 10, -1));

		// Looking along +x (tilted toward +z) gives facing 2, so the upper half is 2 | 16 = 18;
		// removing the lower half clears (4, 10, 4).
		Put(cDoor, new Vector3(4, 9, 4), new Vector3(1, -0.2f, 0.5f), Vector3.up);
		Assert.Equal(Value(cDoor, 2), Block(4, 9, 4));
		Assert.Equal(Value(cDoor, 18), Block(4, 10, 4));
		Remove(new Vector3(4, 9, 4));
		Assert.Equal(0, Block(4, 10, 4));
	}

	[Fact]
	public void FenceLinksToFencesAndSolidBlocksBesideItAndUnlinksWhenRemoved()
	{
		Vector3 a = new Vector3(2, 9, 2), b = a + Vector3.right, front = b + Vector3.forward;
		Put(cFence, a, Vector3.down, Vector3.up);
		Assert.Equal(cFence, Block(a.x, a.y, a.z));

		// masks: 1 forward, 2 left, 4 back, 8 right
		Put(cFence, b, Vector3.down, Vector3.up);
		Assert.Equal(Value(cFence, 8), Block(a.x, a.y, a.z));
		Assert.Equal(Value(cFence, 2), Block(b.x, b.y, b.z));
		// Stone (1) goes behind b after b is placed, so b does not link to it yet; placing front
		// adds only front's bit, which makes b 2 | 1.
		Terrain.SetBlock(b + Vector3.back, 1);
		Put(cFence, front, Vector3.down, Vector3.up);
		Assert.Equal(Value(cFence, 4), Block(front.x, front.y, front.z));
		Assert.Equal(Value(cFence, 2 | 1), Block(b.x, b.y, b.z));
		Remove(b);
		// Removing b takes the links out of both neighbours, which become plain fences again, and
		// the stone stays.
		Assert.Equal(cFence, Block(a.x, a.y, a.z));
		Assert.Equal(cFence, Block(front.x, front.y, front.z));
		Assert.Equal(1, Block(b.x, b.y, b.z - 1));
		Put(cFence, b, Vector3.down, Vector3.up);
		// Placed again, b sees front (1), a on its left (2) and the stone behind it (4).
		Assert.Equal(Value(cFence, 1 | 2 | 4), Block(b.x, b.y, b.z));
	}

	[Fact]
	public void StairFacesTheViewAndTurnsUpsideDownOnASideOrUnderside()
	{
		// Looking down along +x gives facing 1, along -x 2, along +z 0 and along -z 3.
		Put(cStair, new Vector3(2, 9, 2), new Vector3(1, -1, 0.2f), Vector3.up);
		Put(cStair, new Vector3(3, 9, 2), new Vector3(-1, -1, 0.2f), Vector3.up);
		Put(cStair, new Vector3(4, 9, 2), new Vector3(0.2f, -1, 1), Vector3.up);
		Put(cStair, new Vector3(5, 9, 2), new Vector3(0.2f, -1, -1), Vector3.up);
		// A hit on a side face (normal forward, looking along -z) adds the upside-down bit 4 to
		// facing 3, which gives 7; a hit on an underside (normal down, looking along +x) gives 1 |
		// 4 = 5.
		Put(cStair, new Vector3(6, 9, 2), new Vector3(0.2f, 0, -1), Vector3.forward);
		Put(cStair, new Vector3(7, 9, 2), new Vector3(1, 1, 0), Vector3.down);
		Assert.Equal(new[] { Value(cStair, 1), Value(cStair, 2), cStair, Value(cStair, 3), Value(cStair, 7), Value(cStair, 5) },
			new[] { Block(2, 9, 2), Block(3, 9, 2), Block(4, 9, 2), Block(5, 9, 2), Block(6, 9, 2), Block(7, 9, 2) });
	}

	[Fact]
	public void TorchStandsOnTheFloorOrHangsOnTheHitWallAndAddsItsLight()
	{
		Vector3 floor = new Vector3(2, 9, 2);
		int lights = LightCount(floor);
		// The hit normal alone picks the variant: up gives 0, right 1, left 2, forward 3 and back
		// 4.
		Put(cTorch, floor, new Vector3(0.3f, -1, 0.2f), Vector3.up);
		Put(cTorch, new Vector3(4, 9, 2), new Vector3(-1, 0, 0.2f), Vector3.right);
		Put(cTorch, new Vector3(6, 9, 2), new Vector3(1, 0, 0.2f), Vector3.left);
		Put(cTorch, new Vector3(8, 9, 2), new Vector3(0.2f, 0, -1), Vector3.forward);
		Put(cTorch, new Vector3(10, 9, 2), new Vector3(0.2f, 0, 1), Vector3.back);
		Assert.Equal(new[] { cTorch, Value(cTorch, 1), Value(cTorch, 2), Value(cTorch, 3), Value(cTorch, 4) },
			new[] { Block(2, 9, 2), Block(4, 9, 2), Block(6, 9, 2), Block(8, 9, 2), Block(10, 9, 2) });
		// Each of the five torches adds one light to floor's chunk, and removing the floor torch
		// removes exactly one.
		Assert.Equal(lights + 5, LightCount(floor));

		Remove(floor);
		Assert.Equal(0, Block(2, 9, 2));
		Assert.Equal(lights + 4, LightCount(floor));
	}

	[Fact]
	public void LightBlockAddsALightWherePlacedAndTakesItAwayWhenDug()
	{
		Vector3 pos = new Vector3(3, 9, 3);
		int lights = LightCount(pos);
		Put(89, pos, Vector3.down, Vector3.up);
		Assert.Equal(89, Block(3, 9, 3));
		Assert.Equal(lights + 1, LightCount(pos));
		Remove(pos);
		Assert.Equal(lights, LightCount(pos));
		// on the bottom layer the light is one below, as everywhere, not wrapped to the top
		Put(89, new Vector3(3, 0, 3), Vector3.down, Vector3.up);
		// The light just added sits at index lights, because the earlier one was removed again.
		Assert.Equal(new Vector3(3, -1, 3), Member<List<LightCube>>(Terrain.GetChunkByPos(pos), "mLights")[lights].mOffset);
	}

	[Fact]
	public void NothingBelowYTwoIsDug()
	{
		// This clears x -1..1 and z -3..-1 from y 8 down to y 2, so the crosshair at LookDown(85)
		// reaches the layer at y 1.
		for (int x = -1; x <= 1; x++)
			for (int z = -3; z <= -1; z++)
				for (int y = 2; y <= 8; y++)
					Terrain.SetBlock(new Vector3(x, y, z), 0);
		LookDown(85);
		Press("RightBumper");
		// The block at y 1 stays 4, and the remove press plays glass2 instead of dig.
		Assert.Equal(4, Block(0, 1, -1));
		Assert.True(AudioController.IsPlaying("glass2"));
		Assert.False(AudioController.IsPlaying("dig"));
	}

	[Fact]
	public void PickAxeAlwaysDigsWithThePlaceButton()
	{
		LookDown(70);
		Run("set Player PlayerLogic selectedMaterial 270");
		// With item 270 selected, the place button digs the grass at (0, 8, -1) and puts nothing
		// above it.
		Press("LeftBumper");
		Assert.Equal(0, Block(0, 8, -1));
		Assert.Equal(0, Block(0, 9, -1));
	}

	[Fact]
	public void LighterLightsOnlyTntWhoseExplosionClearsASphere()
	{
		LookDown(70);
		Run("set Player PlayerLogic selectedMaterial 275");
		Press("LeftBumper");
		// On grass the lighter changes nothing; on TNT (46) it sets variant 1.
		Assert.Equal(2, Block(0, 8, -1));

		Terrain.SetBlock(new Vector3(0, 8, -1), 46);
		Press("LeftBumper");
		Assert.Equal(Value(46, 1), Block(0, 8, -1));
		// The player is moved away before 300 frames pass.
		Run("set Player Transform position 0,30,20", "frames 300");
		// centre (0.5, 8.5, -0.5): within 4 blocks gone, beyond kept
		Assert.Equal(0, Block(0, 8, -1));
		Assert.Equal(0, Block(3, 8, -1));
		Assert.Equal(0, Block(0, 5, -1));
		Assert.Equal(2, Block(5, 8, -1));
		Assert.Equal(4, Block(0, 3, -1));
		Assert.True(AudioController.IsPlaying("explosion"));
	}
}
