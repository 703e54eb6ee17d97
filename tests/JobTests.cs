using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MoreSlugcats;
using Music;
using RWCustom;
using StormFixes.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StormFixes.Tests;

/// <summary>
/// The plug-in is loaded once, as the game loads it; its log goes to the console, which is kept for the tests.
/// </summary>
public static class Loaded
{
	/// <summary>
	/// Log must stay declared above RainWorld. Static field initializers run in text order, and
	/// Start hands Log to Console.SetOut before the plug-in logs anything.
	/// </summary>
	public static readonly StringWriter Log = new StringWriter();
	public static readonly RainWorld RainWorld = Start();
	private static RainWorld Start()
	{
		Console.SetOut(Log);
		return Host.Start();
	}
	/// <summary>
	/// Counts occurrences across everything logged since the run began, not just in the calling
	/// test; for example, "x a x".Split("x") gives three parts, so 2.
	/// </summary>
	public static int Count(string text) => Log.ToString().Split(text).Length - 1;
}

public class JobTests
{
	/// <summary>
	/// xUnit builds a new JobTests for every test, so each test starts from a fresh two-room scene,
	/// while the plug-in and its log are shared.
	/// </summary>
	private readonly Scene scene = new Scene(Loaded.RainWorld, "SU_A", "SU_B");
	private static Creature Lizard(Scene world, string room, Vector2 pos) => world.Creature(room, "GreenLizard", pos, creature => new Creature(creature));

	[Fact]
	public void StartRegistersTheShadersAndHooksOnce()
	{
		Assert.All(new[] { "Storm_DeepWater", "EelBodyAlbino", "EelFinAlbino" }, name => Assert.Equal(name, Loaded.RainWorld.Shaders[name].name));
		int shaders = Loaded.RainWorld.Shaders.Count;
		// Calling init a second time must not register shaders again or reload the bundle. The
		// expected count of 1 covers the whole run, so no other test may trigger that log line.
		Loaded.RainWorld.OnModsInit();
		Assert.Equal(shaders, Loaded.RainWorld.Shaders.Count);
		Assert.Equal(1, Loaded.Count("Loading AssetBundle"));
		Assert.Equal(0, Loaded.Count("[Error"));
	}

	[Fact]
	public void SafariFixesInstallUnlessSlugpupSafariIsActive()
	{
		Assert.Equal(1, Loaded.Count("Slugpup Safari fixes initializing"));
		// Adding this mod id makes PostModsInit log the skip message, and it must not log the
		// initializing message a second time.
		ModManager.ActiveMods.Add(new ModManager.Mod { id = "evbenex.slugpupFieldtrip" });
		Loaded.RainWorld.PostModsInit();
		// Cleared straight away so later tests see no active mods.
		ModManager.ActiveMods.Clear();
		Assert.Equal(1, Loaded.Count("Slugpup Safari is enabled, skipping duplicate fixes"));
		Assert.Equal(1, Loaded.Count("Slugpup Safari fixes initializing"));
		Assert.Equal(0, Loaded.Count("[Error"));
	}

	[Fact]
	public void WaterUsesTheStormDeepWaterShader()
	{
		var sLeaser = new RoomCamera.SpriteLeaser();
		new Water(scene.Room("SU_A")).InitiateSprites(sLeaser, scene.Camera);
		Assert.Equal("Storm_DeepWater", sLeaser.sprites[0].shader.name);
	}

	[Fact]
	public void WaterGivesTheShaderEachLivingPlayersScreenPositionAndBreath()
	{
		Player calm = scene.Player("SU_A", new Vector2(300f, 200f));
		// With timeStacker 0.5 below, this player is drawn halfway between (200,100) and
		// (300,200), at (250,150).
		calm.mainBodyChunk.lastPos = new Vector2(200f, 100f);
		// The dead player takes slot 1, which is expected to stay all zero.
		scene.Player("SU_A", new Vector2(500f, 300f)).dead = true;
		Player drowning = scene.Player("SU_A", new Vector2(2000f, 400f));
		drowning.airInLungs = 0.1f;
		var water = new Water(scene.Room("SU_A"));
		var pulses = new List<float>();
		Vector4[] data = null;
		for (int frame = 0; frame < 6; frame++)
		{
			water.Update();
			// The last argument is the camera offset (100,0). Six frames give the breath pulse
			// time to vary.
			water.DrawSprites(new RoomCamera.SpriteLeaser(), scene.Camera, 0.5f, new Vector2(100f, 0f));
			data = Shader.GetGlobalVectorArray(Shader.PropertyToID("_slugcatData"));
			pulses.Add(data[2].z);
		}
		Assert.Equal(16, data.Length);
		// (250,150) less (100,0) is (150,150), divided by the 1366 by 768 screen; z is 1 for a
		// player with full breath.
		Assert.Equal(new Vector4(150f / 1366f, 150f / 768f, 1f, 0f), data[0]);
		// (2000-100)/1366 exceeds 1, so x is expected to be held at 1, while y is 400/768.
		Assert.Equal((1f, 400f / 768f), (data[2].x, data[2].y));
		// The low-air player's z must stay between 0.5 and 1 yet take more than three distinct
		// values across the six frames.
		Assert.All(pulses, pulse => Assert.InRange(pulse, 0.5f, 1f));
		Assert.True(pulses.Distinct().Count() > 3);
		// Only slots 0 and 2 are filled; slot 1 and slots 3 to 15 must be zero.
		Assert.All(data.Skip(3).Prepend(data[1]), slot => Assert.Equal(default, slot));
	}

