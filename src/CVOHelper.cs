/*
 * Decides which pawns may voice sounds and plays a positioned one-shot at a pawn. Every sound path
 * calls one of the two eligibility checks, then TryPlay.
 */
using Verse;
using RimWorld;
using Verse.Sound;

namespace CombatVoiceOverhaul
{
    public static class CVOHelper
    {
        // Cached husk hediff
        private static HediffDef cachedHuskHediff = null;
        /// <summary>
        /// Set after the first lookup even when the def is missing, so a failed search is not
        /// repeated.
        /// </summary>
        private static bool huskHediffLookupDone = false;

        /// <summary>
        /// Returns true if pawn has the STK_EmissionHusk hediff.
        /// If that hediff doesn't exist in the installed STK version, this returns false safely.
        /// </summary>
        public static bool IsHusk(Pawn pawn)
        {
            if (!huskHediffLookupDone)
            {
                cachedHuskHediff = DefDatabase<HediffDef>.GetNamedSilentFail("STK_EmissionHusk");
                huskHediffLookupDone = true;
            }

            if (cachedHuskHediff == null) return false;
            return pawn?.health?.hediffSet?.HasHediff(cachedHuskHediff) == true;
        }

        public static bool IsBaseliner(Pawn pawn)
        {
            // Without Biotech, or for a pawn with no gene tracker, every pawn counts as a
            // baseliner.
            if (!ModsConfig.BiotechActive) return true;
            if (pawn.genes == null) return true; // Vanilla pawns without Biotech are considered baselines
            return pawn.genes.Xenotype == XenotypeDefOf.Baseliner;
        }

        public static bool IsEligible(Pawn pawn)
        {
            if (pawn == null || !pawn.RaceProps.Humanlike) return false;
            if (CVOMod.settings.maleOnly && pawn.gender != Gender.Male) return false;
            if (CVOMod.settings.baselinerOnly && !IsBaseliner(pawn)) return false;
            if (IsHusk(pawn)) return false;
            return true;
        }

        /// <summary>
        /// Same as IsEligible but ignores the baseliner setting; the recreation sound uses it.
        /// </summary>
        public static bool IsEligibleUniversal(Pawn pawn)
        {
            if (pawn == null || !pawn.RaceProps.Humanlike) return false;
            if (CVOMod.settings.maleOnly && pawn.gender != Gender.Male) return false;
            if (IsHusk(pawn)) return false; // Husks lack a voice
            return true;
        }

        public static void TryPlay(SoundDef def, Pawn pawn, MaintenanceType maint = MaintenanceType.None, float volume = 1f)
        {
            if (def == null) return;
            // MapHeld also covers pawns held inside another thing; with no map the call plays
            // nothing.
            Map map = pawn.MapHeld;
            if (map == null) return;

            SoundInfo info = SoundInfo.InMap(new TargetInfo(pawn), maint);
            info.volumeFactor = volume;
            
            def.PlayOneShot(info);
        }
    }
}
