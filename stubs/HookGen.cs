// Stand-in for MonoMod HookGen's generated On.* and IL.* events, for the methods the plug-in hooks. Each event hands
// its delegate with the method to HookEndpointManager.
using System.Reflection;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine;
using Bitterstart = MoreSlugcats.MSCRoomSpecificScript.MS_bitterstart;
using CoreStartupHeart = MoreSlugcats.MSCRoomSpecificScript.MS_CORESTARTUPHEART;
using HeartWarp = MoreSlugcats.MSCRoomSpecificScript.MS_HEARTWARP;

namespace On
{
	public static class RainWorld
	{
		public delegate void orig_OnModsInit(global::RainWorld self);
		public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
		public delegate void orig_PostModsInit(global::RainWorld self);
		public delegate void hook_PostModsInit(orig_PostModsInit orig, global::RainWorld self);
		public static event hook_OnModsInit OnModsInit
		{
			// The target is found by name through GetMethod, which throws AmbiguousMatchException
			// once the type has an overload of that name; generated HookGen code binds the exact
			// method instead.
			add => HookEndpointManager.Add(typeof(global::RainWorld).GetMethod("OnModsInit"), value);
			remove => HookEndpointManager.Remove(typeof(global::RainWorld).GetMethod("OnModsInit"), value);
		}
		public static event hook_PostModsInit PostModsInit
		{
			add => HookEndpointManager.Add(typeof(global::RainWorld).GetMethod("PostModsInit"), value);
			remove => HookEndpointManager.Remove(typeof(global::RainWorld).GetMethod("PostModsInit"), value);
		}
	}

	public static class Water
	{
		public delegate void orig_Update(global::Water self);
		public delegate void hook_Update(orig_Update orig, global::Water self);
		public delegate void orig_DrawSprites(global::Water self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, Vector2 camPos);
		public delegate void hook_DrawSprites(orig_DrawSprites orig, global::Water self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam, float timeStacker, Vector2 camPos);
		public static event hook_Update Update
		{
			add => HookEndpointManager.Add(typeof(global::Water).GetMethod("Update"), value);
			remove => HookEndpointManager.Remove(typeof(global::Water).GetMethod("Update"), value);
		}
		public static event hook_DrawSprites DrawSprites
		{
			add => HookEndpointManager.Add(typeof(global::Water).GetMethod("DrawSprites"), value);
			remove => HookEndpointManager.Remove(typeof(global::Water).GetMethod("DrawSprites"), value);
		}
	}

	public static class TentaclePlant
	{
		public delegate void orig_Update(global::TentaclePlant self, bool eu);
		public delegate void hook_Update(orig_Update orig, global::TentaclePlant self, bool eu);
		public static event hook_Update Update
		{
			add => HookEndpointManager.Add(typeof(global::TentaclePlant).GetMethod("Update"), value);
			remove => HookEndpointManager.Remove(typeof(global::TentaclePlant).GetMethod("Update"), value);
		}
	}
}

namespace On.Music
{
	public static class PlayerThreatTracker
	{
		public delegate void orig_Update(global::Music.PlayerThreatTracker self);
		public delegate void hook_Update(orig_Update orig, global::Music.PlayerThreatTracker self);
		public static event hook_Update Update
		{
			add => HookEndpointManager.Add(typeof(global::Music.PlayerThreatTracker).GetMethod("Update"), value);
			remove => HookEndpointManager.Remove(typeof(global::Music.PlayerThreatTracker).GetMethod("Update"), value);
		}
	}
}

namespace On.MoreSlugcats
{
	public static class MSCRoomSpecificScript
	{
		public static class MS_bitterstart
		{
			public delegate void orig_Update(Bitterstart self, bool eu);
			public delegate void hook_Update(orig_Update orig, Bitterstart self, bool eu);
			public static event hook_Update Update
			{
				add => HookEndpointManager.Add(typeof(Bitterstart).GetMethod("Update"), value);
				remove => HookEndpointManager.Remove(typeof(Bitterstart).GetMethod("Update"), value);
			}
		}
		public static class MS_CORESTARTUPHEART
		{
			public delegate void orig_Update(CoreStartupHeart self, bool eu);
			public delegate void hook_Update(orig_Update orig, CoreStartupHeart self, bool eu);
			public static event hook_Update Update
			{
				add => HookEndpointManager.Add(typeof(CoreStartupHeart).GetMethod("Update"), value);
				remove => HookEndpointManager.Remove(typeof(CoreStartupHeart).GetMethod("Update"), value);
			}
		}
		public static class MS_HEARTWARP
		{
			public delegate void orig_Update(HeartWarp self, bool eu);
			public delegate void hook_Update(orig_Update orig, HeartWarp self, bool eu);
			public static event hook_Update Update
			{
				add => HookEndpointManager.Add(typeof(HeartWarp).GetMethod("Update"), value);
				remove => HookEndpointManager.Remove(typeof(HeartWarp).GetMethod("Update"), value);
			}
		}
	}
}

namespace IL
{
	public static class Water
	{
		public static event ILContext.Manipulator InitiateSprites
		{
			add => HookEndpointManager.Modify(typeof(global::Water).GetMethod("InitiateSprites"), value);
			remove => HookEndpointManager.Unmodify(typeof(global::Water).GetMethod("InitiateSprites"), value);
		}
	}

	public static class WormGrass
	{
		public static class WormGrassPatch
		{
			public static event ILContext.Manipulator Update
			{
				add => HookEndpointManager.Modify(typeof(global::WormGrass.WormGrassPatch).GetMethod("Update"), value);
				remove => HookEndpointManager.Unmodify(typeof(global::WormGrass.WormGrassPatch).GetMethod("Update"), value);
			}
		}
	}

	public static class BigEelGraphics
	{
		public static event ILContext.Manipulator InitiateSprites
		{
			add => HookEndpointManager.Modify(typeof(global::BigEelGraphics).GetMethod("InitiateSprites"), value);
			remove => HookEndpointManager.Unmodify(typeof(global::BigEelGraphics).GetMethod("InitiateSprites"), value);
		}
		public static event ILContext.Manipulator ApplyPalette
		{
			add => HookEndpointManager.Modify(typeof(global::BigEelGraphics).GetMethod("ApplyPalette"), value);
			remove => HookEndpointManager.Unmodify(typeof(global::BigEelGraphics).GetMethod("ApplyPalette"), value);
		}
	}

	public static class PlayerGraphics
	{
		/// <summary>
		/// Takes the first public constructor, which is the right one only while PlayerGraphics has
		/// a single constructor.
		/// </summary>
		private static readonly ConstructorInfo constructor = typeof(global::PlayerGraphics).GetConstructors()[0];
		public static event ILContext.Manipulator ctor
		{
			add => HookEndpointManager.Modify(constructor, value);
			remove => HookEndpointManager.Unmodify(constructor, value);
		}
	}

	public static class Player
	{
		public static event ILContext.Manipulator GrabUpdate
		{
			add => HookEndpointManager.Modify(typeof(global::Player).GetMethod("GrabUpdate"), value);
			remove => HookEndpointManager.Unmodify(typeof(global::Player).GetMethod("GrabUpdate"), value);
		}
	}
}