	[Fact]
	public void TentaclePlantsGetARotationChunkAtTheirFifthTentacleChunk()
	{
		TentaclePlant Plant(int chunks)
		{
			TentaclePlant plant = scene.Creature("SU_A", "TentaclePlant", default, creature => new TentaclePlant(creature));
			// Chunk i sits at (10i, 5), so the fifth chunk, index 4, is at (40,5).
			plant.tentacle.tChunks = Enumerable.Range(0, chunks).Select(i => new Tentacle.TentacleChunk { pos = new Vector2(10f * i, 5f) }).ToArray();
			plant.Update(false);
			return plant;
		}
		Assert.Equal(new Vector2(40f, 5f), Plant(6).mainBodyChunk.rotationChunk.pos);
		// With only four chunks there is no fifth, and no rotation chunk is set.
		Assert.Null(Plant(4).mainBodyChunk.rotationChunk);
	}

	/// <summary>
	/// Builds a tracker for player 0 over a MusicPlayer whose main loop is the scene's game.
	/// </summary>
	private PlayerThreatTracker MusicFor(Scene game) => new PlayerThreatTracker(new MusicPlayer { manager = new ProcessManager { currentMainLoop = game.game } }, 0);

	[Fact]
	public void MusicFollowsTheMostThreatenedPlayerWithoutJumping()
	{
		scene.Player("SU_A", new Vector2(100f, 100f));
		scene.Player("SU_A", new Vector2(1000f, 100f));
		Lizard(scene, "SU_A", new Vector2(1000f, 150f));
		Lizard(scene, "SU_A", new Vector2(1100f, 100f));
		PlayerThreatTracker music = MusicFor(scene);
		// Allows up to two updates for the switch to player 1, whose lizards lie near (1000,100).
		for (int frame = 0; frame < 2 && music.playerNumber == 0; frame++)
		{
			music.Update();
		}
		Assert.Equal(1, music.playerNumber);
		// The tracker is expected to take over player 1's ThreatDetermination with threat 2 and
		// current threat still 0, so the music does not jump.
		Assert.Equal((1, 2f, 0f), (music.threatDetermine.playerNumber, music.threatDetermine.threat, music.threatDetermine.currentThreat));
	}

	[Fact]
	public void MusicPrefersTheCameraRoomSilencesTheDeadAndLeavesOnePlayerAlone()
	{
		scene.Player("SU_B", default);
		Lizard(scene, "SU_B", default);
		Lizard(scene, "SU_B", default);
		Player followed = scene.Player("SU_A", default);
		Lizard(scene, "SU_A", default);
		PlayerThreatTracker music = MusicFor(scene);
		music.Update();
		music.Update();
		// Player 1 in SU_A is expected to win over player 0, although player 0 faces two lizards
		// in SU_B.
		Assert.Equal(1, music.playerNumber);
		followed.dead = true;
		music.Update();
		// Once the followed player is dead, both threat values must drop to zero in one update.
		Assert.Equal((0f, 0f), (music.currentThreat, music.currentMusicAgnosticThreat));

		// With a single player the tracker must keep its own ThreatDetermination object.
		var solo = new Scene(Loaded.RainWorld, "SU_A");
		solo.Player("SU_A", default);
		music = MusicFor(solo);
		ThreatDetermination own = music.threatDetermine;
		music.Update();
		music.Update();
		Assert.Same(own, music.threatDetermine);
	}

