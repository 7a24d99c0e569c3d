/*
 * Binds each SoundDef field by name to the loaded sound definition of the same name. The static
 * constructor call checks the class is not read before that binding happens; callers skip a null
 * def.
 */
using RimWorld;
using Verse;

namespace CombatVoiceOverhaul
{
    [DefOf]
    public static class CVOSoundDefOf
    {
        public static SoundDef CVO_CombatChatter;
        public static SoundDef CVO_Pain;
        public static SoundDef CVO_Death;
        public static SoundDef CVO_Fleeing;
        public static SoundDef CVO_Recreation;
        public static SoundDef CVO_DayAmbient;
        public static SoundDef CVO_NightAmbient;

        static CVOSoundDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(CVOSoundDefOf));
        }
    }
}
