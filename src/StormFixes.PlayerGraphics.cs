using MonoMod.Cil;
using MoreSlugcats;
using System;
using UnityEngine;
using RWCustom;
using Mono.Cecil.Cil;

namespace StormFixes;

public partial class StormFixes
{
	// mechanical fixes

	private void playerGraphicsCtorILHook(ILContext il)
	{
		try{
		// target part is:
		// flag = (this.player.playerState.playerNumber == 0 && !this.player.isNPC)
		// in order to get safari slugcats to appear like playable ones without modding the village playable list
		// we needn't worry about the term list since that is only used for npcs

		ILCursor cursor = new ILCursor(il);
		cursor.GotoNext(MoveType.After, x => x.MatchLdarg(0), x => x.MatchLdfld<PlayerGraphics>("player"),
		x => x.MatchCallvirt<Player>("get_playerState"), x => x.MatchLdfld<PlayerState>("playerNumber"),x=>x.Match(OpCodes.Brtrue_S));
		// Inserted before the brtrue so the delegate replaces the player-number int with a bool;
		// NPCs then take the playable-look path.
		cursor.Index--; // step back in front of the branch

		cursor.Emit(OpCodes.Ldarg_0);
		cursor.EmitDelegate((int playerNumber,PlayerGraphics graphicsModule) => {
			Player? player = graphicsModule?.player;
			// NPCs count as zero, so they do not branch away, and other players keep their original nonzero test.
			return (player == null || !player.isNPC) && playerNumber != 0;
		});
		}catch (Exception ex) {
				Logger.LogError("playerGraphicsCtorILHook encountered an error : "  + ex);
				throw;
		}
	}
}
