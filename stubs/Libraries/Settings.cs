// Stand-in for Xam.Plugins.Settings (Plugin.Settings), which NuGet here does not serve: only the
// members TalraRen calls. Values persist in a text file of key=value lines, at $PLUGIN_SETTINGS_FILE
// or else in the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> Implementation = new Lazy<ISettings>(() => new FileSettings(
            Environment.GetEnvironmentVariable("PLUGIN_SETTINGS_FILE") ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Plugin.Settings", "settings.txt")));

        public static ISettings Current => Implementation.Value;
    }

    class FileSettings : ISettings
    {
        readonly string _path;
        readonly object _lock = new object();

        public FileSettings(string path)
        {
            _path = path;
        }

        Dictionary<string, string> Read()
        {
            if (!File.Exists(_path))
                return new Dictionary<string, string>();
            return File.ReadAllLines(_path)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(parts => parts.Length == 2)
                .GroupBy(parts => parts[0])
                .ToDictionary(group => group.Key, group => group.Last()[1]);
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (_lock)
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// A null value removes the key, so the default is read again.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value.Replace("\n", " ");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                File.WriteAllLines(_path, values.Select(pair => pair.Key + "=" + pair.Value));
                return true;
            }
        }
    }
}
