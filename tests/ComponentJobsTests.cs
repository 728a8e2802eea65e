/*
 * Drives game components through the player command lines that GameTest provides. Each test builds
 * the scene with Start, or enters a flat world with EnterNewWorld, then adds components to named
 * objects with "add". It sets their fields with "set", invokes their methods with "call", and
 * advances time with "frames" or device and mouse input. It then reads the results back through
 * Find, Member and Scene.Find. The lines in one Run execute in order, so a later line can name an
 * object or component that an earlier line created.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NWCommon;
using NWCommon.Container;
using TemplatesDatabase;
using UnityEngine;
using Xunit;

/// <summary>Jobs 14-16 of shared/JOBS.md: components a scene can use, each run by adding it to an object.</summary>
public class ComponentJobsTests : GameTest
{
	[Fact]
	public void Job14_WeaponFiresEmptiesReloadsAndRecoversWithSounds()
	{
		Start();
		// The magazine starts full at capacity 2, so two shots empty it and the reload path can be
		// reached.
		Run("add Gun Weapon", "set Gun Weapon capacity 2", "set Gun Weapon magazine 2");
		Weapon gun = Find<Weapon>("Gun");
		int changes = 0;
		gun.StateChanged += (s, e) => changes++;

		Run("call Gun Weapon Fire");
		Assert.Equal(Weapon.WeaponState.WaitingForRecover, gun.weaponState);
		// A Fire while the weapon is waiting to recover spends no round, so the magazine holds 1
		// after two Fire calls, not 0.
		Run("call Gun Weapon Fire");
		Assert.Equal(1f, gun.magazine);
		// UpdateWeapon takes elapsed time, and 0.2 is enough for the weapon to recover to Ready.
		Run("call Gun Weapon UpdateWeapon 0.2");
		Assert.Equal(Weapon.WeaponState.Ready, gun.weaponState);
		Run("call Gun Weapon Fire");
		Assert.Equal(Weapon.WeaponState.Empty, gun.weaponState);
		// Firing while empty plays the "empty" sound and leaves the magazine at 0 rather than
		// going negative.
		Run("call Gun Weapon Fire");
		Assert.True(AudioController.IsPlaying("empty"));
		Assert.Equal(0f, gun.magazine);

		Run("call Gun Weapon Released");
		Assert.Equal(Weapon.WeaponState.Reloading, gun.weaponState);
		Assert.True(AudioController.IsPlaying("clipin"));
		// After 1.5 the weapon is still reloading, and after 1 more (2.5 in total) it is Ready.
		// The reload therefore ends somewhere between those two times, and it refills the magazine
		// to the capacity of 2.
		Run("call Gun Weapon UpdateWeapon 1.5");
		Assert.Equal(Weapon.WeaponState.Reloading, gun.weaponState);
		Run("call Gun Weapon UpdateWeapon 1");
		Assert.Equal(Weapon.WeaponState.Ready, gun.weaponState);
		Assert.Equal(2f, gun.magazine);

		Run("set Gun Weapon recoverOnReleased true", "call Gun Weapon Fire", "call Gun Weapon Released");
		Assert.Equal(Weapon.WeaponState.Ready, gun.weaponState);
		// The seven events fit one event per state change along the trace: Ready to
		// WaitingForRecover, back to Ready, Ready to Empty, Empty to Reloading, Reloading to
		// Ready, then Ready to WaitingForRecover and, on Released, back to Ready.
		Assert.Equal(7, changes);
	}

	[Fact]
	public void Job15_PlayerModelMotorMovesLooksFallsAndRaisesFireEvents()
	{
		Start();
		// flyMode holds the motor at y 50 while the stick and look checks run; it is switched off
		// later to test falling.
		Run("add Motor CharacterController", "add Motor Animator", "add Motor InControl.TouchTrackControl",
			"add Head GameObject", "add Body GameObject", "set Head Transform parent Motor", "set Body Transform parent Motor",
			"add Motor PlayerModelMotor", "set Motor PlayerModelMotor mainTransform Motor",
			"set Motor PlayerModelMotor headTransform Head", "set Motor PlayerModelMotor bodyTransform Body",
			"set Motor PlayerModelMotor lookStick Motor", "set Motor PlayerModelMotor flyMode true", "set Motor Transform position 0,50,0", "frames 1");
		PlayerModelMotor motor = Find<PlayerModelMotor>("Motor");
		int pressed = 0, released = 0;
		motor.FirePressed += () => pressed++;
		motor.FireReleased += () => released++;

		Run("device LeftStickX 1", "frames 30", "device LeftStickX 0", "frames 1");
		// Full stick on X for 30 frames moves the motor 1.5 units, which is 0.05 per frame, and y
		// stays at 50.
		Near(new Vector3(1.5f, 50, 0), motor.transform.position);

		// the right stick turns the root (yaw) and pitches the head
		Run("device RightStick 3,-3", "frames 10", "device RightStick 0,0", "frames 1");
		// Ten frames at stick X 3 yield 30 degrees of yaw, which is 1 degree per frame per stick
		// unit. The last argument is the number of decimal places compared.
		Assert.Equal(30f, motor.transform.rotation.eulerAngles.y, 1);
		// The head is compared by its forward direction because different Euler triples can
		// describe the same orientation.
		Near(Quaternion.Euler(0, 210, 180) * Vector3.forward, Scene.Find("Head").transform.localRotation * Vector3.forward);

		// Press sets the control to 1 and then to 0 over two frames, so each fire event is
		// expected exactly once.
		Press("Action1");
		Assert.Equal(1, pressed);
		Assert.Equal(1, released);

		Run("set Motor PlayerModelMotor flyMode false", "frames 30");
		Vector3 fallen = motor.transform.position;
		Assert.True(fallen.y < 49);
		// The exact equality shows that, without control, neither the stick nor falling moves the
		// motor during these 10 frames.
		Run("set Motor PlayerModelMotor hasControl false", "device LeftStickX 1", "frames 10", "device LeftStickX 0");
		Assert.Equal(fallen, motor.transform.position);
	}

	[Fact]
	public void Job16_MoversMoveTheirObjects()
	{
		Start();
		Run("add Drift Camera", "add Drift MoveAlong", "set Drift MoveAlong move 6,0,0",
			"add Circle MoveCirclic", "set Circle Transform position 10,0,10", "set Circle MoveCirclic omega 3",
			"add Jump JumpBetween", "set Jump JumpBetween jumpList 1,0,0;2,0,0;3,0,0", "set Jump JumpBetween waitTime 0.1",
			"add Probe ChunkPosCalculator", "set Probe Transform position 20,5,-3", "frames 1");
		Assert.Equal(new Vector3(2, 0, 0), Scene.Find("Jump").transform.position);
		Assert.Equal(DepthTextureMode.Depth, Find<Camera>("Drift").depthTextureMode);
		Run("frames 9");

		// MoveAlong with move 6,0,0 has carried Drift 1 unit in x over the 10 frames since it was
		// added.
		Assert.Equal(1f, Scene.Find("Drift").transform.position.x, 3);
		Vector3 circle = Scene.Find("Circle").transform.position;
		// Circle stays 5 units from where it was placed. A z that differs from 15 shows it is not
		// at (10,0,15), a point that is also 5 units away.
		Assert.Equal(5f, Vector3.Distance(new Vector3(10, 0, 10), circle), 3);
		Assert.NotEqual(15f, circle.z, 2);
		// JumpBetween is at the second jumpList entry after the first frame and at the third by
		// frame 10.
		Assert.Equal(new Vector3(3, 0, 0), Scene.Find("Jump").transform.position);
		// Both vectors fit 16-unit chunks in x and z, with flooring toward negative infinity. For
		// x, 20 = 1·16 + 4; for z, -3 = -1·16 + 13. For y, 5 stays in chunk 0 with offset 5.
		Assert.Equal(new Vector3(1, 0, -1), Find<ChunkPosCalculator>("Probe").ChunkCoords);
		Assert.Equal(new Vector3(4, 5, 13), Find<ChunkPosCalculator>("Probe").ChunkRel);
	}

	[Fact]
	public void Job16_TerrainProbesReportWalkableRayHitsLightAndInitTheTerrain()
	{
		EnterNewWorld("Probes");
		Run("add Walker WalkableTest", "set Walker WalkableTest terrain Terrain", "set Walker Transform position 5,9,5",
			"add Ray RayTest", "set Ray RayTest terrain Terrain", "add RayFrom GameObject", "add RayTo GameObject",
			"set RayFrom Transform parent Ray", "set RayTo Transform parent Ray",
			"set RayFrom Transform position 5.5,12,5.5", "set RayTo Transform position 5.5,6,5.5",
			"add Lamp RealtimeBlockLight", "set Lamp RealtimeBlockLight testTerrain Terrain", "set Lamp Transform position 5,10,5",
			"frames 2");
		// Standing at y 9 on the flat world counts as walkable, while y 12 later does not.
		Assert.True(Find<WalkableTest>("Walker").walkable);
		Assert.True(Member<bool>(Find<RayTest>("Ray"), "hit"));
		// The ray from y 12 down to y 6 meets the ground surface at y 9. Once RayTo is moved to y
		// 10, the segment stays above 9 and misses.
		Assert.Equal(9f, Member<RaycastHit>(Find<RayTest>("Ray"), "testrayresult").point.y, 2);
		Chunk chunk = Terrain.GetChunkByPos(new Vector3(5, 10, 5));
		// The lamp registers exactly one LightCube in the chunk that contains its position.
		Assert.Single(Member<List<LightCube>>(chunk, "mLights"));
		// a ray from inside a block: the face ahead, not the one behind
		RaycastHit inside;
		Assert.True(Terrain.materials.blockTypes[1].Raycast(new Ray(new Vector3(0.5f, 0.5f, 0.5f), Vector3.up), out inside, 2f));
		// Block type 1 is tested as a unit cube: a ray starting at its centre and pointing up
		// reports the top face at y 1.
		Assert.Equal(1f, inside.point.y, 3);

		Run("set Walker Transform position 5,12,5", "set RayTo Transform position 5.5,10,5.5", "frames 1");
		Assert.False(Find<WalkableTest>("Walker").walkable);
		Assert.False(Member<bool>(Find<RayTest>("Ray"), "hit"));

		Run("add Tester TestLogic", "set Tester TestLogic terrain Terrain", "frames 1");
		Assert.IsType<MemoryStream>(Terrain.worldDataStream);
	}

	[Fact]
	public void Job16_MaterialPermutatorAddsGeneratesAndRemovesPermutations()
	{
		Start();
		Run("add Permutations MaterialPermutator", "set Permutations MaterialPermutator sourceMaterial stone",
			"call Permutations MaterialPermutator AddNewEntry", "call Permutations MaterialPermutator GeneratePermutations");
		MaterialPermutator permutator = Find<MaterialPermutator>("Permutations");
		// AddNewEntry creates one entry that starts from the source block's ID 1. While that ID is
		// unchanged, GeneratePermutations creates no children.
		PermutationConfig entry = Assert.Single(permutator.permutationList);
		Assert.Equal(1, entry.baseBlockID);
		Assert.Equal(0, permutator.transform.childCount);

		// The "permutationList[0].field" form sets a field inside a list element.
		Run("set Permutations MaterialPermutator permutationList[0].baseBlockID 300",
			"set Permutations MaterialPermutator permutationList[0].baseUVOffset 5,6",
			"call Permutations MaterialPermutator GeneratePermutations");
		MeshBlock clone = permutator.transform.GetChild(0).GetComponent<MeshBlock>();
		Assert.Equal("stone1", clone.name);
		// The clone is named after the source plus its index and takes the entry's ID and UV
		// offset. The source keeps block ID 1.
		Assert.Equal(300, clone.mValue);
		Assert.Equal(new Vector2(5, 6), clone.topUVOffsets);
		Assert.Equal(1, Find<MeshBlock>("stone").mBlockID);

		Run("call Permutations MaterialPermutator RemovePermutations");
		Assert.Equal(0, permutator.transform.childCount);
		Assert.NotNull(Scene.Find("stone"));

		// a second Materials takes over the compiled tables, whose block types stay alive
		Run("add Materials2 Materials");
		Assert.True(Find<Materials>("Materials2").blockTypes[1] != null);
	}

	[Fact]
	public void Job16_ScreenAndMenuHelpersResolutionsViewportKeyboardAndExit()
	{
		Start();
		Touple<int, int>[] sizes = NWCommonUnity.GetResolutions();
		// The four sizes are 1920x1080 scaled by 1, 0.75, 0.5 and 0.25, so each one keeps the 16:9
		// shape.
		Assert.Equal(new[] { 1920, 1440, 960, 480 }, sizes.Select(s => s.mA));
		Assert.Equal(new[] { 1080, 810, 540, 270 }, sizes.Select(s => s.mB));

		Run("add View Camera", "add View UIViewport", "add TopLeft GameObject", "add BottomRight GameObject", "frames 1");
		Camera main = Camera.main;
		// The two points lie 10 units along rays through these pixels, so they project back onto
		// the same pixels. The rect values fit a 1280x720 screen with its origin at the bottom
		// left. For x, 128/1280 = 0.1 and (384-128)/1280 = 0.2; for y, 144/720 = 0.2 and
		// (504-144)/720 = 0.5.
		Ray toTopLeft = main.ScreenPointToRay(new Vector3(128, 504, 0)), toBottomRight = main.ScreenPointToRay(new Vector3(384, 144, 0));
		Vector3 tl = toTopLeft.origin + toTopLeft.direction * 10, br = toBottomRight.origin + toBottomRight.direction * 10;
		Run("set TopLeft Transform position " + Vector(tl), "set BottomRight Transform position " + Vector(br),
			"set View UIViewport topLeft TopLeft", "set View UIViewport bottomRight BottomRight", "frames 1");
		Rect rect = Find<Camera>("View").rect;
		Assert.Equal(0.1f, rect.x, 2);
		Assert.Equal(0.2f, rect.y, 2);
		Assert.Equal(0.2f, rect.width, 2);
		Assert.Equal(0.5f, rect.height, 2);

		Run("add Keyboard MaterialInit", "gui \"\"", "frames 1", "keyboard Granite", "frames 2");
		Assert.Equal("Granite", Member<string>(Find<MaterialInit>("Keyboard"), "inputField"));

		Click("QuitButton");
		Assert.True(Active("ExitMenu"));
		// Quitting takes two clicks: QuitButton only opens ExitMenu, and ExitYesButton sets the
		// quit request.
		Click("ExitYesButton");
		Assert.True(StandIn.quitRequested);
	}

	[Fact]
	public void Job16_PortalSavesAndLoadsThroughValuesAndStream()
	{
		Start();
		Portal portal = new Portal { mMSec = 12.5f, mPosition = new Vector3(1, 2, 3), mRotation = new Vector3(0, 90, 0) };
		portal.Set("Gate");
		ValuesDictionary values = new ValuesDictionary();
		// The values go through XML text and back before loading, so the saved form must survive
		// serialisation as a string.
		portal.Save(values);
		XElement xml = new XElement("Root");
		values.Save(xml);
		ValuesDictionary read = new ValuesDictionary();
		read.Load(XElement.Parse(xml.ToString()));
		Portal loaded = new Portal();
		loaded.Load(read);
		Assert.Equal("Gate", loaded.mName);
		Assert.Equal(12.5f, loaded.mMSec);
		Assert.Equal(new Vector3(1, 2, 3), loaded.mPosition);
		Assert.Equal(new Vector3(0, 90, 0), loaded.mRotation);
		// The loaded portal has a 512-wide screenshot even though no screenshot was set before
		// saving.
		Assert.Equal(512, loaded.mScreenShot.width);

		byte[] pixels = new byte[512 * 256 * 4];
		// Setting bytes 0 and 3 makes the first pixel read (255,0,0,255), which is Color.red.
		pixels[0] = 255;
		pixels[3] = 255;
		MemoryStream stream = new MemoryStream();
		// The stream is built in the order Load(Stream) reads it: a 32-bit name length, then the
		// UTF-8 name bytes, the time as the int bits of a float, two vectors, and finally
		// 512·256·4 RGBA bytes.
		stream.WriteInt32(4);
		stream.Write(System.Text.Encoding.UTF8.GetBytes("Door"));
		stream.WriteInt32(System.BitConverter.SingleToInt32Bits(3f));
		stream.WriteVector(new Vector3(4, 5, 6));
		stream.WriteVector(new Vector3(7, 8, 9));
		stream.Write(pixels);
		stream.Position = 0;
		loaded.Load(stream);
		Assert.Equal("Door", loaded.mName);
		Assert.Equal(3f, loaded.mMSec);
		Assert.Equal(new Vector3(7, 8, 9), loaded.mRotation);
		Assert.Equal(Color.red, loaded.mScreenShot.GetPixels()[0]);

		// a compressed stream hands out the (here random) pixels in parts
		stream.Position = stream.Length - pixels.Length;
		// Only the pixel block is overwritten, with seeded bytes, so the header is unchanged and
		// the result repeats from run to run.
		new System.Random(1).NextBytes(pixels);
		stream.Write(pixels);
		MemoryStream packed = new MemoryStream();
		using (var zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress, true))
			zip.Write(stream.ToArray());
		packed.Position = 0;
		var unpacked = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Decompress);
		loaded.Load(unpacked);
		// The last pixel matches the last four bytes, and ReadByte returning -1 shows that Load
		// consumed the decompressed data exactly to its end.
		Assert.Equal((Color)new Color32(pixels[^4], pixels[^3], pixels[^2], pixels[^1]), loaded.mScreenShot.GetPixels()[^1]);
		Assert.Equal(-1, unpacked.ReadByte());
	}

	/// <summary>
	/// The "R" round-trip format with the invariant culture writes floats the parser reads back
	/// exactly, with '.' as the decimal mark whatever the machine's culture, so the commas stay
	/// free to separate components.
	/// </summary>
	static string Vector(Vector3 v) { return v.x.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "," + v.y.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "," + v.z.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
}