	[Fact]
	public void OnlyMovingImmuneCreaturesPushWormGrass()
	{
		// The segments at x 0 and 3 lie within radius 5 of the lizard at the origin; the one at x
		// 100 does not.
		WormGrass.Worm Worm() => new WormGrass.Worm { segments = new[] { 0f, 3f, 100f }.Select(x => new WormGrass.Worm.Segment { pos = new Vector2(x, 0f), rad = 5f }).ToArray() };
		WormGrass.Worm worm = Worm(), cosmetic = Worm();
		var patch = new WormGrass.WormGrassPatch { wormGrass = new WormGrass { room = scene.Room("SU_A"), cosmeticWorms = { cosmetic } }, worms = { worm } };
		Creature creature = Lizard(scene, "SU_A", default);
		creature.mainBodyChunk.vel = new Vector2(100f, 0f);
		// Neither a moving creature that is not immune nor an immune one standing still may move
		// the worms.
		patch.Update();
		creature.Template.wormGrassImmune = true;
		creature.mainBodyChunk.vel = default;
		patch.Update();
		Assert.All(new[] { worm, cosmetic }, w => Assert.Equal(default, w.vel));
		creature.mainBodyChunk.vel = new Vector2(100f, 0f);
		// Only now, with an immune creature moving at 100, must both near segments get an x speed
		// near 10 and the whole worm between 2 and 6. The real and the cosmetic worm must react
		// alike.
		patch.Update();
		foreach (WormGrass.Worm w in new[] { worm, cosmetic })
		{
			Assert.All(w.segments.Take(2), segment => Assert.InRange(segment.vel.x, 9f, 11f));
			Assert.Equal(default, w.segments[2].vel);
			Assert.InRange(w.vel.x, 2f, 6f);
		}
	}

	[Fact]
	public void AlbinoLeviathansUseTheAlbinoShadersAndColours()
	{
		// The ids alternate plain and Albino for A, B and Head, so an odd index marks an albino
		// colour.
		int[] ids = new[] { "A", "B", "Head" }.SelectMany(part => new[] { "_LeviathanColor" + part, "_LeviathanColor" + part + "Albino" }).Select(Shader.PropertyToID).ToArray();
		foreach (bool albino in new[] { false, true })
		{
			// Every pass clears all six first, so a colour left from the previous pass cannot
			// satisfy the check.
			Array.ForEach(ids, id => Shader.SetGlobalVector(id, default));
			var sLeaser = new RoomCamera.SpriteLeaser();
			var eel = new BigEelGraphics { Albino = albino };
			eel.InitiateSprites(sLeaser, scene.Camera);
			eel.ApplyPalette(sLeaser, scene.Camera);
			string suffix = albino ? "Albino" : "";
			Assert.Equal(new[] { "EelBody" + suffix, "EelFin" + suffix }, sLeaser.sprites.Select(sprite => sprite.shader.name));
			// This reads as (i % 2 == 1) == albino: only the colours matching the flag may be set.
			Assert.Equal(ids.Select((id, i) => i % 2 == 1 == albino), ids.Select(id => !Shader.GetGlobalVector(id).Equals(default(Vector4))));
		}
	}

	[Fact]
	public void PlayerGraphicsTestsThePlayerNumberThroughTheSafariCheck()
	{
		Player[] players = { scene.Player("SU_A", default), scene.Player("SU_A", default), scene.Player("SU_A", default, npc: true) };
		// The flag is expected for player 0 only; player 1 and the NPC must both give false.
		Assert.Equal(new[] { true, false, false }, players.Select(player => new PlayerGraphics(player).flag));
	}

	[Fact]
	public void OnlyUncontrolledNpcsLeaveTheirPickUpCandidate()
	{
		// A player, an uncontrolled NPC and an NPC under safari control.
		Player[] players = { scene.Player("SU_A", default), scene.Player("SU_A", default, npc: true), scene.Player("SU_A", default, npc: true) };
		players[2].safariControlled = true;
		foreach (Player player in players)
		{
			player.pickUpCandidate = scene.Item("SU_A", "Rock", item => new PhysicalObject(item));
			player.GrabUpdate(false);
		}
		// Only the uncontrolled NPC must end up without its candidate in its first grasp.
		Assert.Equal(new[] { true, false, true }, players.Select(player => player.grasps[0] == player.pickUpCandidate));
	}

