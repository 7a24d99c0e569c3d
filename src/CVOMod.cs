/*
 * Entry point of the mod. It loads the settings into a static field, applies every Harmony patch
 * in the assembly, and names the mod's page in the settings menu.
 */
using System.Reflection;
using HarmonyLib;
using Verse;
using UnityEngine;

namespace CombatVoiceOverhaul
{
    public class CVOMod : Mod
    {
        public static CVOSettings settings;

        public CVOMod(ModContentPack content) : base(content)
        {
            // Settings are assigned before patching, since every patch and the map component read
            // CVOMod.settings.
            settings = GetSettings<CVOSettings>();
            
            var harmony = new Harmony("modder.CombatVoiceOverhaul");
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            
            Log.Message("[The Zone - Chatter & Ambience] initialized.");
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            settings.DoWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "The Zone - Chatter & Ambience";
        }
    }
}
