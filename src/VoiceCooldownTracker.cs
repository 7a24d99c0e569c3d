/*
 * Tracks, per pawn and sound category, the tick a sound last played, and limits how often it may
 * repeat.
 */
using System.Collections.Generic;
using Verse;

namespace CombatVoiceOverhaul
{
    public enum VoiceCategory
    {
        Combat,
        Pain,
        Death,
        Fleeing,
        Recreation,
        DayAmbient,
        NightAmbient
    }

    public static class VoiceCooldownTracker
    {
        /// <summary>
        /// Keys combine a pawn ID and a category; values are game ticks.
        /// </summary>
        private static readonly Dictionary<int, int> lastTick = new Dictionary<int, int>();

        public static bool CanPlay(Pawn pawn, VoiceCategory category, int cooldownTicks)
        {
            if (pawn == null) return false;
            // Unique key per pawn & category using thingIDNumber
            int key = (pawn.thingIDNumber * 10) + (int)category;

            int currentTick = Find.TickManager.TicksGame;
            if (lastTick.TryGetValue(key, out int last))
            {
                // Example: Pain with cooldown 90, last played at tick 1000; tick 1089 is refused,
                // tick 1090 is allowed.
                if (currentTick >= last && currentTick - last < cooldownTicks) return false;
            }
            // Checking also consumes: a true result records the current tick, so a caller should
            // ask only when it is about to play.
            lastTick[key] = currentTick;
            return true;
        }

        public static void Reset()
        {
            // Clears every record, so each pawn's next check passes.
            lastTick.Clear();
        }
    }
}
