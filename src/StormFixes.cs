/*
 * Hooks that run alongside the game's own update and draw code. Tentacle plants get a rotation
 * chunk at their fifth segment. With several players, the music threat tracker follows the most
 * threatened one. Deep water gets each player's screen position and breathing pulse as a global
 * shader array, built from the four breathFac values that waterUpdateHook writes each tick. The IL
 * hooks point albino leviathans at the shader names and colour property IDs registered in
 * OnModsInit.
 */
using System;
using System.Collections.Generic;
using MonoMod.Cil;
using UnityEngine;
using Mono.Cecil.Cil;

namespace StormFixes
{
	public partial class StormFixes
	{
		/// <summary>
		/// Also caps how many players waterUpdateHook and waterDrawSpritesHook process; players
		/// beyond this count in a room are ignored.
		/// </summary>
		private const int MAX_PLAYERS = 16; //match length of _slugcatData array in any shaders that utilize it (currently just the deep water shader 'Storm_DeepWater.shader')
		private void tentaclePlantUpdateHook(On.TentaclePlant.orig_Update orig, TentaclePlant self, bool eu)
		{
			// Captured before orig runs. chunks[4] below needs at least five chunks: a length of 5
			// passes the check, while 4 skips it.
			Tentacle.TentacleChunk[] chunks = self.tentacle.tChunks;
			int chunkCount = chunks.Length;
			orig.Invoke(self, eu);
			if(chunkCount > 4) // this check just makes sure it's above the minimum required for the shader effects
			{
				self.mainBodyChunk.rotationChunk = new BodyChunk(self,2,chunks[4].pos,0,0);
			}
		}


