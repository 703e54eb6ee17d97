using BepInEx;
using UnityEngine;
using MonoMod;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using RWCustom;
using Object = UnityEngine.Object;
using System.Security;
using System.Security.Permissions;
using MonoMod.Cil;

namespace StormFixes;

[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
public partial class StormFixes : BaseUnityPlugin
{
	public const string PLUGIN_GUID = "evbenex.fixes"; 
	public const string PLUGIN_NAME = "Storm's Fixes and Tweaks";
	public const string PLUGIN_VERSION = "1.1.4";
	/// <summary>
	/// OnModsInit may run more than once, and loading the bundle twice would fail.
	/// </summary>
	private bool initialized; // necessary for the assetbundle load
	private FShader Storm_DeepWater; // the new deep water shader
	private FShader EelBody_Albino; // white-irised leviathan body shader
	private FShader EelFin_Albino; // same for fins
	private void OnEnable()
	{
		On.RainWorld.OnModsInit += RainWorld_OnModsInit;
		On.RainWorld.PostModsInit += RainWorld_PostModsInit;
	}
	/// <summary>
	/// Fixes are hooked before orig runs, and an exception here is logged without blocking orig.
	/// </summary>
	private void RainWorld_PostModsInit(On.RainWorld.orig_PostModsInit orig, RainWorld self) 
	{
		try{
			// only run if slugpup safari isn't installed, since it carries the same fixes
			if(ModManager.ActiveMods.Exists((x) => x.id == "evbenex.slugpupFieldtrip"))
			{
				Logger.LogMessage("Slugpup Safari is enabled, skipping duplicate fixes");
			}
			else
			{ 
				Logger.LogMessage("Slugpup Safari fixes initializing");
				slugpupSafariFixes();
			}
		}
		catch (Exception ex) {
				Logger.LogError("postModsInit encountered an error: " + ex);
			}
		orig.Invoke(self);
	}

	private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self) // standard initialization. 
	{ // we load up the asset bundle, load our shaders into it, initialize all the hooks
		orig.Invoke(self);
		// Set before the try, so a failed load is not retried.
		if(initialized) return;
		initialized = true;

	try{
		Logger.LogMessage("Loading AssetBundle: " + AssetManager.ResolveFilePath("assets/stormtweaks"));
		AssetBundle bundle = AssetBundle.LoadFromFile(AssetManager.ResolveFilePath("assets/stormtweaks")); // retreive the asset bundle from rain world's game assets
		// load up the shaders
		Shader DeepWater = bundle.LoadAsset<Shader>("Assets/Shaders/Storm_DeepWater.shader");
		Shader EelBody = bundle.LoadAsset<Shader>("Assets/Shaders/EelBodyAlbino.shader");
		Shader EelFin = bundle.LoadAsset<Shader>("Assets/Shaders/EelFinAlbino.shader");
		// only create the shader if it's not already created, preventing duplicates springing up ever
		if(Storm_DeepWater == null){ 
			Storm_DeepWater = FShader.CreateShader(DeepWater.name, DeepWater);
		}
		if(EelBody_Albino == null){ 
			EelBody_Albino = FShader.CreateShader(EelBody.name, EelBody);
		}
		if(EelFin_Albino == null){ 
			EelFin_Albino = FShader.CreateShader(EelFin.name, EelFin);
		}
		// register the shaders under the names the hooks use to look them up
		self.Shaders.Add("Storm_DeepWater", Storm_DeepWater);
		self.Shaders.Add("EelBodyAlbino", EelBody_Albino);
		self.Shaders.Add("EelFinAlbino", EelFin_Albino);
		On.Water.DrawSprites += waterDrawSpritesHook;
		On.Water.Update += waterUpdateHook;
		On.TentaclePlant.Update += tentaclePlantUpdateHook;
		On.Music.PlayerThreatTracker.Update += playerThreatTrackerUpdateHook;
		// The IL hooks rely on the names registered above being present.
		IL.Water.InitiateSprites += waterInitSpritesHook;
		IL.WormGrass.WormGrassPatch.Update += wormgrassPatchUpdateHook;
		IL.BigEelGraphics.InitiateSprites += bigEelInitSpritesHook;
		IL.BigEelGraphics.ApplyPalette += bigEelApplyPaletteHook;
}
			catch (Exception ex) {
				Logger.LogError("Failed to load: " + ex);
			}
	}

	/// <summary>
	/// Runs before orig. It shifts the current breath values into the previous-value slots so
	/// DrawSprites can interpolate.
	/// </summary>
	private void waterUpdateHook(On.Water.orig_Update orig, Water self)
	{
		try{
			List<Player>? playersInRoom = self.room.PlayersInRoom;
			for(int x = 0; x < Mathf.Min(playersInRoom.Count, MAX_PLAYERS); x++)
            {
				if(playersInRoom[x] == null || playersInRoom[x].dead) // don't evaluate null and dead players since we won't use them anyways
                { }
				else
				{
				var data = StormTweaksCWTS.getPlayerVals(playersInRoom[x]);
				float[] breathFac = data.breathFac;
				breathFac[1] = breathFac[0];
				breathFac[3] = breathFac[2];
				// 0 at 0.5 or more air, 1 at 0.2 or less.
				breathFac[0] = Mathf.InverseLerp(0.5f, 0.2f, playersInRoom[x].airInLungs); // prepare breath value storage
				// Phase step grows from 1/40 to 1/4 per tick as air runs out, so breathing
				// quickens.
				breathFac[2] += 1f / Mathf.Lerp(40f, 4f, breathFac[0]); // used for breathing effect
				}
			}
		}
		catch (Exception ex)
			{
				Logger.LogError("waterUpdateHook encountered an error: " + ex);
				throw;
			}
		orig.Invoke(self);
	}
	
}
