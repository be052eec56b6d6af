// The host's part, as the game would play it: BepInEx starts the plugin, the game builds a level, climbers and a camera.
using BepInEx.Bootstrap;
using Photon.Pun;
using UnityEngine;
using WakeBerry.Behaviours;
using Object = UnityEngine.Object;

namespace WakeBerry.Example;

public static class Host
{
    public static Plugin Start()
    {
        new GameObject("GameUtils").AddComponent<GameUtils>();
        new GameObject("AchievementManager").AddComponent<AchievementManager>();
        new GameObject("MainCamera").AddComponent<Camera>().gameObject.AddComponent<MainCamera>();
        return Chainloader.LoadPlugin<Plugin>();
    }

    // A room created on that day, and a level: a segment (Mesa, unless told otherwise) whose spawners hold dynamite,
    // every tenth inside a mineshaft and every seventh another item, and an Alpine segment with dynamite.
    public static MapHandler BuildLevel(int seed, DateTime roomCreated, int spawners = 100, bool withMesa = true)
    {
        PhotonNetwork.CurrentRoom.CustomProperties[Plugin.CreationTimeKey] = roomCreated.Ticks;
        var fakeItems = new GameObject("FakeItemManager").AddComponent<FakeItemManager>();
        fakeItems.allFakeItems.AddRange(new[] { new GameObject("Bush").AddComponent<FakeItem>(), null });
        var map = new GameObject("Map");
        map.AddComponent<LevelGeneration>().seed = seed;
        var handler = map.AddComponent<MapHandler>();
        handler.segments = new[] { Segment(withMesa ? Biome.BiomeType.Mesa : Biome.BiomeType.Tropics, 0, spawners), Segment(Biome.BiomeType.Alpine, 1000, spawners) };
        return handler;
    }

    private static MapSegment Segment(Biome.BiomeType biome, float x, int spawners)
    {
        var root = Child(null, biome.ToString());
        var dynamite = new GameObject("Dynamite").AddComponent<Dynamite>().gameObject;
        var rope = new GameObject("Rope").AddComponent<Item>().gameObject;
        var cliffs = Child(Child(root, "cliffs"), "props");
        var mineshaft = Child(Child(root, "mineshaft"), "props");
        for (var i = 0; i < spawners; i++)
        {
            var spawner = Child(i % 10 == 9 ? mineshaft : cliffs, $"Spawner{i}").gameObject.AddComponent<SingleItemSpawner>();
            spawner.prefab = i % 7 == 6 ? rope : dynamite;
            spawner.transform.position = new Vector3(x + i % 10 * 4, 0, i / 10 * 4);
        }
        return new MapSegment { _biome = biome, segmentParent = Child(Child(root, "Segment"), "segmentParent").gameObject };
    }

    private static Transform Child(Transform parent, string name)
    {
        var child = new GameObject(name).transform;
        child.parent = parent;
        return child;
    }

    public static List<OrbThatMakesYouAwake> Plants(MapHandler map) =>
        map.segments.SelectMany(s => s.segmentParent.transform.parent.parent.GetComponentsInChildren<OrbThatMakesYouAwake>(true)).ToList();

    public static Character Climber(string name, Vector3 at)
    {
        var climber = new GameObject(name).AddComponent<Character>();
        climber.characterName = name;
        climber.transform.position = at;
        return climber;
    }

    // The local climber's camera, at its eyes, looking at the target.
    public static void Look(Character climber, Vector3 target)
    {
        Character.localCharacter = climber;
        MainCamera.instance.transform.SetPositionAndRotation(climber.Center, Quaternion.LookRotation(target - climber.Center));
    }

    // A berry picked from the plant, as the game does: the fake one goes and a real one is made.
    public static Item Pick(OrbThatMakesYouAwake plant)
    {
        plant.fakeBerry.gameObject.SetActive(false);
        return Object.Instantiate(plant.fakeBerry.realItemPrefab.gameObject, null, true).GetComponent<Item>();
    }

    public static void Eat(Item berry, Character eater, Character feeder = null)
    {
        berry.holderCharacter = eater;
        berry.feeder = feeder;
        berry.Consume();
    }

    public static string Statuses(Character climber) =>
        string.Join(" ", Enum.GetValues<CharacterAfflictions.STATUSTYPE>().Where(s => climber.refs.afflictions.GetCurrentStatus(s) > 0)
            .Select(s => $"{s}={climber.refs.afflictions.GetCurrentStatus(s):F3}"));
}
