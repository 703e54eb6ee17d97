// Stand-in for the game: the classes the plug-in names, with public fields and plain behaviour; the hooked methods'
// bodies hold the IL their hooks look for. FShader and FSprite stand in for the Futile library the game draws with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MoreSlugcats;
using RWCustom;
using UnityEngine;

public class FShader
{
	public string name;
	public Shader shader;
	public static FShader CreateShader(string shaderShortName, Shader shader) => new FShader { name = shaderShortName, shader = shader };
}

public class FSprite
{
	public FShader shader;
}

public static class AssetManager
{
	/// <summary>
	/// Resolves a path against the folder the game and its plug-ins run from.
	/// </summary>
	public static string ResolveFilePath(string path) => Path.Combine(AppContext.BaseDirectory, path);
}

public static class ModManager
{
	public static List<Mod> ActiveMods = new List<Mod>();
	public class Mod
	{
		public string id;
	}
}

public class RainWorld : MonoBehaviour
{
	public static readonly int ShadPropLeviathanColorA = Shader.PropertyToID("_LeviathanColorA");
	public static readonly int ShadPropLeviathanColorB = Shader.PropertyToID("_LeviathanColorB");
	public static readonly int ShadPropLeviathanColorHead = Shader.PropertyToID("_LeviathanColorHead");
	/// <summary>
	/// The game's own shaders that the sprite code looks up by name.
	/// </summary>
	public Dictionary<string, FShader> Shaders = new[] { "DeepWater", "EelBody", "EelFin" }
		.ToDictionary(name => name, name => FShader.CreateShader(name, new Shader { name = name }));
	public void OnModsInit()
	{
	}
	public void PostModsInit()
	{
	}
}

public class MainLoopProcess
{
}

public class ProcessManager
{
	public MainLoopProcess currentMainLoop;
}

public class StoryGameSession
{
	public SaveState saveState = new SaveState();
}

public class RainWorldGame : MainLoopProcess
{
	public RainWorld rainWorld;
	public List<AbstractCreature> Players = new List<AbstractCreature>();
	public RoomCamera[] cameras;
	public StoryGameSession GetStorySession = new StoryGameSession();
	public RainWorldGame(RainWorld rainWorld)
	{
		this.rainWorld = rainWorld;
		cameras = new[] { new RoomCamera { game = this } };
	}
	public AbstractCreature FirstAlivePlayer => Players.Find(player => player.realizedCreature is { dead: false });
	public void SpawnCritters(List<AbstractCreature> critters, AbstractCreature player) => SpawnObjs(critters.ToList<AbstractPhysicalObject>());
	/// <summary>
	/// Puts each object into the room of its position.
	/// </summary>
	public void SpawnObjs(List<AbstractPhysicalObject> objs)
	{
		foreach (AbstractPhysicalObject obj in objs)
		{
			obj.world.GetAbstractRoom(obj.pos.room).AddEntity(obj);
		}
	}
}

public class World
{
	public RainWorldGame game;
	public List<AbstractRoom> rooms = new List<AbstractRoom>();
	/// <summary>
	/// One realized room per name, indexed in that order.
	/// </summary>
	public World(RainWorldGame game, params string[] roomNames)
	{
		this.game = game;
		foreach (string name in roomNames)
		{
			var room = new AbstractRoom(name, rooms.Count, this);
			rooms.Add(room);
			room.realizedRoom = new Room(game, this, room);
		}
	}
	public AbstractRoom GetAbstractRoom(string name) => rooms.Find(room => room.name == name);
	public AbstractRoom GetAbstractRoom(int index) => rooms[index];
}

public class AbstractRoom
{
	public string name;
	public int index;
	public World world;
	public Room realizedRoom;
	public List<AbstractPhysicalObject> entities = new(), entitiesInDens = new();
	public List<AbstractCreature> creatures = new List<AbstractCreature>();
	public AbstractRoom(string name, int index, World world)
	{
		this.name = name;
		this.index = index;
		this.world = world;
	}
	public void AddEntity(AbstractPhysicalObject ent)
	{
		entities.Add(ent);
		if (ent is AbstractCreature creature)
		{
			creatures.Add(creature);
		}
	}
	public void RemoveEntity(AbstractPhysicalObject ent)
	{
		entities.Remove(ent);
		if (ent is AbstractCreature creature)
		{
			creatures.Remove(creature);
		}
	}
}

