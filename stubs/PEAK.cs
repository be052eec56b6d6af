// Stand-in for the game PEAK's own classes (Assembly-CSharp): what the plugin calls, doing the game's work in plain form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance;
        protected virtual void Awake() => Instance = (T)this;
    }

    public static class ObjectExtensions
    {
        public static bool UnityObjectExists<T>(this T obj) where T : UnityEngine.Object => obj;
    }
}

namespace pworld.Scripts.Extensions
{
    public static class ListExtensions
    {
        public static T Deque<T>(this List<T> list)
        {
            var first = list[0];
            list.RemoveAt(0);
            return first;
        }

        public static T Pop<T>(this List<T> list)
        {
            var last = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return last;
        }
    }
}

namespace Peak.Afflictions
{
    public class Affliction
    {
        public CharacterAfflictions.STATUSTYPE type;
    }
}

public class Biome
{
    public enum BiomeType { Shore, Tropics, Alpine, Mesa, Volcano }
}

[Serializable]
public class MapSegment
{
    public Biome.BiomeType _biome;
    public GameObject segmentParent;
    public Biome.BiomeType biome => _biome;
}

public class MapHandler : Singleton<MapHandler>
{
    public MapSegment[] segments = new MapSegment[0];
    public bool BiomeIsPresent(Biome.BiomeType biome) => segments.Any(s => s.biome == biome);
}

public class LevelGeneration : MonoBehaviour
{
    public int seed;
}

public class SingleItemSpawner : MonoBehaviour
{
    public GameObject prefab;
}

public class Dynamite : MonoBehaviour { }

public class FakeItem : MonoBehaviour
{
    public int index;
    public Item realItemPrefab;
}

public class FakeItemManager : Singleton<FakeItemManager>
{
    public List<FakeItem> allFakeItems = new List<FakeItem>();

    // The first slot whose fake item is gone, or the count when none is free.
    public int GetAvailableIndex()
    {
        var free = allFakeItems.FindIndex(f => !f);
        return free < 0 ? allFakeItems.Count : free;
    }
}

public class Item : MonoBehaviour
{
    public Character holderCharacter;
    public Character feeder;

    public bool TryGetFeeder(out Character feedingCharacter)
    {
        feedingCharacter = feeder && feeder != holderCharacter ? feeder : null;
        return feedingCharacter;
    }

    // The host calls it when the holder eats the item.
    public void Consume()
    {
        foreach (var action in GetComponents<ItemAction>().Where(a => a.OnConsumed)) action.RunAction();
    }
}

public class ItemAction : MonoBehaviour
{
    public bool OnConsumed;
    public Item item => GetComponent<Item>();
    public Character character => item.holderCharacter;
    public virtual void RunAction() { }
}

public class Action_RestoreHunger : ItemAction
{
    public float restorationAmount;
}

public class ItemOptimizer : MonoBehaviour
{
    public Item item;
}

public class PhotonCleanupHelper : MonoBehaviour { }

// The game's berry plant; when added it makes the parts of one: the orb, its particles, an animator and the fake berry.
public class OrbThatMakesYouSleepy : MonoBehaviour
{
    public Transform orb;
    public float maxDistance, minDrowsyPerSecond, maxDrowsyPerSecond, minDrowsyPerTick, maxDrowsyPerTick;
    public ParticleSystem particle, ambientParticles;
    public Animator anim;
    public float animSpeed = 1f;
    public FakeItem fakeBerry;

    private void Awake()
    {
        orb = Part("Orb").transform;
        particle = Part("Particles").AddComponent<ParticleSystem>();
        ambientParticles = Part("AmbientParticles").AddComponent<ParticleSystem>();
        anim = gameObject.AddComponent<Animator>();
        fakeBerry = Part("Berry").AddComponent<FakeItem>();
    }

    private GameObject Part(string partName)
    {
        var part = new GameObject(partName);
        part.transform.parent = transform;
        return part;
    }
}

public class Character : MonoBehaviourPun
{
    public static Character localCharacter;
    public string characterName = "";
    public readonly CharacterRefs refs = new CharacterRefs();
    public readonly CharacterData data;
    public float extraStamina;

    public Character() => data = new CharacterData(refs.afflictions);

    public Vector3 Center => transform.position;
    public void AddExtraStamina(float add) => extraStamina += add;
    public void DropCarriedCharacter(bool tumble) => data.carriedPlayer = null;
}

public class CharacterRefs
{
    public readonly CharacterAfflictions afflictions = new CharacterAfflictions();
    public readonly CharacterItems items;
    public CharacterRefs() => items = new CharacterItems(afflictions);
}

public class CharacterData
{
    private readonly CharacterAfflictions afflictions;
    public Character carriedPlayer;

