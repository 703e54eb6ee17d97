using MonoMod.Cil;
using MoreSlugcats;
using System;
using UnityEngine;
using RWCustom;
using Mono.Cecil.Cil;
using System.Linq;

namespace StormFixes;

public partial class StormFixes
{
	/// <summary>
	/// Only hooked when Slugpup Safari is absent.
	/// </summary>
	private void slugpupSafariFixes()
	{
		// safari fixes
		IL.PlayerGraphics.ctor += playerGraphicsCtorILHook;
		On.MoreSlugcats.MSCRoomSpecificScript.MS_bitterstart.Update += bitterHook;
		On.MoreSlugcats.MSCRoomSpecificScript.MS_CORESTARTUPHEART.Update += coreStartHook;
		On.MoreSlugcats.MSCRoomSpecificScript.MS_HEARTWARP.Update += heartWarp;
		//safari visuals
		IL.Player.GrabUpdate += grabUpdateILHook;
	}
	/// <summary>
	/// Adds a check at the pick-up candidate point: an uncontrolled NPC branches to the next ret,
	/// so it does not take that grab path.
	/// </summary>
	private void grabUpdateILHook(ILContext il)
	{
		try{
		    	
		    ILCursor cursor = new ILCursor(il);
		    cursor.GotoNext((Instruction instruction) => instruction.MatchCallvirt<Player.SlugOnBack>("SlugToHand"));


		    ILCursor targetCursor = new ILCursor(cursor);
		    // Moves back to the slugcat field load, so the ret/ldarg/ldfld sequence is searched
		    // from there.
		    cursor.GotoPrev((Instruction instruction) => instruction.MatchLdfld<Player.SlugOnBack>("slugcat"));
		    ILLabel target = il.DefineLabel();
		    cursor.GotoNext(MoveType.After,
		        (Instruction instruction) => instruction.MatchRet(),
		        (Instruction instruction) => instruction.MatchLdarg(0),
		        (Instruction instruction) => instruction.MatchLdfld<Player>("pickUpCandidate"));

		    // Skips one instruction past the matched field load before inserting.
		    cursor.Index++;
		    targetCursor.Index = cursor.Index;
		    // The branch target is the first ret after the insert point.
		    targetCursor.GotoNext((Instruction instruction) => instruction.MatchRet());
		    targetCursor.MarkLabel(target);
		    cursor.Emit(OpCodes.Ldarg_0);
		    cursor.EmitDelegate((Player slugcat) =>
		    {
		        if (slugcat.isNPC && !slugcat.safariControlled)
		        {
		            return true;
		        }
		        return false;
		    });
		    cursor.Emit(OpCodes.Brtrue_S, target);
		    	
		}catch (Exception ex)
			{
				Logger.LogError("grabUpdateILHook encountered an error: " + ex);
				throw;
			}
	}
	// temporary measure to move things from the heart into bitter's den, which it was sitting in temporarily until NPCs
	// could walk their way there on their own.
	private int moveFromHeart(Room room,int offset)
	{
		// This loop reads only entities. Creatures are handled in the loops below.
		int counter = 0; // counters. moves items and creatures up and it's rough
		while (counter < room.abstractRoom.entities.Count)
		{
			AbstractPhysicalObject AbsObj = room.abstractRoom.entities[counter] as AbstractPhysicalObject;
			AbsObj.LoseAllStuckObjects(); // remove stuck things from items
			// Copies only realized non-creature objects that are not energy cells.
			if (!(AbsObj.realizedObject != null && !(AbsObj.realizedObject is EnergyCell)) || AbsObj is AbstractCreature)
			{ // don't copy energy cells, and skip critters entirely for this loop
			}
			else
			{
				// The object is copied through its save string, and the original is left in place.
				AbstractPhysicalObject? newAbsObj = SaveState.AbstractPhysicalObjectFromString(AbsObj.world, AbsObj.ToString());
				if (newAbsObj == null)
				{
					Debug.Log("Storm's Fixes (entities): "+AbsObj.realizedObject.ToString() + " failed to copy and is null");
				}
				else
				{
					newAbsObj.Abstractize(newAbsObj.pos); // force abstract before move to avoid crash
					// Each copy lands one tile further right of x=35 on row 13, so items do not
					// stack.
					newAbsObj.Move(new WorldCoordinate(room.world.GetAbstractRoom("MS_bitterstart").index, 35 + offset, 13, -1));
					Debug.Log("Storm's Fixes: Moving Obj - " + newAbsObj.ToString() + ", New Coord is " + newAbsObj.pos.ToString());
					offset++; //move n items to the right.
				}
			}
			counter++;
		};
		int j = 0; // 2nd counter for creatures. basically the same thing except it has to respect if the player has entered it
		while (j < room.abstractRoom.creatures.Count)
		{
			AbstractCreature AbsCreature = room.abstractRoom.creatures[j];
			AbsCreature.LoseAllStuckObjects();
			if (AbsCreature.realizedObject == null || AbsCreature.creatureTemplate.type == CreatureTemplate.Type.Slugcat)
			{ // skip players from transferring to the bitter den
			}
			else
			{
				// Slugcats are skipped, so players stay where they are.
				AbstractCreature? newCreature = SaveState.AbstractCreatureFromString(AbsCreature.world, SaveState.AbstractCreatureToStringSingleRoomWorld(AbsCreature), true);
				if (newCreature == null)
				{
					Debug.Log("Storm's Fixes (creatures): "+AbsCreature.realizedObject.ToString() + " failed to copy and is null");
				}
				else
				{
					newCreature.Abstractize(newCreature.pos); // force abstract before move to avoid crash
					newCreature.Move(new WorldCoordinate(room.world.GetAbstractRoom("MS_bitterstart").index, 35 + offset, 13, -1));
					if (newCreature.realizedObject is Player player)
					{
						player.SuperHardSetPosition(new Vector2(35f, 13f) + Custom.RNV());
					}
					Debug.Log("Storm's Fixes: Moving Creature - " + newCreature.ToString() + ", New Coord is " + newCreature.pos.ToString());
					offset++;
				}
			}
			j++;
		};
		// copy-paste from above, targets dens
		int c = 0;
		while (c < room.abstractRoom.entitiesInDens.Count)
		{
			AbstractCreature? AbsCreature = room.abstractRoom.entitiesInDens[c] as AbstractCreature;
			AbsCreature?.LoseAllStuckObjects();
			if (AbsCreature == null || AbsCreature.realizedObject == null || AbsCreature.creatureTemplate.type == CreatureTemplate.Type.Slugcat)
			{
			}
			else
			{
				AbstractCreature? newCreature = SaveState.AbstractCreatureFromString(AbsCreature.world, SaveState.AbstractCreatureToStringSingleRoomWorld(AbsCreature), true);
				if (newCreature == null)
				{
					Debug.Log("Storm's Fixes (entities in dens): "+AbsCreature.realizedObject.ToString() + " failed to copy and is null");
				}
				else
				{
					newCreature.Abstractize(newCreature.pos); // force abstract before move to avoid crash
					newCreature.Move(new WorldCoordinate(room.world.GetAbstractRoom("MS_bitterstart").index, 35 + offset, 13, -1));
					if (newCreature.realizedObject is Player player)
					{
						player.SuperHardSetPosition(new Vector2(35f, 13f) + Custom.RNV());
					}
					Debug.Log("Storm's Fixes: Moving Den Creature - " + newCreature.ToString() + ", New Coord is " + newCreature.pos.ToString());
					offset++;
				}
			}
			c++;
		};
		// The next call continues the row from here, so heart and core items do not overlap.
		return offset; // {offset} things were moved over, so that tells us how many to start the next procedure out with
	}
	private void moveToBitterStart(Room room)
	{
		int offset = 0; // set up the counter at 0, even though it's almost redundant
		offset = moveFromHeart(room.world.GetAbstractRoom("MS_HEART").realizedRoom,offset); // move from heart
		offset = moveFromHeart(room.world.GetAbstractRoom("MS_CORE").realizedRoom,offset); // and the core
		// so now when we go to the bitter start den, all the items/creatures wind up where they're supposed to be
		// it also allows bitter start saving to work out of the box no questions asked

		// do the save state stuff as normal just saving what we need for safari to deal with
		SaveState save = room.game.GetStorySession.saveState;
		Debug.Log("Storm's Fixes: Saving den objects in den " + room.game.FirstAlivePlayer.Room.name);
		// The forced end room only applies during BringUpToDate, and is reset to empty straight
		// after.
		SaveState.forcedEndRoomToAllowwSave = "MS_bitterstart";
		save.BringUpToDate(room.game);
		SaveState.forcedEndRoomToAllowwSave = "";
		AddItemsToPending(room.world.GetAbstractRoom("MS_bitterstart"), save, false);
		save.denPosition = "MS_bitterstart";
		save.progression.SaveWorldStateAndProgression(false);
		
		Debug.Log("Storm's Fixes: Saved " + save.pendingFriendCreatures.Count +  " friend(s)");
		Debug.Log("Storm's Fixes: Saved " + save.pendingObjects.Count +  " items(s)");
		// remove the entry from pending so that we don't duplicate entries when we continue the game
		save.pendingFriendCreatures.Clear();
		save.pendingObjects.Clear();
	}

