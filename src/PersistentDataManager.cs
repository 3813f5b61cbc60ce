/*
 * Keeps typed values between runs as strings in a JSON file under the persistent data path. Init
 * loads the whole map once, if the file exists. SetValue turns a value into text and rewrites the
 * file after each change, and TryGetValue converts the stored text back to the type asked for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Typed values (bool, string, DateTime, int) kept between runs in a file in the persistent data path.
/// </summary>
public class PersistentDataManager : SingletonGameObject<PersistentDataManager>
{
    private const string m_fileName = "PersistentData.json";

    /// <summary>
    /// Key to invariant-culture text; Init replaces it wholesale with the file's contents.
    /// </summary>
    private Dictionary<string, string> m_values = new Dictionary<string, string>();

    private string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, m_fileName); }
    }

    protected override void Init()
    {
        base.Init();

        if (File.Exists(FilePath))
        {
            m_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
        }
    }

    public void SetValue<T>(string key, T value)
    {
        // A DateTime is written in round-trip "o" format so its ticks and kind survive; other
        // values use invariant text, e.g. true becomes "True" and 42 becomes "42".
        m_values[key] = value is DateTime ? ((DateTime)(object)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        // The whole map is serialized on every call, not just the changed key.
        File.WriteAllText(FilePath, JsonSerializer.Serialize(m_values));
    }

    public bool TryGetValue<T>(string key, out T value)
    {
        string text;
        if (!m_values.TryGetValue(key, out text))
        {
            value = default(T);
            return false;
        }

        // A DateTime is parsed with RoundtripKind to match the "o" text; other types go through
        // Convert.ChangeType, e.g. "42" read as int gives 42, while text that cannot convert to T
        // throws.
        value = typeof(T) == typeof(DateTime)
            ? (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        return true;
    }
}
