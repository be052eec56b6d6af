/*
 * Exercises the WakeBerry mod against a hosted game: plugin loading and localization, level
 * building that swaps spawners for plants, eating a berry to wake or boost a climber, and the
 * plant's warming of nearby climbers. The static constructor sends console output into one shared
 * writer and starts the host once. Each test reads only the slice of log written during its own
 * action, through LogOf. Plants come from the plugin's spawn prefab and climbers from Host, and
 * the tests call Pick, Eat, Tick and the Unity callbacks directly. All of this touches global game
 * state, so the tests run one at a time.
 */
using BepInEx.Bootstrap;
using PEAKLib.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using WakeBerry.Behaviours;
using WakeBerry.Example;
using Xunit;
using Object = UnityEngine.Object;
using STATUS = CharacterAfflictions.STATUSTYPE;

// The tests share the game's static state: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WakeBerry.Tests;

public class WakeBerryTests
{
    /// <summary>
    /// Gathers all console output for the process and is never cleared, so readers take suffixes by
    /// length rather than the whole text.
    /// </summary>
    private static readonly StringWriter Log = new();
    /// <summary>
    /// Fixed day passed to level building, so placement varies only with the level and this value.
    /// </summary>
    private static readonly DateTime Day = new(2026, 12, 11);

    /// <summary>
    /// Runs once before any test; the redirect comes before Host.Start so output from start-up also
    /// lands in Log.
    /// </summary>
    static WakeBerryTests()
    {
        Console.SetOut(Log);
        Host.Start();
    }

    /// <summary>
    /// Records the log length, runs the action, then slices from that length; if Log held 120
    /// characters and run wrote 30, the result is characters 120 to 149.
    /// </summary>
    private static string LogOf(Action run)
    {
        var from = Log.ToString().Length;
        run();
        return Log.ToString()[from..];
    }

    /// <summary>
    /// Spawns a copy of the plugin's plant prefab at a world position and returns its awake orb for
    /// picking, ticking or inspection.
    /// </summary>
    private static OrbThatMakesYouAwake Plant(Vector3 at)
    {
        var plant = Object.Instantiate(Plugin.WakeBerrySpawnPrefab, null, true);
        plant.transform.position = at;
        return plant.GetComponent<OrbThatMakesYouAwake>();
    }

    /// <summary>
    /// Creates a climber at the origin and applies each status and amount pair in order; with no
    /// pairs nothing is added.
    /// </summary>
    private static Character Climber(params (STATUS status, float amount)[] statuses)
    {
        var climber = Host.Climber("Climber", Vector3.zero);
        foreach (var (status, amount) in statuses) climber.refs.afflictions.AddStatus(status, amount);
        return climber;
    }

    private static float Status(Character climber, STATUS status) => climber.refs.afflictions.GetCurrentStatus(status);

    [Fact]
    public void LoadingMakesTheBerryAndItsPlant()
    {
        // Checks the prefab carries the awake orb in place of the sleepy one, with its distance,
        // heat range and animation speed, and that the berry it fakes is a registered item whose
        // wake-up action fires on consumption.
        Assert.Equal("Wakeberry", LocalizedText.mainTable["NAME_WAKEBERRY"][0]);
        Assert.Null(Plugin.WakeBerrySpawnPrefab.GetComponent<OrbThatMakesYouSleepy>());
        var orb = Plugin.WakeBerrySpawnPrefab.GetComponent<OrbThatMakesYouAwake>();
        Assert.Equal((8f, 0.001f, 0.02f, 0.5f), (orb.maxDistance, orb.minHotPerTick, orb.maxHotPerTick, orb.animSpeed));
        Assert.True(orb.orb && orb.particle && orb.ambientParticles && orb.anim);
        var wakeUp = orb.fakeBerry.realItemPrefab.GetComponent<Action_WakeUp>();
        Assert.True(wakeUp.OnConsumed);
        Assert.Equal(0.175f, wakeUp.m_extraStamAmountIfAwake, 5);
        Assert.Contains(orb.fakeBerry.realItemPrefab, ModDefinition.RegisteredItems);
    }

    [Fact]
    public void ALocalizationLineWithoutEndlineIsReportedAndLoadingGoesOn()
    {
        // Appends a row to the CSV beside the test binaries; the finally block restores the old
        // text so later loads see the unchanged file.
        var csv = Path.Join(AppContext.BaseDirectory, "WakeberryLocalizedText.csv");
        var text = File.ReadAllText(csv);
        File.AppendAllText(csv, "NAME_BROKEN,Broken\n");
        try
        {
            // Loading a second plugin instance re-reads the file, and it is destroyed at once. The
            // log must hold both the error and the loaded message, so one bad row does not stop
            // loading.
            var log = LogOf(() => Object.Destroy(Chainloader.LoadPlugin<Plugin>()));
            Assert.Contains("[Error:WakeBerry] Invalid localization at line 3", log);
            Assert.Contains("Wakeberry is loaded!", log);
        }
        finally
        {
            File.WriteAllText(csv, text);
        }
    }