	private void heartWarp(On.MoreSlugcats.MSCRoomSpecificScript.MS_HEARTWARP.orig_Update orig, MoreSlugcats.MSCRoomSpecificScript.MS_HEARTWARP self, bool eu)
	{ // move everything into bitter start den when we ride the lift out
		// Fires only after the fade has finished and more than 119 ticks have passed, while not
		// yet triggered.
		if (self.fadeOut != null && self.fadeOut.IsDoneFading() && !self.triggered && self.afterFadeTime > 119f)
		{
			moveToBitterStart(self.room);
		}
		orig.Invoke(self, eu);
	}
	private void AddItemsToPending(AbstractRoom room, SaveState save, bool eCell)
	{
		for (int i = 0; i < room.entities.Count; i++)
		{
			AbstractPhysicalObject? obj = room.entities[i] as AbstractPhysicalObject;
			if (obj != null && obj.type != AbstractPhysicalObject.AbstractObjectType.Creature
				&& (eCell || obj.type != MoreSlugcatsEnums.AbstractObjectType.EnergyCell))
			{
				save.pendingObjects.Add(obj.ToString());
				Debug.Log("Storm's Fixes: Saved item manually - " + obj.ToString());
			}
		}
	}

	private void AddCrittersToPending(AbstractRoom room, SaveState save, bool eCell)
	{
		for (int i = 0; i < room.entities.Count; i++)
		{
			AbstractCreature? obj = room.entities[i] as AbstractCreature;
			if (obj != null && obj.creatureTemplate.type != CreatureTemplate.Type.Slugcat)
			{
				save.pendingFriendCreatures.Add(SaveState.AbstractCreatureToStringStoryWorld(obj));
				Debug.Log("Storm's Fixes: Saved critter manually - " + obj.ToString());
			}
		}
	}