	[Fact]
	public void LeavingTheHeartCopiesItsContentsIntoBittersDen()
	{
		var world = new Scene(Loaded.RainWorld, "MS_HEART", "MS_CORE", "MS_bitterstart");
		world.Item("MS_HEART", "Spear", item => new PhysicalObject(item));
		Lizard(world, "MS_HEART", default);
		world.Item("MS_HEART", "EnergyCell", item => new EnergyCell(item));
		world.Player("MS_HEART", default);
		world.Room("MS_HEART").abstractRoom.entitiesInDens.Add(new AbstractPhysicalObject(world.world, new AbstractPhysicalObject.AbstractObjectType("Rock"), null, default));
		world.Item("MS_CORE", "Rock", item => new PhysicalObject(item));
		List<AbstractPhysicalObject> den = world.Room("MS_bitterstart").abstractRoom.entities;
		var warp = new MSCRoomSpecificScript.MS_HEARTWARP { room = world.Room("MS_HEART"), fadeOut = new FadeOut { fade = 0.5f }, afterFadeTime = 120 };
		// At half fade nothing may be copied yet.
		warp.Update(false);
		Assert.Empty(den);
		warp.fadeOut.fade = 1f;
		warp.Update(false);
		// The spear, the lizard and the rock kept in the heart's dens are copied; the energy cell
		// and the player are not. Nothing from MS_CORE is copied either.
		Assert.Equal(new[] { "Spear|2.35.13.-1", "GreenLizard|2.36.13.-1", "Rock|2.37.13.-1" }, den.Select(obj => obj.ToString()));
		SaveState save = world.game.GetStorySession.saveState;
		Assert.Equal("MS_bitterstart", save.denPosition);
		// Of those, only the spear and the rock are expected in savedObjects, with nothing left
		// pending.
		Assert.Equal(new[] { "Spear|2.35.13.-1", "Rock|2.37.13.-1" }, save.savedObjects);
		Assert.Empty(save.pendingObjects.Concat(save.pendingFriendCreatures));
	}

	[Fact]
	public void StartingTheCoreSavesTheHeartUnlessItIsRestored()
	{
		var world = new Scene(Loaded.RainWorld, "MS_CORE", "MS_HEART");
		world.Player("MS_CORE", default);
		EnergyCell cell = world.Item("MS_CORE", "EnergyCell", item => new EnergyCell(item) { usingTime = 1f });
		world.Item("MS_HEART", "Spear", item => new PhysicalObject(item));
		Lizard(world, "MS_HEART", default);
		SaveState save = world.game.GetStorySession.saveState;
		save.miscWorldSaveData.moonHeartRestored = true;
		var core = new MSCRoomSpecificScript.MS_CORESTARTUPHEART { room = world.Room("MS_CORE"), primed = true, foundCell = cell };
		// While the heart is marked restored, the save's den position must stay unset.
		core.Update(false);
		Assert.Null(save.denPosition);
		save.miscWorldSaveData.moonHeartRestored = false;
		core.Update(false);
		Assert.Equal("MS_bitterstart", save.denPosition);
		// The heart room's spear and lizard are expected, in the saved objects and the saved
		// friend creatures.
		Assert.Equal(new[] { "Spear|1.2.2.-1", "GreenLizard|1.1.1.-1" }, save.savedObjects.Concat(save.savedFriendCreatures));
		Assert.Empty(save.pendingObjects.Concat(save.pendingFriendCreatures));
	}

	[Fact]
	public void BittersDenSpawnsTheSavedDenOnceThePlayerIsLeftOf700()
	{
		var world = new Scene(Loaded.RainWorld, "MS_bitterstart");
		Player player = world.Player("MS_bitterstart", new Vector2(800f, 300f));
		Player pup = world.Player("MS_bitterstart", default, npc: true);
		pup.CurrentFood = 2;
		pup.Malnourished = true;
		world.Item("MS_bitterstart", "Rock", item => new PhysicalObject(item));
		SaveState save = world.game.GetStorySession.saveState;
		save.savedObjects.Add("Spear|5.1.1.-1");
		save.savedFriendCreatures.Add("GreenLizard|5.1.1.-1");
		var den = new MSCRoomSpecificScript.MS_bitterstart { room = world.Room("MS_bitterstart"), waitCounter = 1 };
		// At x 800 the player is right of 700, so the room must still hold just the two players
		// and the rock.
		den.Update(false);
		Assert.Equal(3, world.Room("MS_bitterstart").abstractRoom.entities.Count);
		player.firstChunk.pos.x = 600f;
		// At x 600 the saved lizard and spear are expected, placed before the rock.
		den.Update(false);
		Assert.Equal(new[] { "GreenLizard|0.35.15.-1", "Spear|0.35.15.-1", "Rock|0.36.15.-1" }, world.Room("MS_bitterstart").abstractRoom.entities.Skip(2).Select(obj => obj.ToString()));
		// The pup is expected to have 7 food, to be no longer malnourished, and to sit within 1.01
		// of (700,300).
		Assert.Equal((7, false), (pup.CurrentFood, pup.Malnourished));
		Assert.True(Custom.DistLess(pup.firstChunk.pos, new Vector2(700f, 300f), 1.01f));
	}
}
