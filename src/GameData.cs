using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// Reads the game definitions from StreamingAssets/GameData.json: one top-level section a kind
/// ("items", "animSet", "newProfile", ...), read into the game's classes by their public
/// fields; enum values are written by name.
/// </summary>
public static class GameData
{
    public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string FilePath
    {
        get { return Path.Combine(Application.streamingAssetsPath, "GameData.json"); }
    }

    /// <summary>
    /// The section read as T, or T's default when the file has no such section.
    /// </summary>
    public static T Load<T>(string section)
    {
        using (var document = JsonDocument.Parse(File.ReadAllText(FilePath)))
        {
            JsonElement element;
            if (!document.RootElement.TryGetProperty(section, out element))
                return default(T);
            return element.Deserialize<T>(Options);
        }
    }

    public static List<T> LoadList<T>(string section)
    {
        return Load<List<T>>(section) ?? new List<T>();
    }
}
