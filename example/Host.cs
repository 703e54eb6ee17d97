using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using RWCustom;
using UnityEngine;

namespace StormFixes.Example;

/// <summary>
/// The host's part: BepInEx makes each plug-in class of the plug-in's assembly, Unity calls its OnEnable, and the game
/// then runs its mods' init.
/// </summary>
public static class Host
{
	public static RainWorld Start()
	{
		foreach (Type type in typeof(StormFixes).Assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
		{
			object plugin = Activator.CreateInstance(type);
			type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
		}
		var rainWorld = new RainWorld();
		rainWorld.OnModsInit();
		rainWorld.PostModsInit();
		return rainWorld;
	}
}

/// <summary>
/// A game with one world of realized rooms; the camera looks at the first.
/// </summary>
public class Scene
{
	public readonly RainWorldGame game;
	public readonly World world;
	public Scene(RainWorld rainWorld, params string[] roomNames)
	{
		game = new RainWorldGame(rainWorld);
		world = new World(game, roomNames);
		game.cameras[0].room = Room(roomNames[0]);
	}
	public RoomCamera Camera => game.cameras[0];
	public Room Room(string name) => world.GetAbstractRoom(name).realizedRoom;

	public T Creature<T>(string room, string type, Vector2 pos, Func<AbstractCreature, T> realize) where T : Creature
	{
		var creature = new AbstractCreature(world, new CreatureTemplate(new CreatureTemplate.Type(type)), null, Room(room).ToWorldCoordinate(new IntVector2(1, 1)));
		return Place(room, creature, realize(creature), pos);
	}

	/// <summary>
	/// A slugcat; one that is not an NPC joins the game's players under the next player number.
	/// </summary>
	public Player Player(string room, Vector2 pos, bool npc = false)
	{
		Player player = Creature(room, "Slugcat", pos, creature => new Player(creature) { isNPC = npc });
		if (!npc)
		{
			player.playerState.playerNumber = game.Players.Count;
			game.Players.Add((AbstractCreature)player.abstractPhysicalObject);
		}
		return player;
	}

	public T Item<T>(string room, string type, Func<AbstractPhysicalObject, T> realize) where T : PhysicalObject
	{
		var item = new AbstractPhysicalObject(world, new AbstractPhysicalObject.AbstractObjectType(type), null, Room(room).ToWorldCoordinate(new IntVector2(2, 2)));
		return Place(room, item, realize(item), default);
	}

	private T Place<T>(string room, AbstractPhysicalObject abstractObject, T realized, Vector2 pos) where T : PhysicalObject
	{
		Room(room).abstractRoom.AddEntity(abstractObject);
		Room(room).AddObject(realized);
		realized.firstChunk.pos = realized.firstChunk.lastPos = pos;
		return realized;
	}
}
