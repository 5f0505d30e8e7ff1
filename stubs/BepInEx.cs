// Stand-in for BepInEx's IL2CPP loader (no registry serves it): the plug-in attributes, Paths, the
// config file, the log and BasePlugin, with only the members the plug-in uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
        public string ProcessName { get; }
    }

    public static class Paths
    {
        /// <summary>Set by whoever plays the loader; config files live here.</summary>
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Entries kept in memory; a value saved in the file ("[Section]" then "Key = value") wins over
    /// the default, as when users edit the file.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _saved = new();
        private readonly Dictionary<string, object> _entries = new();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') > 0)
                    _saved[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var id = section + "." + key;
            if (_entries.TryGetValue(id, out var known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(defaultValue);
            if (_saved.TryGetValue(id, out var text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }  // an unreadable value keeps the default
            }
            _entries[id] = entry;
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Warning, Info }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level) { Data = data; Level = level; }
        public object Data { get; }
        public LogLevel Level { get; }
    }

    /// <summary>Writes to the console as the loader's console does, and raises LogEvent.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        private void Log(LogLevel level, object data)
        {
            Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
            LogEvent?.Invoke(this, new LogEventArgs(data, level));
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>
        /// Puts a new T on a host object that lives for the whole game. As in the real loader, T must
        /// be registered with ClassInjector first, and is made through its (IntPtr) constructor.
        /// </summary>
        public T AddComponent<T>() where T : Il2CppObjectBase
        {
            if (!ClassInjector.IsRegistered(typeof(T)))
                throw new InvalidOperationException(typeof(T).FullName + " has no IL2CPP class: call ClassInjector.RegisterTypeInIl2Cpp first");
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            new GameObject("BepInEx plug-in host").Attach((Component)(object)component);
            return component;
        }
    }
}