		private void playerThreatTrackerUpdateHook(On.Music.PlayerThreatTracker.orig_Update orig, Music.PlayerThreatTracker self)
		{
			orig.Invoke(self);
			// Read before PriorityThreatTracker.Update, so the tracker adopts the value held
			// before this frame's update.
			ThreatDetermination lastMostThreatened = PriorityThreatTracker.mostThreatenedInRoom;
			if(self.musicPlayer.manager.currentMainLoop is RainWorldGame game && game.Players.Count > 1)
			{
			PriorityThreatTracker.Update(game);
			if(lastMostThreatened != null)
			{
				// The adopted determination is given this tracker's own current threat, so only
				// the player being followed changes.
				float ownThreat = self.threatDetermine.currentThreat;
				self.playerNumber = lastMostThreatened.playerNumber;
				self.threatDetermine = lastMostThreatened;
				self.threatDetermine.currentThreat = ownThreat;
				if(game.Players[lastMostThreatened.playerNumber].realizedCreature is Player p && p.dead)
				{
					// If the followed player is dead, the threat music is silenced rather than
					// kept at the borrowed level.
					self.currentThreat = 0;
					self.currentMusicAgnosticThreat = 0;
				}
			}
			}
		}
		private void waterDrawSpritesHook(On.Water.orig_DrawSprites orig, Water self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
		{
			orig.Invoke(self,sLeaser,rCam,timeStacker, camPos);
			List<Player> players = self.room.PlayersInRoom;
			// Slots past the player count keep their default zero, the same values that dead
			// players are given below.
			Vector4[] slugcatData = new Vector4[MAX_PLAYERS];
			for(int i = 0; i < Mathf.Min(players.Count, MAX_PLAYERS); i++)
			{
				if(players[i].dead) // zero out the dead
				{
					slugcatData[i].x = 0f;
					slugcatData[i].y = 0f;
					slugcatData[i].z = 0f;
				}
				else
				{
					var data = StormTweaksCWTS.getPlayerVals(players[i]);
					float t = Mathf.Lerp(data.breathFac[1], data.breathFac[0], timeStacker);
					// With t=1 the pulse swings between 0.5 and 1, and with t=0 it stays at 1. For
					// example, t=0.5 with a sine of -1 gives Lerp(1, 0.5, 0.5) = 0.75.
					float breathPulse = Mathf.Lerp(1f, 0.75f + 0.25f *
						Mathf.Sin(Mathf.Lerp(data.breathFac[3], data.breathFac[2], timeStacker) * 2f), t);
					Vector2 screenPos = Vector2.Lerp(players[i].mainBodyChunk.lastPos, players[i].mainBodyChunk.pos, timeStacker) - camPos;
					// Example: screenPos.x=683 on a 1366 wide screen gives 0.5.
					slugcatData[i].x = Mathf.InverseLerp(0f, rCam.sSize.x, screenPos.x);
					slugcatData[i].y = Mathf.InverseLerp(0f, rCam.sSize.y, screenPos.y);
					slugcatData[i].z = breathPulse;
                }
			}
		Shader.SetGlobalVectorArray(Shader.PropertyToID("_slugcatData"), slugcatData);
		}

		private void waterInitSpritesHook(ILContext il)
		{
			try{
			// this one's easy. load the custom water shader 
			ILCursor c = new ILCursor(il);
			c.GotoNext(MoveType.After,(i) => i.MatchLdstr("DeepWater"));
			// Only the first DeepWater literal is swapped, and the new name matches the key added
			// to Shaders in OnModsInit.
			c.Emit(OpCodes.Pop); // destroy the current loaded string
			c.Emit(OpCodes.Ldstr, "Storm_DeepWater"); //leave us with the one we want
			}catch(Exception e)
			{
				Logger.LogError("waterInitSpritesHook encountered an error: " + e);
				throw;
			}
		}
		private void bigEelInitSpritesHook(ILContext il)
		{
			try{
			ILCursor c = new ILCursor(il);
			c.GotoNext(MoveType.After, (i) => i.MatchLdstr("EelBody"));
            // The delegate consumes the pushed literal and the graphics instance, and its return
            // value takes the literal's place on the stack.
            c.Emit(OpCodes.Ldarg_0);
			c.EmitDelegate<Func<string, BigEelGraphics, string>>((shader, self) =>
			{
				 if(self.Albino) return "EelBodyAlbino";
				 else return shader;
			});
			c.GotoNext(MoveType.After, (i) => i.MatchLdstr("EelFin"));
            c.Emit(OpCodes.Ldarg_0);
			c.EmitDelegate<Func<string, BigEelGraphics, string>>((shader, self) =>
			{
				 if(self.Albino) return "EelFinAlbino";
				 else return shader;
			});
			}catch(Exception e)
			{
				Logger.LogError("bigEelInitSpritesHook encountered an error: " + e);
				throw;
			}
		}
		private void bigEelApplyPaletteHook(ILContext il)
		{
			try{
			ILCursor c = new ILCursor(il);
			c.GotoNext(MoveType.After, (i) => i.MatchLdsfld<RainWorld>("ShadPropLeviathanColorA"));
            c.Emit(OpCodes.Ldarg_0);
			// The same replacement is applied to the palette property ID, so non-albino eels keep
			// the original static ID.
			c.EmitDelegate<Func<int, BigEelGraphics, int>>((shader, self) =>
			{
				 if(self.Albino) return Shader.PropertyToID("_LeviathanColorAAlbino");
				 else return shader;
			});
			c.GotoNext(MoveType.After, (i) => i.MatchLdsfld<RainWorld>("ShadPropLeviathanColorB"));
            c.Emit(OpCodes.Ldarg_0);
			c.EmitDelegate<Func<int, BigEelGraphics, int>>((shader, self) =>
			{
				 if(self.Albino) return Shader.PropertyToID("_LeviathanColorBAlbino");
				 else return shader;
			});
			c.GotoNext(MoveType.After, (i) => i.MatchLdsfld<RainWorld>("ShadPropLeviathanColorHead"));
            c.Emit(OpCodes.Ldarg_0);
			c.EmitDelegate<Func<int, BigEelGraphics, int>>((shader, self) =>
			{
				 if(self.Albino) return Shader.PropertyToID("_LeviathanColorHeadAlbino");
				 else return shader;
			});
			}catch(Exception e)
			{
				Logger.LogError("bigEelApplyPaletteHook encountered an error: " + e);
				throw;
			}
		}

	}
}