	private void coreStartHook(On.MoreSlugcats.MSCRoomSpecificScript.MS_CORESTARTUPHEART.orig_Update orig, MoreSlugcats.MSCRoomSpecificScript.MS_CORESTARTUPHEART self, bool eu)
	{ //save the heart state here
		SaveState state = self.room.game.GetStorySession.saveState;
		Room room = self.room;
		// Saves once, on the tick the cell is being used in this room and before the heart counts
		// as restored.
		if (self.primed && self.foundCell != null && self.foundCell.room == room &&
			self.foundCell.usingTime > 0f && !state.miscWorldSaveData.moonHeartRestored)
		{
			// orig runs first so the room state is current when it is saved.
			orig.Invoke(self, eu);
			state.BringUpToDate(room.game);
			AddItemsToPending(room.abstractRoom, state, false); // add the items manually since they're not grabbed automatically
			AddCrittersToPending(room.abstractRoom, state, false);
			AddItemsToPending(room.world.GetAbstractRoom("MS_HEART"), state, false);
			AddCrittersToPending(room.world.GetAbstractRoom("MS_HEART"), state, false);
			state.denPosition = "MS_bitterstart";
			//save the progression normally.
			state.progression.SaveWorldStateAndProgression(false);
			// remove the entry from pending so that we don't duplicate entries when we continue the game
			state.pendingFriendCreatures.Clear();
			state.pendingObjects.Clear();
		}
		else
			orig.Invoke(self, eu);
	}
	private void bitterHook(On.MoreSlugcats.MSCRoomSpecificScript.MS_bitterstart.orig_Update orig, MoreSlugcats.MSCRoomSpecificScript.MS_bitterstart self, bool eu)
	{
		// spawn the objects from bitter's den!
		// these are used to define stuff relative to bitter's den area for replacing things
		Vector2 lifeLineBreakoff = new Vector2(700f, 300f);
		IntVector2 denTile = new IntVector2(35, 15); // points in bitter's den to spawn items and creatures relative to the den 
		AbstractCreature? abstractPlayer = self.room.game.FirstAlivePlayer;
		Player? realizedPlayer = self.room.game.Players.Count > 0 && abstractPlayer != null ? abstractPlayer.realizedCreature as Player : null;
		// Spawns saved contents only while the player is on-screen at the first camera, left of
		// x=700, and not in a shortcut.
		if (realizedPlayer != null && self.waitCounter > 0 &&
			!realizedPlayer.inShortcut && realizedPlayer.firstChunk.pos.x <= lifeLineBreakoff.x &&
			self.room.game.cameras[0].currentCameraPosition == 0 && self.fadeIn == null)
		{
			self.room.game.SpawnCritters(self.room.game.GetStorySession.saveState.GrabSavedCreatures(abstractPlayer, self.room.ToWorldCoordinate(denTile)),
				abstractPlayer);
			self.room.game.SpawnObjs(self.room.game.GetStorySession.saveState.GrabSavedObjects(abstractPlayer, self.room.ToWorldCoordinate(denTile)));
			placeMyFriends(self.room, lifeLineBreakoff);
		}
		orig.Invoke(self, eu);
	}

