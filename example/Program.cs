// Plays the host: BepInEx loads WakeBerry, the game loads a level with Mesa, a climber looks at a plant, climbers eat berries,
// then a level without Mesa. Optional arguments: the level's seed and the room's creation day (yyyy-MM-dd).
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using WakeBerry.Example;
using STATUS = CharacterAfflictions.STATUSTYPE;

// Both arguments are optional and positional. int.Parse throws on a seed that is not a number, and
// the day is parsed with the invariant culture, so yyyy-MM-dd reads the same on any machine.
var seed = args.Length > 0 ? int.Parse(args[0]) : 7;
var day = args.Length > 1 ? DateTime.Parse(args[1], CultureInfo.InvariantCulture) : new DateTime(2026, 12, 11);

Console.WriteLine("== BepInEx loads the plugin");
Host.Start();
Console.WriteLine($"Localized name: {LocalizedText.mainTable["NAME_WAKEBERRY"][0]}");

Console.WriteLine($"== The game loads Level_7: seed {seed}, room created {day:yyyy-MM-dd}");
// The map is built before the scene load, so anything that reacts to the load finds the segments
// in place.
var map = Host.BuildLevel(seed, day);
SceneManager.LoadScene("Level_7");
// Plants are gathered only after the load, from each segment's biome root, inactive objects
// included.
var plants = Host.Plants(map);
foreach (var placed in plants)
    Console.WriteLine($"Plant at {placed.transform.position} under {placed.transform.parent.parent.name}, fake item #{placed.fakeBerry.index}");

// With no plant placed, every step up to Level_8 is skipped.
if (plants.Count > 0)
{
    Console.WriteLine("== A drowsy climber looks at the first plant from 3 m");
    var plant = plants[0];
    // Start, Tick and LateUpdate are called directly, one at a time, so the output after each step
    // can be printed.
    plant.Start();
    var scout = Host.Climber("Scout", plant.orb.position + new Vector3(0, 0, -3));
    // Statuses prints only the statuses above zero, to three decimals, so this drowsiness shows
    // how each tick changes it.
    scout.refs.afflictions.AddStatus(STATUS.Drowsy, 0.5f);
    Host.Look(scout, plant.orb.position);
    for (var tick = 1; tick <= 3; tick++)
    {
        plant.Tick();
        Console.WriteLine($"Tick {tick}: {Host.Statuses(scout)}");
    }
    // Same line of sight, ten times farther, to compare one tick at range.
    scout.transform.position = plant.orb.position + new Vector3(0, 0, -30);
    Host.Look(scout, plant.orb.position);
    plant.Tick();
    Console.WriteLine($"From 30 m: {Host.Statuses(scout)}");
    plant.LateUpdate();
    Console.WriteLine($"Berry on the plant: animation speed {plant.anim.speed}, ambient particles {plant.ambientParticles.gameObject.activeSelf}");

    Console.WriteLine("== A friend feeds a picked berry to a passed-out climber");
    var berry = Host.Pick(plant);
    // Run again after picking, so the two printed lines show the plant with and without its berry.
    plant.LateUpdate();
    Console.WriteLine($"Berry picked: animation speed {plant.anim.speed}, ambient particles {plant.ambientParticles.gameObject.activeSelf}");
    var friend = Host.Climber("Friend", Vector3.zero);
    // The credits line prints this name, which a new PhotonView's owner lacks.
    friend.photonView.Owner.NickName = "Friend";
    var sleeper = Host.Climber("Sleeper", Vector3.zero);
    // The sleeper gets seven statuses, stuck thorns, a poison affliction, an attached bug and a
    // stuck cactus ball, so the After lines show what eating a fed berry removes.
    foreach (var (status, amount) in new[] { (STATUS.Poison, 0.3f), (STATUS.Thorns, 0.2f), (STATUS.Injury, 0.1f), (STATUS.Hunger, 0.05f), (STATUS.Weight, 0.85f), (STATUS.Curse, 0.2f), (STATUS.Drowsy, 0.1f) })
        sleeper.refs.afflictions.AddStatus(status, amount);
    sleeper.refs.afflictions.afflictionList.Add(new Peak.Afflictions.Affliction { type = STATUS.Poison });
    sleeper.refs.afflictions.physicalThorns.AddRange(new[] { new ThornOnMe { isThorn = true, stuck = true }, new ThornOnMe { isArrow = true, stuck = true } });
    Bugfix.AllAttachedBugs[new GameObject("Tick").AddComponent<Bugfix>()] = sleeper;
    var cactus = new GameObject("CactusBall").AddComponent<CactusBall>();
    cactus.stuckToCharacter = sleeper;
    StickyItemComponent.ALL_STUCK_ITEMS.Add(cactus);
    Console.WriteLine($"Before: passed out {sleeper.data.passedOut}, {Host.Statuses(sleeper)}");
    Host.Eat(berry, sleeper, friend);
    Console.WriteLine($"After: passed out {sleeper.data.passedOut}, {Host.Statuses(sleeper)}");
    // (bool)cactus uses Unity's object truth test, which is false once the cactus ball is
    // destroyed.
    Console.WriteLine($"Thorns stuck {sleeper.refs.afflictions.physicalThorns.Count(t => t.stuck)}, poison afflictions {sleeper.refs.afflictions.afflictionList.Count}, bugs {Bugfix.AllAttachedBugs.Count}, cactus ball there {(bool)cactus}");
    Console.WriteLine($"Credited: {string.Join(", ", GameUtils.instance.credits.Select(c => $"{c.credit} {c.amount} to {c.player}"))}");

    Console.WriteLine("== An awake climber eats a berry");
    var eater = Host.Climber("Eater", Vector3.zero);
    // plants[^1] is the last plant, the same as the first when only one was placed.
    Host.Eat(Host.Pick(plants[^1]), eater);
    Console.WriteLine($"Extra stamina {eater.extraStamina:F3}, {Host.Statuses(eater)}");
}

Console.WriteLine("== The game loads Level_8, without Mesa");
// Same seed and day, but Tropics replaces Mesa.
map = Host.BuildLevel(seed, day, withMesa: false);
SceneManager.LoadScene("Level_8");
Console.WriteLine($"Plants placed: {Host.Plants(map).Count}");
