// Stand-in for BepInEx: the plugin attributes, the plugin base class, its console log, and the chainloader that starts a plugin.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name;
        /// <summary>
        /// This stub drops the guid and version; BepInEx keeps all three as GUID, Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGUID) { }
    }

    public class PluginInfo
    {
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string SourceName;
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        /// <summary>
        /// This stub writes straight to the console; BepInEx passes each entry to its registered
        /// log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // As BepInEx does: the plugin lives as a component on a GameObject of its own.
        public static T LoadPlugin<T>() where T : BaseUnityPlugin => new GameObject(typeof(T).FullName).AddComponent<T>();
    }
}
