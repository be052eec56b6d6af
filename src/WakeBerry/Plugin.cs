/*
 * Registers the plugin and loads localized text from a CSV next to the plugin assembly. It also
 * loads an asset bundle whose callback builds the Wakeberry item and plant prefabs. When a level
 * scene loads with a Mesa biome, GenerateSeedStates derives per-biome random states from the level
 * seed plus a day-based cycle count. Those states then pick dynamite spawners in each Mesa segment
 * to replace with plants. WakeBerrySpawnPrefab is null until LoadWakeberry runs, and OnSceneLoaded
 * instantiates it. BiomeSeeds is static and carries random state from one Mesa segment to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using Peak;
using Peak.Afflictions;
using PEAKLib.Core;
using PEAKLib.Core.Extensions;
using Photon.Pun;
using Photon.Realtime;
using pworld.Scripts.Extensions;
using UnityEngine;
using WakeBerry.Behaviours;
using Zorro.Core;
using Random = UnityEngine.Random;

namespace WakeBerry
{
    [BepInPlugin(Id, "WakeBerry", "1.0.0")]
    [BepInDependency("com.github.PEAKModding.PEAKLib.Core")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Id = "com.github.BrivoZa.WakeBerry";

        /// <summary>
        /// Assigned first in Awake; the behaviours log through it.
        /// </summary>
        internal static ManualLogSource Log { get; private set; } = null!;

        public static GameObject WakeBerrySpawnPrefab { get; private set; } = null!;

        // WAKEBERRY SPAWN CHANCE
        private const float WAKEBERRY_SPAWN_CHANCE = 0.05f;

        // CYCLE CHECKS
        public const string CreationTimeKey = "RoomCreationTime";
        /// <summary>
        /// Length of one cycle. GenerateSeedStates adds the number of whole cycles elapsed to the
        /// level seed.
        /// </summary>
        private static readonly TimeSpan CycleLength = new TimeSpan(208,0,0,0);
        private static readonly DateTime ConsoleUpdateReleaseDay = new DateTime(2026, 10, 22).Date;

        // Copied from SingleItemSpawner
        private static readonly Dictionary<Biome.BiomeType, Random.State> BiomeSeeds = new Dictionary<Biome.BiomeType, Random.State>();

        // WAKEBERRY LIMIT PER ROUND
        private const int MAX_WAKEBERRY_NB = 5;
        /// <summary>
        /// Days subtracted from ConsoleUpdateReleaseDay to get the day the cycle count starts from.
        /// </summary>
        private static readonly int FirstConsoleUpdateReleaseLevel = 79;
        
        private void Awake()
        {
            Log = Logger;
            
            AddLocalizedTextCsv();
            
            // LoadWakeberry runs as the bundle's callback and builds both prefabs.
            BundleLoader.LoadBundleWithName(this, "wakeberry.peakbundle", LoadWakeberry);
            
            Log.LogInfo($"Plugin {Name} is loaded!");
        }

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            // Only level scenes are handled; the Mesa check below decides whether anything spawns.
            if (scene.name.StartsWith("Level_") || scene.name.Equals("WilIsland"))
            {
                if (Singleton<MapHandler>.Instance && Singleton<MapHandler>.Instance.BiomeIsPresent( Biome.BiomeType.Mesa ) 
                    && Singleton<MapHandler>.Instance.gameObject.TryGetComponent(out LevelGeneration gens))
                {
                    // OH SHIT MESAS!!!
                    Log.LogInfo("GENERATING WAKEBERRY SEEDS!!!");
                    // The same level seed and creation day give the same per-biome states, so
                    // placements repeat for the same inputs.
                    GenerateSeedStates(gens);
                    // The global random state is saved and restored after the loop, so the game's
                    // own random sequence is not disturbed.
                    var randomState = Random.state;
                    foreach (var segment in Singleton<MapHandler>.Instance.segments)
                    {
                        if (segment.biome == Biome.BiomeType.Mesa)
                        {
                            // Each Mesa segment continues from the state the previous Mesa segment
                            // left, because the state is written back after its spawner loop.
                            Random.state = BiomeSeeds[segment._biome];
                            // WE STEAL ALL MESA DYNAMITES
                            var segmentParentTransform = segment.segmentParent.transform.parent.parent;
                            var wakeBerriesPos = new List<Vector3>();
                            // true includes spawners on inactive objects.
                            var singleItemSpawners = segmentParentTransform.GetComponentsInChildren<SingleItemSpawner>(true);
                            var placedBerries = 0;
                            foreach (SingleItemSpawner mesaDynamite in singleItemSpawners)
                            {
                                // Because && short-circuits, IsLucky draws a random value only for
                                // dynamite spawners that pass both checks. This ties the draw
                                // sequence to eligible spawners alone.
                                bool isDynamiteAndFarEnough = mesaDynamite.prefab.gameObject.TryGetComponent<Dynamite>(out _)
                                   && IsFarEnoughFromOthers(mesaDynamite.transform, wakeBerriesPos) 
                                   && IsEligible(mesaDynamite.transform);
                                if (isDynamiteAndFarEnough && IsLucky(WAKEBERRY_SPAWN_CHANCE))
                                {
                                    var dynamiteTransform = mesaDynamite.transform;
                                    Log.LogDebug($"Placing a Wakeberry Plant @ {dynamiteTransform.position}");
                                    
                                    var parent = dynamiteTransform.parent;
                                    // Parented under the dynamite's parent while keeping its world
                                    // pose, then moved onto the dynamite's exact position and
                                    // rotation before the spawner is destroyed.
                                    GameObject newWakeBerry = Instantiate(WakeBerrySpawnPrefab, parent, true);
                                    newWakeBerry.transform.SetPositionAndRotation(dynamiteTransform.position,dynamiteTransform.rotation);
                                    Destroy(mesaDynamite.gameObject);
                                    
                                    // Setup Fake Item
                                    int fakeIndex = FakeItemManager.Instance.GetAvailableIndex();
                                    var awake = newWakeBerry.GetComponent<OrbThatMakesYouAwake>();
                                    if (fakeIndex >= FakeItemManager.Instance.allFakeItems.Count)
                                    {
                                        fakeIndex = FakeItemManager.Instance.allFakeItems.Count; // To make sure we don't have invalid ids
                                        FakeItemManager.Instance.allFakeItems.Add(awake.fakeBerry);
                                    }
                                    else
                                    {
                                        FakeItemManager.Instance.allFakeItems[fakeIndex] = awake.fakeBerry;
                                    }
                                    awake.fakeBerry.index = fakeIndex;
                                    Log.LogDebug($"Wakeberry Plant #{placedBerries+1}'s fake item IDX is {awake.fakeBerry.index}!");
                                    
                                    // Don't ever place the berries too closeby!
                                    wakeBerriesPos.Add(newWakeBerry.transform.position);
                                    placedBerries++;
                                    Log.LogDebug($"Placed ({placedBerries}/{MAX_WAKEBERRY_NB}) Wakeberry Plants");
                                }

                                // placedBerries resets for each segment, so up to five plants can
                                // be placed per Mesa segment.
                                if (placedBerries >= MAX_WAKEBERRY_NB)
                                {
                                    Log.LogInfo($"Placed the last possible Wakeberry Plant! ({placedBerries} Wakeberry Plants total)");
                                    break;
                                }
                            }

                            // Update seed
                            BiomeSeeds[segment._biome] = Random.state;
                        }
                    }
                    Random.state = randomState;
                    
                    return;
                }
                Log.LogInfo("Mesa was not active this map. No need to generate Wakeberries.");
            }
        }

        bool IsEligible(Transform sisTransform)
        {
            // A spawner whose grandparent is named "mineshaft" is rejected.
            var isEligible = sisTransform.parent.parent.name != "mineshaft";
            if (!isEligible)
            {
                Log.LogDebug($"{sisTransform.gameObject.name} is a mine shaft dynamite, can't make it a Wakeberry Plant.");
            }
            return isEligible;
        }

        bool IsFarEnoughFromOthers(Transform sisTransform, List<Vector3> berryPos)
        {
            foreach (Vector3 vector3 in berryPos)
            {
                var distance = Vector3.Distance(vector3, sisTransform.position);
                // An empty list passes. A distance strictly under 10 rejects, and exactly 10
                // passes.
                if (distance < 10f)
                {
                    Log.LogDebug($"{sisTransform.gameObject.name} is too close to another Wakeberry Plant (distance={distance}).");
                    return false;
                }
            }
            
            return true;
        }

        public static bool IsLucky(float baseChance = 0.025f)
        {
            // Random.value lies in [0,1], so 0.05 succeeds on about one draw in twenty.
            return Random.value < baseChance;
        }

        /*
         * Total pain. Thanks Microsoft DateTime for not being able to do a modulo operation between two datetime!!!
         */
        private void GenerateSeedStates(LevelGeneration gens)
        {
            // Saved so this method leaves the global random state as it found it.
            var oldState = Random.state;
            DateTime creationTimeUTCWithoutTime;
            // The room property must be a long, read as UTC ticks. A missing key or any other type
            // falls back to today's UTC date.
            if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CreationTimeKey, out object creationTimestamp) 
                && creationTimestamp is long creationTimestampLong)
            {
                var creationTimestampUTC = new DateTime(creationTimestampLong, DateTimeKind.Utc);
                // Remove all other components, so that the time of the day doesn't cause any bug in computing
                // Else, you might get 3 days between 22-21 23:50:00UTC and 22-21 00:00:00UTC even if you want a
                // difference of 0 day
                creationTimeUTCWithoutTime = creationTimestampUTC.Date;
                Log.LogDebug($"Retrieved {CreationTimeKey}: ({creationTimeUTCWithoutTime:m})");
            }
            else
            {
                creationTimeUTCWithoutTime = DateTime.UtcNow.Date;
                Log.LogDebug($"No {CreationTimeKey}. Fallback to ({creationTimeUTCWithoutTime :m})");
            }
            
            
            var firstLevelDay = ConsoleUpdateReleaseDay.AddDays(-FirstConsoleUpdateReleaseLevel);
            var deltaFilteredTime = creationTimeUTCWithoutTime.Date - firstLevelDay;
            var elapsedCycles = (float)deltaFilteredTime.Ticks / CycleLength.Ticks;
            // Example: a creation day 450 days after firstLevelDay gives 450/208 ≈ 2.16 elapsed
            // cycles, so cycle 2 and seed + 2. A day before firstLevelDay floors to a negative
            // cycle.
            var cycleNumber = Mathf.FloorToInt(elapsedCycles);
            var seedPlusCycle = gens.seed + cycleNumber;
            Log.LogDebug($"PEAK is on cycle #{cycleNumber + 1}... (original seed:{gens.seed}, cycle-corrected seed: {gens.seed} + {cycleNumber} = {seedPlusCycle})");
            
            // This seed's sequence yields one seed per biome in enum order, and each seed is
            // turned into a stored state.
            Random.InitState(seedPlusCycle);
            
            foreach (Biome.BiomeType biome in Enum.GetValues(typeof(Biome.BiomeType)))
            {
                int seed = Random.Range(int.MinValue,int.MaxValue);
                // The outer state is saved around InitState, so the next biome draws from the
                // outer sequence and not from the seed just set.
                Random.State randomState = Random.state;
                Random.InitState(seed);
                BiomeSeeds[biome] = Random.state;
                Random.state = randomState;
            }
            
            // !!! IMPORTANT !!!
            Random.state = oldState;
        }

        //
        // Taken from PEAK code
        //
        private static Quaternion GetSpawnRotation()
        {
            if (!MainCamera.instance)
                return Quaternion.identity;

            // Only the camera's horizontal direction is kept. Looking straight up or down leaves a
            // zero vector, which falls through to identity.
            Vector3 dir = MainCamera.instance.transform.forward;
            dir.y = 0;

            if (dir != Vector3.zero)
                return Quaternion.LookRotation(dir);

            return Quaternion.identity;
        }
        
        private static Vector3 GetSpawnPosition()
        {
            if (!MainCamera.instance)
            {
                Log.LogWarning("GetSpawnPosition: MainCamera not found, using default position");
                return Vector3.zero;
            }

            var cam = MainCamera.instance.transform;
            
            // Returns the hit point lifted 0.1 along the surface normal. With no hit within 5000
            // units, it returns a point 25 units ahead of the camera.
            if (Physics.Raycast(cam.position, cam.forward, out var hit, 5000f))
            {
                return hit.point + hit.normal * 0.1f;
            }
            
            return cam.position + cam.forward * 25f;
        }

        private void OnDisable()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }
        
        // I REALLY DONT FEEL LIKE COMPILING THIS AS A JSON FILE!
        private void AddLocalizedTextCsv()
        {
            // The CSV sits next to the plugin assembly. Each line holds a key, per-language
            // values, then a closing ENDLINE field.
            using (var reader = new StreamReader(Path.Join(Path.GetDirectoryName(Info.Location),"WakeberryLocalizedText.csv")))
            {
                int lineNumber = 0;
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine(); // some bug forces me to use an intermediary because CSVParser has trouble reading whatever the game submits...
                    if (line == null)
                    {
                        break; // needed, ill be thrown randomly otherswise
                    }

                    lineNumber++;
                    List<string> split = new List<string>(CSVReader.SplitCsvLine(line, true));
                    // The key comes from Deque and the trailing field from Pop; the list that
                    // remains is stored as the key's values.
                    string key = split.Deque();
                    string removedEndline = split.Pop();
                    // A missing ENDLINE is logged, but the line is still stored.
                    if (removedEndline != "ENDLINE")
                    {
                        Log.LogError($"Invalid localization at line {lineNumber}");
                    }
                    // The CURRENT_LANGUAGE row is read and checked but never stored.
                    if (key != "CURRENT_LANGUAGE")
                    {
                        LocalizedText.mainTable[key] = split;
                        Log.LogDebug($"Added localization of {key}");
                    }
                }
                Log.LogDebug($"Added {lineNumber-1} localizations");
            }
        }

        private void LoadWakeberry(PeakBundle b)
        {
            var wakeberry = b.LoadAsset<GameObject>("Wakeberry.prefab");
            // The item prefab gets an ItemOptimizer pointing at its Item, a PhotonCleanupHelper,
            // and the wake-up action run on consumption.
            var itemOptimizer = wakeberry.GetOrAddComponent<ItemOptimizer>();
            itemOptimizer.item = wakeberry.GetComponent<Item>();
            wakeberry.GetOrAddComponent<PhotonCleanupHelper>();
            var action = wakeberry.AddComponent<Action_WakeUp>();
            action.OnConsumed = true;
            // Halves the default extra stamina to 0.175.
            action.m_extraStamAmountIfAwake = 0.35f* 0.5f;

            wakeberry.ReplaceShaders();
    
            Log.LogInfo("Loaded wakeberry item!");
            
            var getAwake = b.LoadAsset<GameObject>("WakeBerrySpawn.prefab");
            // Very dirty!!! Copied from the code lol
            var sleepyOrb = getAwake.GetComponent<OrbThatMakesYouSleepy>();
            // The sleepy orb already on the spawn prefab is replaced by OrbThatMakesYouAwake with
            // its settings copied across, Drowsy rates becoming Hot rates.
            var awakeOrb = getAwake.AddComponent<OrbThatMakesYouAwake>();
            awakeOrb.ambientParticles = sleepyOrb.ambientParticles;
            awakeOrb.orb = sleepyOrb.orb;
            awakeOrb.maxDistance = sleepyOrb.maxDistance;
            awakeOrb.minHotPerSecond = sleepyOrb.minDrowsyPerSecond;
            awakeOrb.maxHotPerSecond = sleepyOrb.maxDrowsyPerSecond;
            awakeOrb.minHotPerTick = sleepyOrb.minDrowsyPerTick;
            awakeOrb.maxHotPerTick = sleepyOrb.maxDrowsyPerTick;
            awakeOrb.particle = sleepyOrb.particle;
            awakeOrb.anim = sleepyOrb.anim;
            awakeOrb.animSpeed = sleepyOrb.animSpeed;
            
            // Transfer fake berry
            awakeOrb.fakeBerry = sleepyOrb.fakeBerry;
            // The second argument true is needed because the prefab is an asset, and Unity refuses
            // to destroy components on assets without it.
            DestroyImmediate(sleepyOrb, true);
            
            getAwake.ReplaceShaders();
            
            // Links the plant's fake berry to the real Wakeberry item.
            awakeOrb.fakeBerry.realItemPrefab = wakeberry.GetComponent<Item>();
            
            WakeBerrySpawnPrefab = getAwake;
            Log.LogInfo("Loaded wakeberry plant prefab!");

            // Registers the bundle's content only after both prefabs are configured.
            b.Mod.RegisterContent();
            Log.LogInfo("Wakeberry is loaded!");
        }

        public static string Name => "WakeBerry";
        public static string Version => "1.0.0";
    }
}
