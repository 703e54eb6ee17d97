/*
 * Attaches extra per-player values to each Player object without changing the Player type,
 * creating them on first lookup.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace StormFixes;

public static class StormTweaksCWTS
{
    private static readonly ConditionalWeakTable<Player, PlayerCWT> ThePlayerCWT = new ConditionalWeakTable<Player, PlayerCWT>();
    /// <summary>
    /// Repeated calls for the same Player return the same instance, and the entry goes away once
    /// that Player is collected.
    /// </summary>
    public static PlayerCWT getPlayerVals(this Player player) => ThePlayerCWT.GetValue(player, _ => new PlayerCWT());
    public class PlayerCWT
    {
        public PlayerCWT()
        {
            breathFac = new float[4];
        }
        public float[] breathFac;
    }
}
