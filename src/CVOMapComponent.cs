/*
 * Produces the map's periodic voice and ambience sounds from the game tick. Every 120 ticks it
 * scans spawned pawns: eligible, standing, living pawns with an enemy target may bark combat
 * chatter, and panicking fleers may cry out, each gated by a random roll and then a per-pawn
 * cooldown in VoiceCooldownTracker. Every 250 ticks it may play a day or night ambient one-shot at
 * a random cell, spaced by its own timestamps. The chatter setting silences both paths.
 */
using Verse;
using Verse.Sound;
using RimWorld;
using Verse.AI;

namespace CombatVoiceOverhaul
{
    public class CVOMapComponent : MapComponent
    {
        public CVOMapComponent(Map map) : base(map) { }

        public override void MapComponentTick()
        {
            if (CVOMod.settings.disableChatter) return;

            int currentTick = Find.TickManager.TicksGame;

            // The random roll sits before CanPlay in each condition, so a failed roll leaves the
            // cooldown untouched; CanPlay records the tick only when it lets a sound through.
            if (currentTick % 120 == 0)
            {
                foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
                {
                    if (!CVOHelper.IsEligible(pawn)) continue;
                    if (pawn.Downed || pawn.Dead) continue;

                    // Combat and fleeing are separate cooldown categories, so one pawn can produce
                    // both sounds in the same scan.
                    if (pawn.mindState?.enemyTarget != null)
                    {
                        if (Rand.Chance(0.15f) && VoiceCooldownTracker.CanPlay(pawn, VoiceCategory.Combat, 600))
                        {
                            CVOHelper.TryPlay(CVOSoundDefOf.CVO_CombatChatter, pawn, MaintenanceType.PerTick, 0.55f);
                        }
                    }

                    if (pawn.MentalState is MentalState_PanicFlee)
                    {
                        if (Rand.Chance(0.04f) && VoiceCooldownTracker.CanPlay(pawn, VoiceCategory.Fleeing, 600))
                        {
                            CVOHelper.TryPlay(CVOSoundDefOf.CVO_Fleeing, pawn, MaintenanceType.PerTick, 0.55f);
                        }
                    }
                }
            }

            if (currentTick % 250 == 0)
            {
                int hour = GenLocalDate.HourInteger(map);
                // Day covers hours 6 through 20; hour 21 to hour 5 counts as night.
                bool isDay = hour >= 6 && hour < 21;

                SoundDef def = isDay ? CVOSoundDefOf.CVO_DayAmbient : CVOSoundDefOf.CVO_NightAmbient;
                int lastPlayedTick = isDay ? lastDayAmbientTick : lastNightAmbientTick;

                // Example: a day ambient played at tick 18000 blocks further day ambients until
                // tick 27000, after which each 250-tick check has a 25% chance. Night has its own
                // timestamp, so it is not blocked by a recent day sound.
                if (def != null && Rand.Chance(0.25f) && (currentTick - lastPlayedTick >= 9000 || currentTick < lastPlayedTick))
                {
                    IntVec3 randomCell = CellFinder.RandomCell(map);
                    def.PlayOneShot(SoundInfo.InMap(new TargetInfo(randomCell, map), MaintenanceType.None));

                    if (isDay) lastDayAmbientTick = currentTick;
                    else lastNightAmbientTick = currentTick;
                }
            }
        }

        /// <summary>
        /// Static, so these timestamps are shared by every map's component. The large negative
        /// start lets the first 9000-tick gap check pass at once.
        /// </summary>
        private static int lastDayAmbientTick = -999999;
        private static int lastNightAmbientTick = -999999;
    }
}
