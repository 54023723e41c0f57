// Stand-in for BepInEx 5 (the mod loader can't be had here): the plugin attribute, the plugin base
// class with its logger and config file, and the log source printing BepInEx's console lines.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The config file is BepInEx/config/GUID.cfg under the game folder.</summary>
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;

        public ManualLogSource(string sourceName) => source = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}: {source}] {data}");
    }
}