public struct WorldCoordinate
{
	public int room, x, y, abstractNode;
	public WorldCoordinate(int room, int x, int y, int abstractNode)
	{
		this.room = room;
		this.x = x;
		this.y = y;
		this.abstractNode = abstractNode;
	}
	public override string ToString() => $"{room}.{x}.{y}.{abstractNode}";
}

public class UpdatableAndDeletable
{
	public Room room;
}

public class Room
{
	public RainWorldGame game;
	public World world;
	public AbstractRoom abstractRoom;
	public List<PhysicalObject>[] physicalObjects = { new List<PhysicalObject>() };
	public Room(RainWorldGame game, World world, AbstractRoom abstractRoom)
	{
		this.game = game;
		this.world = world;
		this.abstractRoom = abstractRoom;
	}
	public List<Player> PlayersInRoom => game.Players.Select(player => player.realizedCreature as Player).Where(player => player != null && player.room == this).ToList();
	public WorldCoordinate ToWorldCoordinate(IntVector2 pos) => new WorldCoordinate(abstractRoom.index, pos.x, pos.y, -1);
	public IntVector2 GetTilePosition(Vector2 pos) => new IntVector2((int)MathF.Floor(pos.x / 20f), (int)MathF.Floor(pos.y / 20f));
	public void AddObject(UpdatableAndDeletable obj)
	{
		obj.room = this;
		if (obj is PhysicalObject physicalObject)
		{
			physicalObjects[0].Add(physicalObject);
		}
	}
}

public class RoomCamera
{
	public RainWorldGame game;
	public Room room;
	/// <summary>
	/// Fixed at 1366 by 768 in this stub; the game sizes its camera from the screen.
	/// </summary>
	public Vector2 sSize = new Vector2(1366f, 768f);
	public int currentCameraPosition;
	public class SpriteLeaser
	{
		public FSprite[] sprites;
	}
}

public class AbstractPhysicalObject
{
	public World world;
	public AbstractObjectType type;
	public PhysicalObject realizedObject;
	public WorldCoordinate pos;
	public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos)
	{
		this.world = world;
		this.type = type;
		this.realizedObject = realizedObject;
		this.pos = pos;
	}
	/// <summary>
	/// Objects stuck to others (a spear in a creature) are not modelled, so there is nothing to let go of.
	/// </summary>
	public void LoseAllStuckObjects()
	{
	}
	public void Abstractize(WorldCoordinate coord)
	{
		realizedObject = null;
		pos = coord;
	}
	public void Move(WorldCoordinate newCoord)
	{
		world.GetAbstractRoom(pos.room).RemoveEntity(this);
		pos = newCoord;
		world.GetAbstractRoom(newCoord.room).AddEntity(this);
	}
	/// <summary>
	/// The save string: type and position.
	/// </summary>
	public override string ToString() => $"{type}|{pos}";
	public record AbstractObjectType(string value)
	{
		public static readonly AbstractObjectType Creature = new AbstractObjectType("Creature");
		public override string ToString() => value;
	}
}

public class AbstractCreature : AbstractPhysicalObject
{
	public CreatureTemplate creatureTemplate;
	public AbstractCreature(World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos) : base(world, AbstractObjectType.Creature, realizedCreature, pos)
	{
		this.creatureTemplate = creatureTemplate;
	}
	public Creature realizedCreature => realizedObject as Creature;
	public AbstractRoom Room => world.GetAbstractRoom(pos.room);
	public override string ToString() => $"{creatureTemplate.type}|{pos}";
}

public class CreatureTemplate
{
	public Type type;
	public bool wormGrassImmune;
	public CreatureTemplate(Type type)
	{
		this.type = type;
	}
	public record Type(string value)
	{
		public static readonly Type Slugcat = new Type("Slugcat");
		public override string ToString() => value;
	}
}

public class PhysicalObject : UpdatableAndDeletable
{
	public AbstractPhysicalObject abstractPhysicalObject;
	public BodyChunk[] bodyChunks;
	public PhysicalObject(AbstractPhysicalObject abstractPhysicalObject)
	{
		this.abstractPhysicalObject = abstractPhysicalObject;
		abstractPhysicalObject.realizedObject = this;
		// In this stub every object gets a single body chunk at the origin, with radius 5 and mass
		// 1; the game's objects set up their own chunks.
		bodyChunks = new[] { new BodyChunk(this, 0, default, 5f, 1f) };
	}
	public BodyChunk firstChunk => bodyChunks[0];
}

