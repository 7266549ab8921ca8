// Stand-in for Unity's PlayerPrefs (no Unity here): a JSON file beside the program; values carry a type letter (i, f, s).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
    static readonly string file = Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
    static Dictionary<string, string> store;

    static Dictionary<string, string> S => store ??= Load();

    static Dictionary<string, string> Load()
    {
        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
        }
        catch (Exception e)
        {
            if (File.Exists(file)) Debug.LogWarning("PlayerPrefs: unreadable " + file + ", starting empty: " + e.Message);
            return new Dictionary<string, string>();
        }
    }

    static string Get(string key, char type) => S.TryGetValue(key, out var v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    public static void SetInt(string key, int value) => S[key] = "i" + value.ToString(inv);
    public static void SetFloat(string key, float value) => S[key] = "f" + value.ToString("R", inv);
    public static void SetString(string key, string value) => S[key] = "s" + value;
    public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, inv) : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string v ? float.Parse(v, inv) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
    public static bool HasKey(string key) => S.ContainsKey(key);
    /// <summary>
    /// The file is written only here and by DeleteAll; Unity also saves prefs by itself when the
    /// application quits.
    /// </summary>
    public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(S));

    public static void DeleteAll()
    {
        store = new Dictionary<string, string>();
        Save();
    }
}
