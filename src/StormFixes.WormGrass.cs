using BepInEx;
using UnityEngine;
using MonoMod;
using Mono.Cecil.Cil;
using System;
using MonoMod.Cil;
using RWCustom;

namespace StormFixes;

public partial class StormFixes
{
	private void wormgrassPatchUpdateHook(ILContext il)
	{
		try{
		float xMultiplier = 10f;
		float yMultiplier = 15f; //these were tuned already
		float tipMultiplier = 5f; // ^

		// TryGotoNext does not throw; if the pattern is missing, the emit below goes at the
		// cursor's start position.
		ILCursor c = new ILCursor(il);
		//goes at the end
		c.TryGotoNext(
			MoveType.After,
			(i) => i.Match(OpCodes.Newobj),
			(i) => i.Match(OpCodes.Callvirt),
			(i) => i.Match(OpCodes.Ldarg_0)
			);
		// Local 0 must hold the Creature the delegate needs at this point.
		c.Emit(OpCodes.Ldloc_0); // critter needs to be emitted on the end after the first two operations
		//delegate to extend wormgrass behavior
		c.EmitDelegate<Action<WormGrass.WormGrassPatch, Creature>>((worms,critter)=>
		{
			try{
			// Only creatures immune to worm grass push it aside.
			if(critter == null || critter.Template.wormGrassImmune == false){return;} // must be immune for effect
			foreach(WormGrass.Worm w in worms.worms)
			{
				if(w == null){/* empty worm*/}else{
				foreach(BodyChunk b in critter.bodyChunks)
				{
					foreach(WormGrass.Worm.Segment s in w.segments)
					{
						// A segment only moves when it overlaps a chunk that is actually moving.
						if(Custom.DistLess(b.pos, s.pos, b.rad + s.rad) && b.vel.magnitude > 0.01f){
							// Example: with b.vel.x=20 the segment gains 2 and the tip gains 0.4.
							s.vel.x += b.vel.x / xMultiplier;
							s.vel.y += b.vel.y / yMultiplier;
							s.vel += Custom.RNV();
							w.vel.x += b.vel.x / (xMultiplier * tipMultiplier);
							w.vel.y += b.vel.y / (yMultiplier * tipMultiplier);
							w.vel += Custom.RNV();
						}
					}
				}
				}
			}
			// cosmetic worms as well
			foreach(WormGrass.Worm w in worms.wormGrass.cosmeticWorms) //fun problem: we can't do this in the above loop, as there's no way to differentiate cosmetic worms
            //       at no point during the generation of worms are they added to the cosmetic version
            {
				// {copy paste from above}
				if(w == null){/* empty worm*/}else{
				foreach(BodyChunk b in critter.bodyChunks)
				{
					foreach(WormGrass.Worm.Segment s in w.segments)
					{
						if(Custom.DistLess(b.pos, s.pos, b.rad + s.rad) && b.vel.magnitude > 0.01f){
							s.vel.x += b.vel.x / xMultiplier;
							s.vel.y += b.vel.y / yMultiplier;
							s.vel += Custom.RNV();
							w.vel.x += b.vel.x / (xMultiplier * tipMultiplier);
							w.vel.y += b.vel.y / (yMultiplier * tipMultiplier);
							w.vel += Custom.RNV();
						}
					}
				}
				}
				// fundamentally, still checks all worms for idependence, but needs a separate loop
			}
			}catch (Exception ex) {
				Logger.LogError("wormgrassPatchUpdateHook encountered an error during runtime: " + ex);
				throw;
			}
			
		});
		// The delegate consumes the ldarg_0 that the match stepped past, so it is pushed again for
		// the following code.
		c.Emit(OpCodes.Ldarg_0); // put back the instance the delegate consumed
		}catch (Exception ex) {
				Logger.LogError("wormgrassPatchUpdateHook encountered an error: " + ex);
				throw;
		}
	}
}