public class BodyChunk
{
	public PhysicalObject owner;
	public int index;
	public Vector2 pos, lastPos, vel;
	public float rad, mass;
	public BodyChunk rotationChunk;
	public BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
	{
		this.owner = owner;
		this.index = index;
		this.pos = lastPos = pos;
		this.rad = rad;
		this.mass = mass;
	}
}

public class Creature : PhysicalObject
{
	public bool dead;
	public Creature(AbstractCreature abstractCreature) : base(abstractCreature)
	{
	}
	public CreatureTemplate Template => ((AbstractCreature)abstractPhysicalObject).creatureTemplate;
	public BodyChunk mainBodyChunk => bodyChunks[0];
}

public class PlayerState
{
	public int playerNumber;
}

public class Player : Creature
{
	public bool isNPC, safariControlled, inShortcut, Malnourished;
	public float airInLungs = 1f;
	public int MaxFoodInStomach = 7, CurrentFood;
	public PhysicalObject pickUpCandidate;
	public PhysicalObject[] grasps = new PhysicalObject[2];
	public SlugOnBack slugOnBack;
	public Player(AbstractCreature abstractCreature) : base(abstractCreature)
	{
		slugOnBack = new SlugOnBack(this);
	}
	public PlayerState playerState { get; } = new PlayerState();
	public void AddFood(int add) => CurrentFood = Math.Min(CurrentFood + add, MaxFoodInStomach);
	public void SetMalnourished(bool m) => Malnourished = m;
	public void SuperHardSetPosition(Vector2 pos)
	{
		foreach (BodyChunk chunk in bodyChunks)
		{
			chunk.pos = chunk.lastPos = pos;
			chunk.vel = default;
		}
	}
	/// <summary>
	/// A slugcat on the back goes to the hand first; otherwise the pick-up candidate is grabbed.
	/// </summary>
	public void GrabUpdate(bool eu)
	{
		if (slugOnBack.slugcat != null)
		{
			slugOnBack.SlugToHand(eu);
			return;
		}
		if (pickUpCandidate != null)
		{
			grasps[0] = pickUpCandidate;
		}
	}
	public class SlugOnBack
	{
		public Player owner, slugcat;
		public SlugOnBack(Player owner)
		{
			this.owner = owner;
		}
		public void SlugToHand(bool eu)
		{
			owner.grasps[0] = slugcat;
			slugcat = null;
		}
	}
}

public class PlayerGraphics
{
	public Player player;
	public bool flag;
	public PlayerGraphics(PhysicalObject ow)
	{
		player = ow as Player;
		flag = this.player.playerState.playerNumber == 0 && !this.player.isNPC;
	}
}

public class Water : UpdatableAndDeletable
{
	public Water(Room room)
	{
		this.room = room;
	}
	/// <summary>
	/// Empty in this stub, unlike the game's, which moves the water surface, so here only On hooks
	/// on it do anything.
	/// </summary>
	public void Update()
	{
	}
	public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
	{
		sLeaser.sprites = new[] { new FSprite() };
		sLeaser.sprites[0].shader = rCam.game.rainWorld.Shaders["DeepWater"];
	}
	/// <summary>
	/// Draws nothing in this stub, unlike the game's, which positions the water sprites.
	/// </summary>
	public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
	{
	}
}

public class Tentacle
{
	public TentacleChunk[] tChunks;
	public class TentacleChunk
	{
		public Vector2 pos;
	}
}

public class TentaclePlant : Creature
{
	public Tentacle tentacle = new Tentacle();
	public TentaclePlant(AbstractCreature abstractCreature) : base(abstractCreature)
	{
	}
	/// <summary>
	/// Empty in this stub, unlike the game's, which moves the plant and its tentacle each frame.
	/// </summary>
	public void Update(bool eu)
	{
	}
}

public class BigEelGraphics
{
	public bool Albino;
	public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
	{
		sLeaser.sprites = new[] { new FSprite(), new FSprite() };
		sLeaser.sprites[0].shader = rCam.game.rainWorld.Shaders["EelBody"];
		sLeaser.sprites[1].shader = rCam.game.rainWorld.Shaders["EelFin"];
	}
	public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
	{
		Shader.SetGlobalVector(RainWorld.ShadPropLeviathanColorA, new Vector4(0.1f, 0.3f, 0.4f, 1f));
		Shader.SetGlobalVector(RainWorld.ShadPropLeviathanColorB, new Vector4(0.2f, 0.5f, 0.6f, 1f));
		Shader.SetGlobalVector(RainWorld.ShadPropLeviathanColorHead, new Vector4(0.8f, 0.2f, 0.1f, 1f));
	}
}

