// One test per job, then the rules; CVOMod is constructed once.
using CombatVoiceOverhaul;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;
using Xunit;

public class ModTests
{
    /// <summary>
    /// Loading in the static constructor runs the Harmony patching and DefOf binding a single time
    /// for every test.
    /// </summary>
    private static readonly Mod mod;
    private readonly Map map = new Map(new IntVec3(10, 1, 10));

    static ModTests()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root);
        // A fresh temporary folder keeps settings saved by tests out of the repository's Config
        // folder.
        LoadedModManager.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        mod = LoadedModManager.LoadMod(root, typeof(CVOMod).Assembly).Single();
    }

    public ModTests()
    {
        // xUnit builds a new instance per test, so this constructor resets the shared static state
        // before each one. That covers settings, Biotech, cooldowns, ambient timestamps, the husk
        // lookup flag, recorded sounds and maps left by earlier tests.
        CVOMod.settings.disableChatter = CVOMod.settings.maleOnly = false;
        CVOMod.settings.baselinerOnly = true;
        ModsConfig.BiotechActive = false;
        VoiceCooldownTracker.Reset();
        // Setting both timestamps far in the past lets a test's first ambient roll play without
        // waiting out the gap since the last one.
        foreach (string field in new[] { "lastDayAmbientTick", "lastNightAmbientTick" }) Traverse.Create(typeof(CVOMapComponent)).Field(field).SetValue(-999999);
        ForgetHusk();
        SoundStarter.played.Clear();
        // Each instance's Map adds itself to Find.Maps. Without this, DoSingleTick would also tick
        // components of earlier tests' maps.
        Find.Maps.RemoveAll(m => m != map);
    }

    private Pawn Spawn(Gender gender = Gender.Male)
    {
        var pawn = new Pawn { gender = gender };
        pawn.RaceProps.Humanlike = true;
        pawn.SpawnSetup(map, new IntVec3(1, 0, 1));
        return pawn;
    }

    // Seeds Rand so that its next Chance(chance) gives pass.
    private static void NextRoll(float chance, bool pass)
    {
        // Rand.Seed replaces the generator, so seeds 1, 2, 3 and so on are tried until the first
        // draw matches pass. Reseeding with the winning seed makes the next draw repeat it. The
        // loop never ends if pass can't happen, for example chance 0 with pass true.
        int seed = 0;
        do Rand.Seed = ++seed; while (Rand.Chance(chance) != pass);
        Rand.Seed = seed;
    }

    private static void TickTo(int tick)
    {
        // Setting the counter one tick early and ticking once lands TicksGame exactly on tick.
        // Every map component then gets one MapComponentTick at that tick.
        Find.TickManager.DebugSetTicksGame(tick - 1);
        Find.TickManager.DoSingleTick();
    }

    private static void ForgetHusk() => Traverse.Create(typeof(CVOHelper)).Field("huskHediffLookupDone").SetValue(false);

    private static string[] Played() => SoundStarter.played.Select(s => s.Def.defName).ToArray();

    [Fact]
    public void ModStart_LoadsSettingsAndAppliesAllThreePatches()
    {
        Assert.Same(mod.GetSettings<CVOSettings>(), CVOMod.settings);
        foreach (var method in new[] { AccessTools.Method(typeof(Pawn_JobTracker), "StartJob"), AccessTools.Method(typeof(DamageWorker_AddInjury), "Apply"), AccessTools.Method(typeof(Pawn), "Kill") })
        {
            Assert.Contains("modder.CombatVoiceOverhaul", Harmony.GetPatchInfo(method).Owners);
        }
    }

    [Fact]
    public void SettingsPage_ClickChangesLiveSetting_CloseSaves_MissingKeyLoadsDefault()
    {
        var window = new Dialog_ModSettings(mod);
        Assert.Equal("[x] Restrict voice sounds to baseliners", window.DoWindowContents()[2]);
        // Click queues the label, and CheckboxLabeled flips the matching setting while redrawing.
        // The returned rows already show the new state.
        Assert.Equal("[x] Apply only to male pawns", window.Click("Apply only to male pawns")[1]);
        Assert.True(CVOMod.settings.maleOnly);
        window.Close();
        Assert.True(LoadedModManager.ReadModSettings<CVOSettings>(mod.Content.PackageId, "CVOMod").maleOnly);

        // This file holds only maleOnly, so Look gives every other field its default.
        File.WriteAllText(Path.Combine(LoadedModManager.ConfigFolder, "Mod_old_CVOMod.xml"), "<SettingsBlock><maleOnly>True</maleOnly></SettingsBlock>");
        var old = LoadedModManager.ReadModSettings<CVOSettings>("old", "CVOMod");
        Assert.True(old.maleOnly && old.baselinerOnly && !old.disableChatter);
    }

    [Fact]
    public void CombatChatter_AfterAFailedRoll_ThenCooldown()
    {
        Pawn pawn = Spawn();
        pawn.mindState.enemyTarget = Spawn();
        // The roll at 120 fails and the roll at 240 plays. The roll at 720 passes but is held by
        // the cooldown, so one sound remains, at tick 240.
        NextRoll(0.15f, false);
        TickTo(120);
        NextRoll(0.15f, true);
        TickTo(240);
        NextRoll(0.15f, true);
        TickTo(720);
        var sound = Assert.Single(SoundStarter.played);
        Assert.Equal(("CVO_CombatChatter", 240, pawn), (sound.Def.defName, sound.Tick, sound.Target.Thing));
    }

    [Fact]
    public void Fleeing_PanicFleerCriesOut()
    {
        Spawn().MentalState = new MentalState_PanicFlee();
        NextRoll(0.04f, true);
        TickTo(120);
        Assert.Equal(new[] { "CVO_Fleeing" }, Played());
    }

    [Fact]
    public void Ambience_Hour20IsDay_Hour21Night_EachKept9000TicksApart()
    {
        // The hours are 50000 → 20, 52500 → 21, 59250 → 23, 61500 → 0 and 250 → 0. Every roll
        // passes, yet only four of the five ticks play.
        foreach (int tick in new[] { 50000, 52500, 59250, 61500, 250 })
        {
            NextRoll(0.25f, true);
            TickTo(tick);
        }
        Assert.Equal(new[] { "CVO_DayAmbient", "CVO_NightAmbient", "CVO_NightAmbient", "CVO_NightAmbient" }, Played());
    }

    [Fact]
    public void Recreation_OnlyForAJoyKindOtherThanSocial_IgnoringBaselinerSetting()
    {
        Pawn hussar = Spawn();
        hussar.genes = new Pawn_GeneTracker { Xenotype = new XenotypeDef() };
        ModsConfig.BiotechActive = true;
        // The three jobs have no joy kind, Social, and another joy kind. Only the last plays,
        // though the hussar is no baseliner and Biotech is on.
        foreach (var def in new[] { new JobDef(), new JobDef { joyKind = JoyKindDefOf.Social }, new JobDef { joyKind = new JoyKindDef() } })
        {
            NextRoll(0.25f, true);
            hussar.jobs.StartJob(new Job(def));
        }
        Assert.Equal(new[] { "CVO_Recreation" }, Played());
    }

    [Fact]
    public void Pain_OnlyForAWoundFromSomeoneElse()
    {
        Pawn pawn = Spawn(), raider = Spawn();
        var worker = new DamageWorker_AddInjury();
        // These are a hit with no instigator, a self-inflicted hit and a zero-damage hit. Only the
        // fourth call, by the raider, plays, at volume 0.42.
        worker.Apply(new DamageInfo(5f), pawn);
        worker.Apply(new DamageInfo(5f, pawn), pawn);
        worker.Apply(new DamageInfo(0f, raider), pawn);
        worker.Apply(new DamageInfo(5f, raider), pawn);
        var sound = Assert.Single(SoundStarter.played);
        Assert.Equal(("CVO_Pain", 0.42f, pawn), (sound.Def.defName, sound.Volume, sound.Target.Thing));
    }

    [Fact]
    public void Death_OfASpawnedPawnOnly()
    {
        // A pawn never spawned has no Map, so its death stays silent.
        Pawn pawn = Spawn(), unspawned = new Pawn();
        unspawned.RaceProps.Humanlike = true;
        unspawned.Kill(null);
        pawn.Kill(null);
        var sound = Assert.Single(SoundStarter.played);
        Assert.Equal(("CVO_Death", 0.55f, pawn), (sound.Def.defName, sound.Volume, sound.Target.Thing));
    }

    [Fact]
    public void Eligibility_HumanlikeMaleOnlyAndBaselinerOnly()
    {
        Pawn male = Spawn(), female = Spawn(Gender.Female), animal = Spawn(), hussar = Spawn();
        animal.RaceProps.Humanlike = false;
        hussar.genes = new Pawn_GeneTracker { Xenotype = new XenotypeDef() };
        female.genes = new Pawn_GeneTracker { Xenotype = XenotypeDefOf.Baseliner };
        // Non-humanlike pawns fail both checks. The xenotype check applies only when Biotech is
        // active. maleOnly rules out the female, even one who is a Baseliner.
        Assert.False(CVOHelper.IsEligible(animal) || CVOHelper.IsEligibleUniversal(animal));
        Assert.True(CVOHelper.IsEligible(hussar));
        ModsConfig.BiotechActive = true;
        Assert.False(CVOHelper.IsEligible(hussar));
        Assert.True(CVOHelper.IsEligible(male) && CVOHelper.IsEligible(female));
        CVOMod.settings.maleOnly = true;
        Assert.False(CVOHelper.IsEligible(female) || CVOHelper.IsEligibleUniversal(female));
        CVOMod.settings.baselinerOnly = false;
        Assert.True(CVOHelper.IsEligible(hussar));
    }

    [Fact]
    public void Husk_NeverSpeaks_AMissingDefMeansNobodyIsOne()
    {
        var huskDef = new HediffDef { defName = "STK_EmissionHusk" };
        Pawn pawn = Spawn();
        pawn.health.AddHediff(huskDef);
        // The husk def isn't registered yet, so the lookup finds nothing and the hediff doesn't
        // count. ForgetHusk after Add forces a fresh lookup.
        Assert.True(CVOHelper.IsEligible(pawn));
        DefDatabase<HediffDef>.Add(huskDef);
        ForgetHusk();
        Assert.False(CVOHelper.IsEligible(pawn) || CVOHelper.IsEligibleUniversal(pawn));
    }

    [Fact]
    public void Cooldown_EndsOnItsLastTick_RefusalRecordsNothing_PawnsAndCategoriesApart()
    {
        Pawn pawn = Spawn(), other = Spawn();
        bool At(int tick, Pawn p, VoiceCategory category)
        {
            Find.TickManager.DebugSetTicksGame(tick);
            return VoiceCooldownTracker.CanPlay(p, category, 90);
        }
        // Pain first plays at 1000. At 1089, 89 ticks later, the 90-tick cooldown still holds.
        // Other categories and other pawns are unaffected, 1090 plays again, and so does tick 500.
        Assert.True(At(1000, pawn, VoiceCategory.Pain));
        Assert.False(At(1089, pawn, VoiceCategory.Pain));
        Assert.True(At(1089, pawn, VoiceCategory.Death) && At(1089, other, VoiceCategory.Pain) && At(1090, pawn, VoiceCategory.Pain) && At(500, pawn, VoiceCategory.Pain));
    }

    [Fact]
    public void DisableChatter_SilencesEveryPath_AndTheScanSkipsDownedAndDead()
    {
        Pawn downed = Spawn(), dead = Spawn(), pawn = Spawn();
        downed.Downed = dead.Dead = true;
        downed.mindState.enemyTarget = dead.mindState.enemyTarget = pawn;
        NextRoll(0.15f, true);
        // The only pawns with an enemy target are downed or dead, so this passing roll plays
        // nothing. Each later roll is meant for a path silenced by disableChatter.
        TickTo(120);
        CVOMod.settings.disableChatter = true;
        pawn.mindState.enemyTarget = downed;
        NextRoll(0.15f, true);
        TickTo(240);
        NextRoll(0.25f, true);
        TickTo(250);
        NextRoll(0.25f, true);
        pawn.jobs.StartJob(new Job(new JobDef { joyKind = new JoyKindDef() }));
        new DamageWorker_AddInjury().Apply(new DamageInfo(5f, downed), pawn);
        pawn.Kill(null);
        Assert.Empty(SoundStarter.played);
    }

    [Fact]
    public void SoundDefs_AllSevenBoundByFieldName_AndTryPlaySkipsAMissingDefOrMap()
    {
        var fields = typeof(CVOSoundDefOf).GetFields();
        Assert.Equal(7, fields.Length);
        // Each of the seven public static fields must hold a SoundDef whose defName equals the
        // field's name.
        Assert.All(fields, f => Assert.Equal(f.Name, ((SoundDef)f.GetValue(null))?.defName));
        // Neither a null def nor a pawn with no map should record a sound.
        CVOHelper.TryPlay(null, Spawn());
        CVOHelper.TryPlay(CVOSoundDefOf.CVO_Pain, new Pawn());
        Assert.Empty(SoundStarter.played);
    }
}
