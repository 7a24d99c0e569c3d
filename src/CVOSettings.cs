/*
 * Holds three user toggles, saves and loads them, and draws them as checkboxes on the mod's
 * settings page. Other classes read them through CVOMod.settings.
 */
using Verse;

namespace CombatVoiceOverhaul
{
    public class CVOSettings : ModSettings
    {
        public bool disableChatter = false;
        public bool maleOnly = false;
        public bool baselinerOnly = true;

        public override void ExposeData()
        {
            // The default passed to each Look call matches the field initializer, so a save
            // without the key loads the same value a fresh install has.
            Scribe_Values.Look(ref disableChatter, "disableChatter", false);
            Scribe_Values.Look(ref maleOnly, "maleOnly", false);
            Scribe_Values.Look(ref baselinerOnly, "baselinerOnly", true);
            base.ExposeData();
        }

        public void DoWindowContents(UnityEngine.Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);
            // Checkboxes take the fields by ref, so a click changes the live setting at once.
            listing.CheckboxLabeled("Disable chatter (combat, pain, death, fleeing)", ref disableChatter);
            listing.CheckboxLabeled("Apply only to male pawns", ref maleOnly);
            listing.CheckboxLabeled("Restrict voice sounds to baseliners", ref baselinerOnly);
            listing.End();
        }
    }
}