public class WormGrass : UpdatableAndDeletable
{
	public List<Worm> cosmeticWorms = new List<Worm>();
	public class Worm
	{
		public Vector2 vel;
		public Segment[] segments;
		public class Segment
		{
			public Vector2 pos, vel;
			public float rad;
		}
	}
	public class WormGrassPatch
	{
		public WormGrass wormGrass;
		public List<Worm> worms = new List<Worm>();
		public List<CreatureAndPull> trackedCreatures = new List<CreatureAndPull>();
		/// <summary>
		/// Tracks each realized creature of the room; those not immune to worm grass are pulled.
		/// </summary>
		public void Update()
		{
			Creature creature;
			trackedCreatures.Clear();
			for (int i = 0; i < wormGrass.room.abstractRoom.creatures.Count; i++)
			{
				creature = wormGrass.room.abstractRoom.creatures[i].realizedCreature;
				if (creature == null)
				{
					continue;
				}
				trackedCreatures.Add(new CreatureAndPull(creature));
				this.trackedCreatures[trackedCreatures.Count - 1].pull = creature.Template.wormGrassImmune ? 0f : 1f;
			}
		}
		public class CreatureAndPull
		{
			public Creature creature;
			public float pull;
			public CreatureAndPull(Creature creature)
			{
				this.creature = creature;
			}
		}
	}
}

public class FadeOut : UpdatableAndDeletable
{
	public float fade;
	public bool IsDoneFading() => fade >= 1f;
}

public class MiscWorldSaveData
{
	public bool moonHeartRestored;
}

public class PlayerProgression
{
	public SaveState currentSaveState;
	public PlayerProgression(SaveState currentSaveState)
	{
		this.currentSaveState = currentSaveState;
	}
	/// <summary>
	/// Keeps what is pending as the saved den contents.
	/// </summary>
	public void SaveWorldStateAndProgression(bool malnourished)
	{
		currentSaveState.savedObjects = new List<string>(currentSaveState.pendingObjects);
		currentSaveState.savedFriendCreatures = new List<string>(currentSaveState.pendingFriendCreatures);
	}
}

public class SaveState
{
	/// <summary>
	/// While set, BringUpToDate saves this room as the den instead of the player's room.
	/// </summary>
	public static string forcedEndRoomToAllowwSave = "";
	public string denPosition;
	public List<string> pendingObjects = new(), pendingFriendCreatures = new(), savedObjects = new(), savedFriendCreatures = new();
	public MiscWorldSaveData miscWorldSaveData = new MiscWorldSaveData();
	public PlayerProgression progression;
	public SaveState()
	{
		progression = new PlayerProgression(this);
	}
	public void BringUpToDate(RainWorldGame game) => denPosition = forcedEndRoomToAllowwSave != "" ? forcedEndRoomToAllowwSave : game.FirstAlivePlayer.Room.name;
	public List<AbstractCreature> GrabSavedCreatures(AbstractCreature player, WorldCoordinate atPos) => Grab(savedFriendCreatures, save => AbstractCreatureFromString(player.world, save, false), atPos);
	public List<AbstractPhysicalObject> GrabSavedObjects(AbstractCreature player, WorldCoordinate atPos) => Grab(savedObjects, save => AbstractPhysicalObjectFromString(player.world, save), atPos);
	/// <summary>
	/// Takes the saved contents out of the save, as new objects at atPos.
	/// </summary>
	private static List<T> Grab<T>(List<string> saved, Func<string, T> read, WorldCoordinate atPos) where T : AbstractPhysicalObject
	{
		List<T> grabbed = saved.Select(read).ToList();
		saved.Clear();
		grabbed.ForEach(obj => obj.pos = atPos);
		return grabbed;
	}
	public static string AbstractCreatureToStringSingleRoomWorld(AbstractCreature critter) => critter.ToString();
	public static string AbstractCreatureToStringStoryWorld(AbstractCreature critter) => critter.ToString();
	public static AbstractCreature AbstractCreatureFromString(World world, string creatureString, bool onlyInCurrentRegion)
	{
		(string type, WorldCoordinate pos) = Parse(creatureString);
		return new AbstractCreature(world, new CreatureTemplate(new CreatureTemplate.Type(type)), null, pos);
	}
	public static AbstractPhysicalObject AbstractPhysicalObjectFromString(World world, string objString)
	{
		(string type, WorldCoordinate pos) = Parse(objString);
		return new AbstractPhysicalObject(world, new AbstractPhysicalObject.AbstractObjectType(type), null, pos);
	}
	private static (string type, WorldCoordinate pos) Parse(string save)
	{
		string[] parts = save.Split('|');
		int[] coord = parts[1].Split('.').Select(int.Parse).ToArray();
		return (parts[0], new WorldCoordinate(coord[0], coord[1], coord[2], coord[3]));
	}
}