    [Fact]
    public void AMesaLevelGetsAtMostFivePlantsFarApartInPlaceOfOpenDynamite()
    {
        var map = Host.BuildLevel(3, Day, 400);
        SceneManager.LoadScene("Level_3");
        var plants = Host.Plants(map);
        Assert.Equal(5, plants.Count);
        Assert.All(plants, p => Assert.Equal("Mesa/cliffs", $"{p.transform.parent.parent.parent.name}/{p.transform.parent.parent.name}"));
        // Every pair of distinct plants is at least 10 units apart.
        Assert.All(plants, p => Assert.All(plants.Where(o => o != p), o => Assert.True(Vector3.Distance(p.transform.position, o.transform.position) >= 10)));
        var spawners = map.segments.Select(s => s.segmentParent.transform.parent.parent.GetComponentsInChildren<SingleItemSpawner>(true)).ToList();
        Assert.Equal(395, spawners[0].Length);
        Assert.Equal(57, spawners[0].Count(s => !s.prefab.TryGetComponent<Dynamite>(out _)));
        // The first segment keeps 395 spawners, five fewer than the 400 built, one for each plant,
        // while the second keeps all 400.
        Assert.Equal(400, spawners[1].Length);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, plants.Select(p => p.fakeBerry.index).Order());
        Assert.All(plants, p => Assert.Same(p.fakeBerry, FakeItemManager.Instance.allFakeItems[p.fakeBerry.index]));
    }

    [Fact]
    public void TheSameSeedAndDayPlaceTheSamePlants()
    {
        // Positions are joined into one string so that two builds compare exactly.
        string Placed()
        {
            var map = Host.BuildLevel(11, Day);
            SceneManager.LoadScene("Level_11");
            return string.Join(" ", Host.Plants(map).Select(p => p.transform.position));
        }
        var first = Placed();
        // Guards against two runs agreeing only because both placed nothing.
        Assert.NotEmpty(first);
        Assert.Equal(first, Placed());
    }

    [Fact]
    public void NoPlantsWithoutMesaOrOutsideALevel()
    {
        var map = Host.BuildLevel(3, Day, withMesa: false);
        // Without Mesa the load logs the reason and places nothing; with Mesa, loading a scene
        // that is not a level also places nothing.
        Assert.Contains("Mesa was not active this map", LogOf(() => SceneManager.LoadScene("Level_3")));
        Assert.Empty(Host.Plants(map));
        map = Host.BuildLevel(3, Day);
        SceneManager.LoadScene("Airport");
        Assert.Empty(Host.Plants(map));
    }

    [Fact]
    public void APassedOutClimberIsWokenLargestStatusFirstKeepingCurseAndDroppingWeightLast()
    {
        // Poison 0.3 is removed before thorns 0.2, weight goes last though it is largest, and
        // curse stays.
        var sleeper = Climber((STATUS.Poison, 0.3f), (STATUS.Thorns, 0.2f), (STATUS.Weight, 0.85f), (STATUS.Curse, 0.2f));
        var other = Climber();
        // One cactus is stuck to each climber, so the test can show that only the sleeper's is
        // destroyed.
        var cactus = new[] { sleeper, other }.Select(c => new GameObject("CactusBall").AddComponent<CactusBall>()).ToList();
        cactus[0].stuckToCharacter = sleeper;
        cactus[1].stuckToCharacter = other;
        StickyItemComponent.ALL_STUCK_ITEMS.AddRange(cactus);
        Bugfix.AllAttachedBugs[new GameObject("Tick").AddComponent<Bugfix>()] = sleeper;
        // The stat may be absent before any healing, hence the default of zero.
        var healed = AchievementManager.Instance.steamStats.GetValueOrDefault(STEAMSTATTYPE.CharactersHealedFromPoison);

        var log = LogOf(() => Host.Eat(Host.Pick(Plant(Vector3.zero)), sleeper));

        Assert.False(sleeper.data.passedOut);
        Assert.Equal("Curse=0.200", Host.Statuses(sleeper));
        // Position of each line in the captured log; if sorting leaves the list unchanged they
        // came in this order, and no -1 means each was written.
        var order = new[] { "Biggest status: Poison", "Biggest status: Thorns", "Weight is the biggest" }.Select(line => log.IndexOf(line)).ToList();
        Assert.Equal(order.Order(), order);
        Assert.DoesNotContain(-1, order);
        Assert.False(cactus[0]);
        Assert.True(cactus[1]);
        Assert.DoesNotContain(sleeper, Bugfix.AllAttachedBugs.Values);
        // 0.3 poison healed counts as 30, the amount times 100.
        Assert.Equal(healed + 30, AchievementManager.Instance.steamStats[STEAMSTATTYPE.CharactersHealedFromPoison]);
    }

    [Fact]
    public void AFriendsFeedingCreditsTheFriend()
    {
        var friend = Climber();
        GameUtils.instance.credits.Clear();
        // Credits go to the friend's owner in order: 60 from poison 0.6, 50 from hunger 0.5, then
        // one preparedness credit; curse earns none.
        Host.Eat(Host.Pick(Plant(Vector3.zero)), Climber((STATUS.Poison, 0.6f), (STATUS.Hunger, 0.5f), (STATUS.Curse, 0.5f)), friend);
        Assert.Equal(new[] { ("FriendPoisonHealing", 60, friend.photonView.Owner), ("FriendHealing", 50, friend.photonView.Owner), ("EmergencyPreparedness", 1, friend.photonView.Owner) },
            GameUtils.instance.credits);
    }

    [Fact]
    public void OnlyCurseLeftEndsInAWarning()
    {
        var cursed = Climber((STATUS.Curse, 1f));
        // With only curse present, nothing is removed and a warning is logged.
        Assert.Contains("No largest status effect were found", LogOf(() => Host.Eat(Host.Pick(Plant(Vector3.zero)), cursed)));
        Assert.Equal(1f, Status(cursed, STATUS.Curse));
    }

    [Fact]
    public void AnAwakeEaterGetsStaminaAndHotButOneAboutToPassOutDoesNot()
    {
        var eater = Climber((STATUS.Drowsy, 0.3f));
        Host.Eat(Host.Pick(Plant(Vector3.zero)), eater);
        // An awake drowsy eater gains the 0.175 extra stamina set on the action, plus full Hot,
        // and loses its drowsiness.
        Assert.Equal((0.175f, 1f, 0f), (eater.extraStamina, Status(eater, STATUS.Hot), Status(eater, STATUS.Drowsy)));
        // Hunger 0.92 counts as about to pass out, so no stamina or heat is given.
        var nearlyOut = Climber((STATUS.Hunger, 0.92f));
        Host.Eat(Host.Pick(Plant(Vector3.zero)), nearlyOut);
        Assert.Equal((0f, 0f), (nearlyOut.extraStamina, Status(nearlyOut, STATUS.Hot)));
    }

    [Fact]
    public void APlantWarmsAndWakesTheClimberLookingAtItFromNearby()
    {
        float Warmth(float distance, bool facing = true, int friendliness = 1)
        {
            // Places a plant 50 units along z and a drowsy climber some distance in front of it,
            // aims the gaze at the orb or straight away from it, then ticks once under the given
            // friendliness.
            var plant = Plant(new Vector3(0, 0, 50));
            var climber = Host.Climber("Looker", plant.orb.position + new Vector3(0, 0, -distance));
            climber.refs.afflictions.AddStatus(STATUS.Drowsy, 0.5f);
            Host.Look(climber, facing ? plant.orb.position : climber.Center * 2 - plant.orb.position);
            RunSettings.values[RunSettings.SETTINGTYPE.Friendliness] = friendliness;
            plant.Tick();
            // Cleared so later tests run with default settings.
            RunSettings.values.Clear();
            // Each unit of heat added removes one unit of drowsiness.
            Assert.Equal(0.5f - Status(climber, STATUS.Hot), Status(climber, STATUS.Drowsy), 5);
            return Status(climber, STATUS.Hot);
        }
        // Warmth falls with distance and is zero at 20, beyond the 8 unit maxDistance, when facing
        // away, or with friendliness 0.
        Assert.True(Warmth(2) > Warmth(5));
        Assert.True(Warmth(5) > 0);
        Assert.Equal(0, Warmth(20));
        Assert.Equal(0, Warmth(3, facing: false));
        Assert.Equal(0, Warmth(3, friendliness: 0));

        var picked = Plant(Vector3.zero);
        picked.Start();
        picked.LateUpdate();
        // An unpicked plant animates at animSpeed 0.5 with ambient particles on; after picking,
        // LateUpdate stops the animation and hides the particles.
        Assert.Equal((0.5f, true), (picked.anim.speed, picked.ambientParticles.gameObject.activeSelf));
        Host.Pick(picked);
        picked.LateUpdate();
        Assert.Equal((0f, false), (picked.anim.speed, picked.ambientParticles.gameObject.activeSelf));
    }
}
