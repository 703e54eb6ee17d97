/*
 * Chooses which player's threat the game follows, tracking the player in the first camera's room.
 * It walks the per-player trackers in index order, updating each one for a player that exists. It
 * points mostThreatenedInRoom at a living player in that room when the current pick is in another
 * room or has lower threat. For example, with the camera in room 5 and the pick in room 3, the
 * first living tracker in room 5 takes over.
 */
using System.Collections.Generic;

namespace StormFixes;

public static class PriorityThreatTracker
{
    public static ThreatDetermination mostThreatenedInRoom;

    private static List<ThreatDetermination> playerThreats = new() { new(0), new(1), new(2), new(3), new(4), new(5), new(6), new(7), new(8), new(9), new(10), new(11), new(12), new(13), new(14), new(15)};

    public static void Update(RainWorldGame game)
    {
        int camRoom = game.cameras[0].room.abstractRoom.index;

        // in case of screw-ups
        mostThreatenedInRoom ??= playerThreats[0];

        foreach (var tracker in playerThreats)
        {
            if (tracker.playerNumber >= game.Players.Count)
                break;

            // If either creature is not a realized Player, the whole update stops here, so later
            // trackers are not updated this frame.
            if (game.Players[tracker.playerNumber].realizedCreature is not Player player || game.Players[mostThreatenedInRoom.playerNumber].realizedCreature is not Player mostThreatenedPlayer)
                return;

            tracker.Update(game);

            // A dead pick keeps its place but has its current threat cleared.
            if (mostThreatenedPlayer.dead)
                mostThreatenedInRoom.currentThreat = 0;

            if (!player.dead && tracker.room == camRoom && (
                    mostThreatenedInRoom.room != camRoom ||
                    (tracker.threat > mostThreatenedInRoom.threat && mostThreatenedInRoom.room == camRoom)
                ))
            {
                mostThreatenedInRoom = tracker;
            }
        }
    }
}
