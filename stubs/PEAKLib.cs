// Stand-in for PEAKLib.Core: loads the plugin's placeholder bundle (a text file, one asset a line) and registers its content with the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PEAKLib.Core
{
    public static class BundleLoader
    {
        public static void LoadBundleWithName(BaseUnityPlugin plugin, string fileName, Action<PeakBundle> onLoaded) =>
            onLoaded(new PeakBundle(Path.Join(Path.GetDirectoryName(plugin.Info.Location), fileName)));
    }

    public class PeakBundle
    {
        private readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
        public readonly ModDefinition Mod;

        // Each line: "Asset.prefab: Type [field=value …] [Type …]", the fields being public floats of the type before them.
        public PeakBundle(string path)
        {
            foreach (var line in File.ReadAllLines(path).Where(l => l.Contains(':')))
            {
                var asset = new GameObject(line.Substring(0, line.IndexOf(':'))) { asset = true };
                Component component = null;
                foreach (var word in line.Substring(line.IndexOf(':') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = word.Split('=');
                    if (pair.Length == 1) component = asset.AddComponent(typeof(Item).Assembly.GetType(word, true));
                    else component.GetType().GetField(pair[0]).SetValue(component, float.Parse(pair[1], CultureInfo.InvariantCulture));
                }
                assets[asset.name] = asset;
            }
            Mod = new ModDefinition(assets.Values);
        }

        public T LoadAsset<T>(string name) where T : Object => (T)(Object)assets[name];
    }

    public class ModDefinition
    {
        // The items registered with the game.
        public static readonly List<Item> RegisteredItems = new List<Item>();
        private readonly IEnumerable<GameObject> content;

        public ModDefinition(IEnumerable<GameObject> content) => this.content = content;

        public void RegisterContent() => RegisteredItems.AddRange(content.Select(g => g.GetComponent<Item>()).Where(i => i));
    }
}

namespace PEAKLib.Core.Extensions
{
    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component =>
            gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();

        // The stand-in has no renderer: there are no shaders to swap.
        public static void ReplaceShaders(this GameObject gameObject) { }
    }
}
