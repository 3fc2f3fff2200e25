// Stand-in for the Plugin.Settings package: settings kept in settings.json under
// LocalApplicationData, whose place is looked up again on every call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly ISettings current = new JsonFileSettings();

        public static ISettings Current
        {
            get
            {
                return current;
            }
        }
    }

    /// <summary>
    /// Handles only string, bool and int values, unlike Plugin.Settings, whose settings also take
    /// long, double, decimal, float, DateTime and Guid.
    /// </summary>
    internal sealed class JsonFileSettings : ISettings
    {
        private readonly object gate = new object();

        public string GetValueOrDefault(string key, string defaultValue)
        {
            JsonElement value;
            return TryRead(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            JsonElement value;
            if (TryRead(key, out value) && (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False))
            {
                return value.GetBoolean();
            }
            return defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            JsonElement value;
            int number;
            if (TryRead(key, out value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out number))
            {
                return number;
            }
            return defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return Write(key, JsonSerializer.SerializeToElement(value));
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return Write(key, JsonSerializer.SerializeToElement(value));
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return Write(key, JsonSerializer.SerializeToElement(value));
        }

        private static string FilePath()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "settings.json");
        }

        private static Dictionary<string, JsonElement> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, JsonElement>();
            }
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    ?? new Dictionary<string, JsonElement>();
            }
            catch (JsonException)
            {
                // A damaged file reads as empty: every setting gets its default.
                return new Dictionary<string, JsonElement>();
            }
        }

        private bool TryRead(string key, out JsonElement value)
        {
            lock (gate)
            {
                return Load(FilePath()).TryGetValue(key, out value);
            }
        }

        private bool Write(string key, JsonElement value)
        {
            lock (gate)
            {
                try
                {
                    string path = FilePath();
                    Dictionary<string, JsonElement> values = Load(path);
                    values[key] = value;
                    string temp = path + ".tmp";
                    File.WriteAllText(temp, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(temp, path, true);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }
    }
}