public class ThreatDetermination
{
	public int playerNumber, room;
	public float threat, currentThreat;
	public ThreatDetermination(int playerNumber)
	{
		this.playerNumber = playerNumber;
	}
	/// <summary>
	/// A plain danger estimate: the living non-slugcat creatures within 300 of its player's main body chunk.
	/// </summary>
	public void Update(RainWorldGame game)
	{
		var player = (Player)game.Players[playerNumber].realizedCreature;
		room = player.room.abstractRoom.index;
		threat = player.room.abstractRoom.creatures.Count(critter => critter.realizedCreature is { dead: false } creature
			&& critter.creatureTemplate.type != CreatureTemplate.Type.Slugcat && Custom.DistLess(creature.mainBodyChunk.pos, player.mainBodyChunk.pos, 300f));
		currentThreat = threat;
	}
}

namespace Music
{
	public class MusicPlayer
	{
		public ProcessManager manager;
	}

	public class PlayerThreatTracker
	{
		public MusicPlayer musicPlayer;
		public int playerNumber;
		public ThreatDetermination threatDetermine;
		public float currentThreat, currentMusicAgnosticThreat;
		public PlayerThreatTracker(MusicPlayer musicPlayer, int playerNumber)
		{
			this.musicPlayer = musicPlayer;
			this.playerNumber = playerNumber;
			threatDetermine = new ThreatDetermination(playerNumber);
		}
		/// <summary>
		/// Updates its determination and takes the threat that it found.
		/// </summary>
		public void Update()
		{
			threatDetermine.Update(musicPlayer.manager.currentMainLoop as RainWorldGame);
			currentThreat = threatDetermine.currentThreat;
			currentMusicAgnosticThreat = threatDetermine.currentThreat;
		}
	}
}

namespace RWCustom
{
	public struct IntVector2
	{
		public int x, y;
		public IntVector2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public static class Custom
	{
		/// <summary>
		/// A random unit vector.
		/// </summary>
		public static Vector2 RNV()
		{
			float angle = Random.Shared.NextSingle() * 2f * MathF.PI;
			return new Vector2(MathF.Cos(angle), MathF.Sin(angle));
		}
		public static bool DistLess(Vector2 a, Vector2 b, float dist) => (a - b).magnitude < dist;
	}
}

namespace MoreSlugcats
{
	public class EnergyCell : PhysicalObject
	{
		public float usingTime;
		public EnergyCell(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
		{
		}
	}

	public static class MoreSlugcatsEnums
	{
		public static class AbstractObjectType
		{
			public static readonly AbstractPhysicalObject.AbstractObjectType EnergyCell = new AbstractPhysicalObject.AbstractObjectType("EnergyCell");
		}
	}

	public static class MSCRoomSpecificScript
	{
		public class MS_HEARTWARP : UpdatableAndDeletable
		{
			public FadeOut fadeOut;
			public bool triggered;
			public int afterFadeTime;
			/// <summary>
			/// Empty in this stub, unlike the game's room script, which drives the warp.
			/// </summary>
			public void Update(bool eu)
			{
			}
		}

		public class MS_CORESTARTUPHEART : UpdatableAndDeletable
		{
			public bool primed;
			public EnergyCell foundCell;
			/// <summary>
			/// Empty in this stub, unlike the game's room script, which runs the core start-up.
			/// </summary>
			public void Update(bool eu)
			{
			}
		}

		public class MS_bitterstart : UpdatableAndDeletable
		{
			public int waitCounter;
			public FadeOut fadeIn;
			/// <summary>
			/// Empty in this stub, unlike the game's room script, which runs the room's opening.
			/// </summary>
			public void Update(bool eu)
			{
			}
		}
	}
}
