// Stands in for the JSONObject library (the Unity JSON class in the global namespace), with only what
// UserPvPDataObject calls; reading and writing go through System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    /// <summary>
    /// Only OBJECT is declared here, while the library's Type enum also has members such as NULL,
    /// STRING, NUMBER, ARRAY and BOOL.
    /// </summary>
    public enum Type
    {
        OBJECT
    }

    public List<string> keys = new List<string>();

    private readonly List<JSONObject> values = new List<JSONObject>();

    // The JSON text of a value that is not an object; null for an object.
    private string raw;

    /// <summary>
    /// The type argument is ignored and nothing is set up, whereas the library's constructor stores
    /// it as the object's type.
    /// </summary>
    public JSONObject(Type type)
    {
    }

    public JSONObject(string json)
    {
        using (var document = JsonDocument.Parse(json))
            Load(document.RootElement);
    }

    private JSONObject(JsonElement element)
    {
        Load(element);
    }

    private void Load(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            raw = element.GetRawText();
            return;
        }
        foreach (var property in element.EnumerateObject())
        {
            keys.Add(property.Name);
            values.Add(new JSONObject(property.Value));
        }
    }

    public JSONObject this[string key]
    {
        get
        {
            int index = keys.IndexOf(key);
            return index < 0 ? null : values[index];
        }
    }

    public void AddField(string name, string value)
    {
        var field = new JSONObject(Type.OBJECT);
        field.raw = Write(writer => writer.WriteStringValue(value));
        keys.Add(name);
        values.Add(field);
    }

    public override string ToString()
    {
        if (raw != null)
            return raw;
        return Write(writer =>
        {
            writer.WriteStartObject();
            for (int i = 0; i < keys.Count; i++)
            {
                writer.WritePropertyName(keys[i]);
                writer.WriteRawValue(values[i].ToString());
            }
            writer.WriteEndObject();
        });
    }

    private static string Write(System.Action<Utf8JsonWriter> write)
    {
        var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream, options))
                write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
