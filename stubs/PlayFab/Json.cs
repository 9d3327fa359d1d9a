// Stand-in for PlayFab's PlayFab.Json (the SDK's SimpleJson, not rebuilt): JsonObject and JsonArray
// are a dictionary and a list that print as JSON; parsing and printing hand on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace PlayFab.Json
{
    /// <summary>
    /// Derives from Dictionary here; SimpleJson's JsonObject instead implements
    /// IDictionary&lt;string, object&gt; over a dictionary it holds, so a type check against
    /// Dictionary succeeds only in this stub.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return PlayFabSimpleJson.SerializeObject(this); }
    }

    public class JsonArray : List<object>
    {
        public override string ToString() { return PlayFabSimpleJson.SerializeObject(this); }
    }

    public static class PlayFabSimpleJson
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string SerializeObject(object a_value)
        {
            return JsonSerializer.Serialize(a_value, a_value == null ? typeof(object) : a_value.GetType(), options);
        }

        /// <summary>Objects become JsonObject, arrays JsonArray, numbers long or double.</summary>
        public static bool TryDeserializeObject(string a_json, out object a_result)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(a_json))
                {
                    a_result = Convert(doc.RootElement);
                }
                return true;
            }
            catch (JsonException)
            {
                a_result = null;
                return false;
            }
        }

        static object Convert(JsonElement a_element)
        {
            switch (a_element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty p in a_element.EnumerateObject()) obj[p.Name] = Convert(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    JsonArray arr = new JsonArray();
                    foreach (JsonElement e in a_element.EnumerateArray()) arr.Add(Convert(e));
                    return arr;
                case JsonValueKind.String: return a_element.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (a_element.TryGetInt64(out l)) return l;
                    return a_element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
