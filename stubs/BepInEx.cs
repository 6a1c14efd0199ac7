// Stand-in for BepInEx, the plug-in loader; settings go to BepInEx/config/<GUID>.cfg in the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped in this stub, while the BepInEx attribute keeps it as a property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);

        public string GUID { get; }

        public string Name { get; }
    }

    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is ignored here, whereas BepInEx uses it to load the named plug-in first.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value changes only this object, whereas BepInEx by default saves the file when a
        /// value is set.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly string[] saved;
        private readonly List<(string section, string text)> bound = new();

        public ConfigFile(string path) => (this.path, saved) = (path, File.Exists(path) ? File.ReadAllLines(path) : new string[0]);

        // Rewrites the file with every setting bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text = saved.SkipWhile(line => line != $"[{section}]").FirstOrDefault(line => line.StartsWith(key + " = "))?.Substring(key.Length + 3);
            T value = text == null ? defaultValue : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            bound.Add(($"[{section}]", $"\n## {description}\n# Default value: {Format(defaultValue)}\n{key} = {Format(value)}\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(entry => entry.section).Select(group => group.Key + string.Concat(group.Select(entry => entry.text))));
            return new ConfigEntry<T> { Value = value };
        }

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
