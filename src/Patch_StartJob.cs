/*
 * Hooks three game methods with Harmony to voice events. After a job starts, a recreation job
 * other than social may trigger a recreation sound. After an injury is applied, a wounded pawn
 * hurt by someone else may cry in pain. Before a pawn is killed, it plays a death sound. Each path
 * checks eligibility; recreation and pain also pass a cooldown.
 */
using HarmonyLib;
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;

namespace CombatVoiceOverhaul
{
    // Patch 1: recreation sound
    [HarmonyPatch(typeof(Pawn_JobTracker), "StartJob")]
    public static class Patch_StartJob
    {
        public static void Postfix(Pawn_JobTracker __instance, Job newJob)
        {
            if (CVOMod.settings.disableChatter) return;
            // Only jobs whose def carries a joy kind count as recreation.
            if (newJob?.def?.joyKind == null) return;
            if (newJob.def.joyKind == RimWorld.JoyKindDefOf.Social) return; // skip social joy

            // The tracker's pawn field is read by reflection through Traverse.
            var pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();
            if (!CVOHelper.IsEligibleUniversal(pawn)) return;

            if (Rand.Chance(0.25f) && VoiceCooldownTracker.CanPlay(pawn, VoiceCategory.Recreation, 900))
            {
                CVOHelper.TryPlay(CVOSoundDefOf.CVO_Recreation, pawn);
            }
        }
    }

    // Patch 2: pain
    [HarmonyPatch(typeof(DamageWorker_AddInjury), "Apply")]
    public static class Patch_DamageWorkerAddInjuryApply
    {
        public static void Postfix(DamageInfo dinfo, Thing thing, DamageWorker.DamageResult __result)
        {
            if (!(thing is Pawn pawn)) return;
            // Damage that leaves no wound produces no sound.
            if (!__result.wounded) return; // Only trigger pain if a meaningful injury happened

            if (!CVOHelper.IsEligible(pawn)) return;

            bool hasInstigator = dinfo.Instigator != null && dinfo.Instigator != pawn;
            // Damage with no instigator, or self-inflicted damage, stays silent.
            if (!hasInstigator) return;

            if (!CVOMod.settings.disableChatter)
            {
                if (VoiceCooldownTracker.CanPlay(pawn, VoiceCategory.Pain, 90))
                {
                    CVOHelper.TryPlay(CVOSoundDefOf.CVO_Pain, pawn, MaintenanceType.None, 0.42f);
                }
            }
        }
    }

    // Patch 3: death
    [HarmonyPatch(typeof(Pawn), "Kill")]
    public static class Patch_PawnKill
    {
        /// <summary>
        /// A prefix runs while the pawn is still alive and placed, so the spawn check and the sound
        /// position are still valid. Death has no cooldown or random roll.
        /// </summary>
        public static void Prefix(Pawn __instance, DamageInfo? dinfo, Hediff exactCulprit)
        {
            if (CVOMod.settings.disableChatter) return;
            if (!CVOHelper.IsEligible(__instance)) return;
            if (!__instance.SpawnedOrAnyParentSpawned) return;

            CVOHelper.TryPlay(CVOSoundDefOf.CVO_Death, __instance, MaintenanceType.None, 0.55f);
        }
    }
}