    public CharacterData(CharacterAfflictions afflictions) => this.afflictions = afflictions;

    public bool IsCarryingCharacter => carriedPlayer;
    public bool passedOut => afflictions.shouldPassOut;
    public bool fullyPassedOut => passedOut;
    public bool fullyConscious => !passedOut;
}

public class CharacterItems
{
    private readonly CharacterAfflictions afflictions;
    public CharacterItems(CharacterAfflictions afflictions) => this.afflictions = afflictions;

    // The Weight status stands for all the climber carries: dropping everything takes it away.
    public void DropAllItems(bool includeBackpack) => afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Weight, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Weight));
}

public class CharacterAfflictions
{
    public enum STATUSTYPE { Injury, Hunger, Poison, Curse, Drowsy, Weight, Hot, Thorns }

    public readonly float[] currentStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    public readonly List<Affliction> afflictionList = new List<Affliction>();
    public readonly List<ThornOnMe> physicalThorns = new List<ThornOnMe>();

    public float statusSum => currentStatuses.Sum();
    // Passed out once the statuses fill a whole bar.
    public bool shouldPassOut => statusSum >= 1f;

    public float GetCurrentStatus(STATUSTYPE type) => currentStatuses[(int)type];

    // Each status is kept between 0 and a full bar.
    public void AddStatus(STATUSTYPE type, float amount, bool fromRPC = false) =>
        currentStatuses[(int)type] = Mathf.Clamp(currentStatuses[(int)type] + amount, 0, 1);

    public void SubtractStatus(STATUSTYPE type, float amount) => AddStatus(type, -amount);
    public void ClearPoisonAfflictions() => afflictionList.RemoveAll(a => a.type == STATUSTYPE.Poison);
    public void RemoveThorn(ThornOnMe thorn) => thorn.stuck = false;
}

// A fixed thorn slot on the body: removing pops it out, the slot stays.
public class ThornOnMe
{
    public bool isArrow, isThorn, stuck;
    public override string ToString() => isArrow ? "arrow" : "thorn";
}

public class StickyItemComponent : MonoBehaviourPun
{
    public static readonly List<StickyItemComponent> ALL_STUCK_ITEMS = new List<StickyItemComponent>();
    public Character stuckToCharacter;
}

public class CactusBall : StickyItemComponent { }

public class Bugfix : MonoBehaviour
{
    public static readonly Dictionary<Bugfix, Character> AllAttachedBugs = new Dictionary<Bugfix, Character>();
    public void Interact(Character interactor) => AllAttachedBugs.Remove(this);
}

public class GameUtils : MonoBehaviour
{
    public static GameUtils instance;
    private void Awake() => instance = this;
    // What each player was credited with.
    public readonly List<(string credit, int amount, Player player)> credits = new List<(string, int, Player)>();

    public void IncrementFriendPoisonHealing(int amount, Player player) => credits.Add(("FriendPoisonHealing", amount, player));
    public void IncrementFriendHealing(int amount, Player player) => credits.Add(("FriendHealing", amount, player));
    public void ThrowEmergencyPreparednessAchievement(Player player) => credits.Add(("EmergencyPreparedness", 1, player));
}

public enum STEAMSTATTYPE { CharactersHealedFromPoison }

public class AchievementManager : Singleton<AchievementManager>
{
    public readonly Dictionary<STEAMSTATTYPE, int> steamStats = new Dictionary<STEAMSTATTYPE, int>();

    public void IncrementSteamStat(STEAMSTATTYPE stat, int amount)
    {
        steamStats.TryGetValue(stat, out var total);
        steamStats[stat] = total + amount;
    }
}

public static class RunSettings
{
    public enum SETTINGTYPE { Friendliness }

    // The host sets a run's values here; Friendliness is 1 unless set.
    public static readonly Dictionary<SETTINGTYPE, int> values = new Dictionary<SETTINGTYPE, int>();
    public static int GetValue(SETTINGTYPE setting) => values.TryGetValue(setting, out var value) ? value : 1;
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    public Camera cam;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
}

public static class LocalizedText
{
    public static readonly Dictionary<string, List<string>> mainTable = new Dictionary<string, List<string>>();
}

public static class CSVReader
{
    // Splits at commas outside quotes; with unquote, quotes go and a doubled quote stands for one.
    public static string[] SplitCsvLine(string line, bool unquote)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == ',' && !quoted)
            {
                fields.Add(field.ToString());
                field.Clear();
                continue;
            }
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
            {
                field.Append(unquote ? "\"" : "\"\"");
                i++;
                continue;
            }
            if (c == '"') quoted = !quoted;
            if (c != '"' || !unquote) field.Append(c);
        }
        fields.Add(field.ToString());
        return fields.ToArray();
    }
}