	/// <summary>
	/// NPC slugcats are fed to full and teleported near pos; other realized objects are placed in a
	/// row to the right of pos's tile.
	/// </summary>
	private void placeMyFriends(Room room, Vector2 pos)
	{
		int offset = 0; // counter, offsets each moved object from the spawn position
		for (int i = 0; i < room.physicalObjects.Length; i++)
		{
			for (int j = 0; j < room.physicalObjects[i].Count; j++)
			{
				AbstractPhysicalObject abs = room.physicalObjects[i][j].abstractPhysicalObject;
				if (abs.realizedObject == null || (abs.realizedObject is Player player && !player.isNPC))
				{ // leave unrealized objects and real players alone
				}
				else if (abs.realizedObject is Player npc && npc.isNPC)
				{ // handle a player by finding out how many food they need and then give it to them
					// If the NPC is already over max, the Max below keeps the food added at zero.
					int foodNeeded = npc.MaxFoodInStomach - npc.CurrentFood;
					npc.SetMalnourished(false);
					npc.AddFood(Mathf.Max(0, foodNeeded));
					npc.SuperHardSetPosition(pos + Custom.RNV());
				}
				else
				{ // anything that isn't a slugcat should be grabbed and plonked down somewhere. 
					offset++;
					abs.Move(new WorldCoordinate(room.abstractRoom.index, room.GetTilePosition(pos).x + offset, room.GetTilePosition(pos).y, -1));
				}
			}
		}
	}
}
