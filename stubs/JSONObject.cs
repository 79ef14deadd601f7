// Stand-in for the third-party JSONObject class, on System.Text.Json: only what the game calls
// (parsing, the indexers by key and by position, and .str). Not the original's code.
using System.Text.Json;

public class JSONObject
{
    readonly JsonElement element;

    public JSONObject(string text) : this(JsonDocument.Parse(text).RootElement) { }

    JSONObject(JsonElement element) { this.element = element; }

    /// <summary>Null when the key is absent, as the original gives.</summary>
    public JSONObject this[string key]
    {
        get
        {
            JsonElement value;
            return element.TryGetProperty(key, out value) ? new JSONObject(value) : null;
        }
    }

    public JSONObject this[int index] { get { return new JSONObject(element[index]); } }

    public string str { get { return element.ValueKind == JsonValueKind.String ? element.GetString() : null; } }
}
