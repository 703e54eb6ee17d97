/*
 * Starts every plug-in class through Host.Start, builds one scene of four rooms, then calls each
 * game method that has an On or IL event on prepared objects and prints what comes out. The
 * objects share one scene, camera and sprite leaser. Many printed values are written by nothing in
 * the game classes themselves, so what shows there comes from the hooks the plug-ins installed.
 */
using System;
using System.Linq;
using MoreSlugcats;
using Music;
using StormFixes.Example;
using UnityEngine;

RainWorld rainWorld = Host.Start();
// Shaders starts with only DeepWater, EelBody and EelFin, so any name listed here was added during
// the plug-ins' OnEnable or the mods' init.
Console.WriteLine("shaders registered: " + string.Join(", ", rainWorld.Shaders.Keys.Where(name => name.Contains("Storm") || name.Contains("Albino"))));

var scene = new Scene(rainWorld, "SU_A", "MS_HEART", "MS_CORE", "MS_bitterstart");
RoomCamera camera = scene.Camera;
// Neither is an NPC, so they become players 0 and 1 in this order; the threat tracker and the look
// flag below depend on these numbers.
Player survivor = scene.Player("SU_A", new Vector2(300f, 200f));
Player monk = scene.Player("SU_A", new Vector2(900f, 400f));
monk.airInLungs = 0.1f;

var water = new Water(scene.Room("SU_A"));
var sLeaser = new RoomCamera.SpriteLeaser();
water.InitiateSprites(sLeaser, camera);
Console.WriteLine("water shader: " + sLeaser.sprites[0].shader.name);
// Water.Update has an empty body, so these three frames change nothing unless a hook on it does.
for (int frame = 0; frame < 3; frame++)
{
	water.Update();
}
water.DrawSprites(sLeaser, camera, 0.5f, new Vector2(100f, 0f));
Console.WriteLine("_slugcatData: " + string.Join(" ", Shader.GetGlobalVectorArray(Shader.PropertyToID("_slugcatData")).Take(3)));

TentaclePlant plant = scene.Creature("SU_A", "TentaclePlant", new Vector2(2000f, 100f), creature => new TentaclePlant(creature));
// Six chunks stand straight up from the plant, at y = 100, 120, and so on up to 200.
plant.tentacle.tChunks = Enumerable.Range(0, 6).Select(i => new Tentacle.TentacleChunk { pos = new Vector2(2000f, 100f + 20f * i) }).ToArray();
// BodyChunk.rotationChunk starts null, so the next line can read its pos only after the Update
// hook has set it.
plant.Update(false);
Console.WriteLine("plant rotation chunk at " + plant.mainBodyChunk.rotationChunk.pos);

// The lizard sits on player 1 at (900, 400). Player 0 at (300, 200) is about 632 away, beyond the
// 300 that ThreatDetermination counts, so the game classes alone give player 0 a threat of 0 and
// player 1 a threat of 1.
scene.Creature("SU_A", "GreenLizard", monk.firstChunk.pos, creature => new Creature(creature));
var music = new PlayerThreatTracker(new MusicPlayer { manager = new ProcessManager { currentMainLoop = scene.game } }, 0);
music.Update();
music.Update();
Console.WriteLine($"music follows player {music.playerNumber}");

var worm = new WormGrass.Worm { segments = new[] { new WormGrass.Worm.Segment { pos = new Vector2(3000f, 50f), rad = 5f } } };
var patch = new WormGrass.WormGrassPatch { wormGrass = new WormGrass { room = scene.Room("SU_A") }, worms = { worm } };
// The patch update gives an immune creature pull 0 and never writes a velocity, so the printed
// velocities stay zero unless an IL hook writes them.
Creature centipede = scene.Creature("SU_A", "Centipede", new Vector2(3000f, 50f), creature => new Creature(creature));
centipede.Template.wormGrassImmune = true;
centipede.mainBodyChunk.vel = new Vector2(100f, 0f);
patch.Update();
Console.WriteLine($"immune creature pushed a worm segment to {worm.segments[0].vel} and its worm to {worm.vel}");

var eel = new BigEelGraphics { Albino = true };
eel.InitiateSprites(sLeaser, camera);
eel.ApplyPalette(sLeaser, camera);
// ApplyPalette sets only the three plain Leviathan colours, so _LeviathanColorAAlbino reads
// whatever a hook set.
Console.WriteLine($"albino eel: {sLeaser.sprites[0].shader.name}, {sLeaser.sprites[1].shader.name}, _LeviathanColorAAlbino {Shader.GetGlobalVector(Shader.PropertyToID("_LeviathanColorAAlbino"))}");

Player pup = scene.Player("SU_A", new Vector2(320f, 200f), npc: true);
// The pup keeps the default playerNumber 0, so only its isNPC flag makes the constructor give it
// false, while the survivor gets true.
Console.WriteLine($"look flag: player 0 {new PlayerGraphics(survivor).flag}, NPC {new PlayerGraphics(pup).flag}");
// Both share the same rock and neither carries a slugcat, so the plain GrabUpdate puts it in each
// one's first hand.
pup.pickUpCandidate = survivor.pickUpCandidate = scene.Item("SU_A", "Rock", item => new PhysicalObject(item));
pup.GrabUpdate(false);
survivor.GrabUpdate(false);
Console.WriteLine($"NPC grabbed: {pup.grasps[0] != null}, player grabbed: {survivor.grasps[0] != null}");

// Within the game classes, the saved lists are filled only by SaveWorldStateAndProgression, which
// copies the pending lists, and are emptied by GrabSavedObjects or GrabSavedCreatures.
SaveState save = scene.game.GetStorySession.saveState;
scene.Item("MS_HEART", "Spear", item => new PhysicalObject(item));
scene.Creature("MS_HEART", "GreenLizard", default, creature => new Creature(creature));
scene.Item("MS_CORE", "Rock", item => new PhysicalObject(item));
EnergyCell cell = scene.Item("MS_CORE", "EnergyCell", item => new EnergyCell(item) { usingTime = 1f });
// The three room scripts below have empty Update bodies, so what the following prints show comes
// from their hooks.
new MSCRoomSpecificScript.MS_CORESTARTUPHEART { room = scene.Room("MS_CORE"), primed = true, foundCell = cell }.Update(false);
Console.WriteLine($"core start saved den {save.denPosition}: {string.Join(", ", save.savedObjects.Concat(save.savedFriendCreatures))}");
new MSCRoomSpecificScript.MS_HEARTWARP { room = scene.Room("MS_HEART"), fadeOut = new FadeOut { fade = 1f }, afterFadeTime = 120 }.Update(false);
Console.WriteLine($"heart warp moved into MS_bitterstart: {string.Join(", ", scene.Room("MS_bitterstart").abstractRoom.entities)}; saved {string.Join(", ", save.savedObjects)}");
// It is an NPC, so it is not added to game.Players.
Player bitterPup = scene.Player("MS_bitterstart", default, npc: true);
new MSCRoomSpecificScript.MS_bitterstart { room = scene.Room("MS_bitterstart"), waitCounter = 1 }.Update(false);
Console.WriteLine($"bitter start spawned: {string.Join(", ", scene.Room("MS_bitterstart").abstractRoom.entities.Skip(4))}; NPC food {bitterPup.CurrentFood}/{bitterPup.MaxFoodInStomach} at {bitterPup.firstChunk.pos}");
