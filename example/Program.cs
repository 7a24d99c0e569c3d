// The start: plays the host's part with the repository root as the mod folder.
using CombatVoiceOverhaul;
using RimWorld;
using Verse;
using Verse.AI;

string root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
// Close at the end writes the settings file into this folder.
LoadedModManager.ConfigFolder = Path.Combine(root, "Config");
ModsConfig.BiotechActive = true;
// A fixed seed makes spawn cells and chance rolls, and so the printed sounds, repeat from run to
// run.
Rand.Seed = 7;
// The husk hediff belongs to another mod.
var husked = new HediffDef { defName = "STK_EmissionHusk" };
// Registering the def under this name lets the mod's husk lookup find it, so Husk is never voiced.
DefDatabase<HediffDef>.Add(husked);
Mod mod = LoadedModManager.LoadMod(root, typeof(CVOMod).Assembly).Single();

var map = new Map(new IntVec3(50, 1, 50));
Pawn Spawn(string name, Gender gender = Gender.Male)
{
    var pawn = new Pawn { LabelShort = name, gender = gender };
    pawn.RaceProps.Humanlike = true;
    pawn.SpawnSetup(map, CellFinder.RandomCell(map));
    return pawn;
}
Pawn ann = Spawn("Ann", Gender.Female), bob = Spawn("Bob"), hussar = Spawn("Hussar"), husk = Spawn("Husk"), raider = Spawn("Raider");
// With Biotech on, a xenotype other than Baseliner keeps Hussar silent while baselinerOnly is set.
hussar.genes = new Pawn_GeneTracker { Xenotype = new XenotypeDef() };
husk.health.AddHediff(husked);
Pawn[] colonists = { ann, bob, hussar, husk };
foreach (Pawn colonist in colonists) colonist.mindState.enemyTarget = raider;
raider.mindState.enemyTarget = bob;
Spawn("Fleer").MentalState = new MentalState_PanicFlee();

Console.WriteLine("-- A day; fight and panic end at 06:00 --");
// At 2500 ticks an hour, 60000 ticks make one day, and tick 15000 is 06:00.
for (int tick = 0; tick < 60000; tick++)
{
    if (tick == 15000) foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned) (pawn.mindState.enemyTarget, pawn.MentalState) = (null, null);
    Find.TickManager.DoSingleTick();
}

Console.WriteLine("-- Joy jobs, a social job, wounds, a death --");
foreach (Pawn colonist in colonists) colonist.jobs.StartJob(new Job(new JobDef { joyKind = new JoyKindDef() }));
ann.jobs.StartJob(new Job(new JobDef { joyKind = JoyKindDefOf.Social }));
var injury = new DamageWorker_AddInjury();
// Bob is hurt by the raider and may cry out. Ann hurts herself, which the pain path ignores.
injury.Apply(new DamageInfo(10f, raider), bob);
injury.Apply(new DamageInfo(3f, ann), ann);
raider.Kill(new DamageInfo(30f, bob));

var window = new Dialog_ModSettings(mod);
window.DoWindowContents();
window.Click("Apply only to male pawns");
window.Close();
