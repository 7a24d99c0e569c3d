/*
 * STAND-IN FOR THE GAME (the host), not rebuilt: only what src/ and the start call. Checkbox rows
 * are written as text; one-shot sounds are recorded and logged.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace UnityEngine
{
    public struct Rect { }
}

namespace Verse
{
    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("WARNING: " + text);
        public static void Error(string text) => Console.WriteLine("ERROR: " + text);
    }

    public class Def
    {
        public string defName;
        public ModContentPack modContentPack;
        public override string ToString() => defName;
    }

    public class SoundDef : Def { public string clipPath; }
    public class HediffDef : Def { }
    public class JobDef : Def { public JoyKindDef joyKind; }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();
        public static void Add(T def) => defs[def.defName] = def;
        public static T GetNamedSilentFail(string defName) => defs.GetValueOrDefault(defName);
    }

    public class ModContentPack { public string RootDir, PackageId; }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }
        public Mod(ModContentPack content) { Content = content; }

        public T GetSettings<T>() where T : ModSettings, new() => (T)(modSettings ??= LoadedModManager.ReadModSettings<T>(Content.PackageId, GetType().Name));

        public void WriteSettings() => LoadedModManager.WriteModSettings(Content.PackageId, GetType().Name, modSettings);
        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public class ModSettings { public virtual void ExposeData() { } }

    /// <summary>
    /// Here this is a plain settable field. In the game, BiotechActive is read-only and reports
    /// whether the expansion is active.
    /// </summary>
    public static class ModsConfig { public static bool BiotechActive; }

    public static class LoadedModManager
    {
        public static string ConfigFolder;
        public static readonly List<Assembly> modAssemblies = new List<Assembly>();

        public static List<Mod> LoadMod(string rootDir, params Assembly[] assemblies)
        {
            var about = new XmlDocument();
            about.Load(Path.Combine(rootDir, "About", "About.xml"));
            var pack = new ModContentPack { RootDir = rootDir, PackageId = about.DocumentElement["packageId"].InnerText };
            modAssemblies.AddRange(assemblies);
            // The game's own defs that the mod names.
            DefDatabase<XenotypeDef>.Add(new XenotypeDef { defName = "Baseliner" });
            DefDatabase<JoyKindDef>.Add(new JoyKindDef { defName = "Social" });
            foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement def in doc.DocumentElement.SelectNodes("SoundDef"))
                {
                    DefDatabase<SoundDef>.Add(new SoundDef { defName = def["defName"].InnerText, clipPath = def.SelectSingleNode(".//clipPath")?.InnerText, modContentPack = pack });
                }
            }
            var mods = GenTypes.AllSubclassesNonAbstract(typeof(Mod)).Select(t => (Mod)Activator.CreateInstance(t, pack)).ToList();
            DefOfHelper.RebindAllDefOfs();
            return mods;
        }

        private static string SettingsFile(string modIdentifier, string modHandleName) => Path.Combine(ConfigFolder, $"Mod_{modIdentifier}_{modHandleName}.xml");

        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            var settings = new T();
            Scribe.Run(false, SettingsFile(modIdentifier, modHandleName), settings);
            return settings;
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings) => Scribe.Run(true, SettingsFile(modIdentifier, modHandleName), settings);
    }

    public static class GenTypes
    {
        public static IEnumerable<Type> AllTypes => LoadedModManager.modAssemblies.Prepend(typeof(GenTypes).Assembly).Distinct().SelectMany(a => a.GetTypes());
        public static IEnumerable<Type> AllSubclassesNonAbstract(Type type) => AllTypes.Where(t => t.IsSubclassOf(type) && !t.IsAbstract);
    }

    internal static class Scribe
    {
        internal static bool saving;
        internal static XmlElement node;

        internal static void Run(bool save, string file, ModSettings settings)
        {
            var doc = new XmlDocument();
            if (save) doc.AppendChild(doc.CreateElement("SettingsBlock"));
            else if (File.Exists(file)) doc.Load(file);
            else return;
            (saving, node) = (save, doc.DocumentElement);
            settings.ExposeData();
            node = null;
            if (save) { Directory.CreateDirectory(Path.GetDirectoryName(file)); doc.Save(file); }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.node == null) return;
            if (Scribe.saving) Scribe.node.AppendChild(Scribe.node.OwnerDocument.CreateElement(label)).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            else value = Scribe.node[label] is XmlElement element ? (T)Convert.ChangeType(element.InnerText, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    public class Listing_Standard
    {
        public static readonly List<string> queuedClicks = new List<string>();
        public static readonly List<string> drawnRows = new List<string>();

        public void Begin(Rect rect) => drawnRows.Clear();
        public void End() { }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (queuedClicks.Remove(label)) checkOn = !checkOn;
            drawnRows.Add((checkOn ? "[x] " : "[ ] ") + label);
        }
    }

    public class Dialog_ModSettings
    {
        private readonly Mod mod;
        public Dialog_ModSettings(Mod mod) { this.mod = mod; }

        public List<string> DoWindowContents()
        {
            mod.DoSettingsWindowContents(new Rect());
            Log.Message($"== {mod.SettingsCategory()} ==\n  " + string.Join("\n  ", Listing_Standard.drawnRows));
            return Listing_Standard.drawnRows;
        }

        public List<string> Click(string label)
        {
            Listing_Standard.queuedClicks.Add(label);
            return DoWindowContents();
        }

        public void Close() => mod.WriteSettings();
    }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Rand
    {
        private static Random random = new Random();
        public static int Seed { set => random = new Random(value); }
        public static bool Chance(float chance) => random.NextDouble() < chance;
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class CellFinder
    {
        public static IntVec3 RandomCell(Map map) => new IntVec3(Rand.Range(0, map.Size.x), 0, Rand.Range(0, map.Size.z));
    }

    public class TickManager
    {
        public int TicksGame { get; private set; }
        public void DebugSetTicksGame(int ticks) => TicksGame = ticks;

        public void DoSingleTick()
        {
            TicksGame++;
            // Only the tick counter and map components advance here. The game's tick also ticks
            // pawns and other things.
            foreach (MapComponent component in Find.Maps.SelectMany(m => m.components)) component.MapComponentTick();
        }
    }

    public static class Find
    {
        public static readonly TickManager TickManager = new TickManager();
        public static readonly List<Map> Maps = new List<Map>();
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly MapPawns mapPawns = new MapPawns();
        public readonly List<MapComponent> components;

        public Map(IntVec3 size)
        {
            Size = size;
            components = GenTypes.AllSubclassesNonAbstract(typeof(MapComponent)).Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
            Find.Maps.Add(this);
        }
    }

    public class MapPawns { public readonly List<Pawn> AllPawnsSpawned = new List<Pawn>(); }

    public abstract class MapComponent
    {
        public Map map;
        public MapComponent(Map map) { this.map = map; }
        public virtual void MapComponentTick() { }
    }

    public class Thing
    {
        private static int nextID;
        public int thingIDNumber = nextID++;
        public string LabelShort;
        public IntVec3 Position;
        public Map Map { get; private set; }
        public Map MapHeld => Map;
        public bool SpawnedOrAnyParentSpawned => Map != null;
        public override string ToString() => LabelShort;

        public void SpawnSetup(Map map, IntVec3 cell)
        {
            Map = map;
            Position = cell;
            if (this is Pawn pawn) map.mapPawns.AllPawnsSpawned.Add(pawn);
        }
    }

    public enum Gender { None, Male, Female }
    public class RaceProperties { public bool Humanlike; }
    public class Hediff { public HediffDef def; }
    public class Pawn_GeneTracker { public XenotypeDef Xenotype; }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new List<Hediff>();
        public bool HasHediff(HediffDef def) => hediffs.Any(h => h.def == def);
    }

    public class Pawn_HealthTracker
    {
        public readonly HediffSet hediffSet = new HediffSet();
        public void AddHediff(HediffDef def) => hediffSet.hediffs.Add(new Hediff { def = def });
    }

    public class Pawn : Thing
    {
        public RaceProperties RaceProps = new RaceProperties();
        public Gender gender;
        public Pawn_GeneTracker genes;
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public MentalState MentalState;
        /// <summary>
        /// Here these are plain fields set directly. In the game, Downed and Dead are read-only
        /// properties derived from the pawn's health.
        /// </summary>
        public bool Downed, Dead;
        public readonly Pawn_JobTracker jobs;

        public Pawn() { jobs = new Pawn_JobTracker(this); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null) => Dead = true;
    }

    public struct DamageInfo
    {
        public float Amount { get; }
        public Thing Instigator { get; }
        public DamageInfo(float amount, Thing instigator = null) { Amount = amount; Instigator = instigator; }
    }

    public class DamageWorker { public class DamageResult { public bool wounded; } }

    public class DamageWorker_AddInjury : DamageWorker
    {
        private static readonly HediffDef Injury = new HediffDef { defName = "Injury" };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DamageResult Apply(DamageInfo dinfo, Thing thing)
        {
            var result = new DamageResult();
            // This adds one generic Injury hediff to a living pawn for any positive amount. The
            // game's worker chooses body parts and computes the damage dealt.
            if (thing is Pawn pawn && !pawn.Dead && dinfo.Amount > 0f)
            {
                pawn.health.AddHediff(Injury);
                result.wounded = true;
            }
            return result;
        }
    }

    public struct TargetInfo
    {
        public readonly Thing Thing;
        public readonly IntVec3 Cell;
        public TargetInfo(Thing thing) { Thing = thing; Cell = thing.Position; }
        /// <summary>
        /// The map argument is ignored here. The game's TargetInfo keeps the map.
        /// </summary>
        public TargetInfo(IntVec3 cell, Map map) { Thing = null; Cell = cell; }
        public override string ToString() => $"{Thing} {Cell}".Trim();
    }
}

namespace Verse.AI
{
    public class Pawn_MindState { public Thing enemyTarget; }
    public class MentalState { }
    public class MentalState_PanicFlee : MentalState { }
    public class Job { public JobDef def; public Job(JobDef def) { this.def = def; } }

    public class Pawn_JobTracker
    {
        private readonly Pawn pawn;
        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        /// <summary>
        /// The empty body means starting a job changes nothing in this stub. Only patches on this
        /// method react. The game's tracker ends the current job and runs the new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartJob(Job newJob) { }
    }
}

namespace Verse.Sound
{
    public enum MaintenanceType { None, PerTick }

    public struct SoundInfo
    {
        public TargetInfo Target;
        public MaintenanceType Maintenance;
        public float volumeFactor;
        public static SoundInfo InMap(TargetInfo target, MaintenanceType maint = MaintenanceType.None) => new SoundInfo { Target = target, Maintenance = maint, volumeFactor = 1f };
    }

    public record PlayedSound(SoundDef Def, int Tick, TargetInfo Target, float Volume);

    public static class SoundStarter
    {
        public static readonly List<PlayedSound> played = new List<PlayedSound>();

        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info)
        {
            string clip = Path.Combine("Sounds", soundDef.clipPath + ".wav");
            if (!File.Exists(Path.Combine(soundDef.modContentPack?.RootDir ?? "", clip)))
            {
                Log.Error($"Sound {soundDef} has no clip at {clip}");
                return;
            }
            played.Add(new PlayedSound(soundDef, Find.TickManager.TicksGame, info.Target, info.volumeFactor));
            Log.Message($"[tick {Find.TickManager.TicksGame}] sound {soundDef} at {info.Target}, volume {info.volumeFactor:0.00}, {info.Maintenance}, clip {clip}");
        }
    }
}

namespace RimWorld
{
    public class DefOf : Attribute { }

    public class XenotypeDef : Def { }
    public class JoyKindDef : Def { }

    [DefOf]
    public static class XenotypeDefOf { public static XenotypeDef Baseliner; }

    [DefOf]
    public static class JoyKindDefOf { public static JoyKindDef Social; }

    public static class DefOfHelper
    {
        private static bool defOfsBound;

        public static void RebindAllDefOfs()
        {
            defOfsBound = true;
            foreach (Type type in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    MethodInfo lookup = typeof(DefDatabase<>).MakeGenericType(field.FieldType).GetMethod("GetNamedSilentFail");
                    field.SetValue(null, lookup.Invoke(null, new object[] { field.Name }));
                }
            }
        }

        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!defOfsBound) Log.Warning($"Tried to use an uninitialized DefOf of type {defOf.Name}.");
        }
    }

    public static class GenLocalDate
    {
        /// <summary>
        /// The map is ignored here, so the hour comes only from total game ticks: tick 50000 gives
        /// 50000 / 2500 = hour 20. The game shifts local hours by the map's longitude.
        /// </summary>
        public static int HourInteger(Map map) => Find.TickManager.TicksGame % 60000 / 2500;
    }
}
