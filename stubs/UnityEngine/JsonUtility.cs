// Stand-in for Unity's UnityEngine.JsonUtility (engine, not rebuilt): JSON through System.Text.Json over
// the fields Unity serializes (public or [SerializeField], not [NonSerialized]); properties are left out.
// A field that refers to a UnityEngine.Object is written as {"instanceID":n}; read from a string, it is
// the asset Resources.Load finds under that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerOptions s_options, s_pretty;

        static JsonSerializerOptions Options(bool pretty)
        {
            if (s_options == null)
            {
                var resolver = new DefaultJsonTypeInfoResolver();
                resolver.Modifiers.Add(UseFields);
                s_options = new JsonSerializerOptions
                {
                    TypeInfoResolver = resolver,
                    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals | JsonNumberHandling.AllowReadingFromString,
                    Converters = { new ObjectRefConverterFactory(), new FieldShapeConverterFactory() },
                };
                s_pretty = new JsonSerializerOptions(s_options) { WriteIndented = true };
            }
            return pretty ? s_pretty : s_options;
        }

        static void UseFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            Type t = info.Type;
            info.Properties.Clear();
            foreach (var f in Serialized.Fields(t, false))
            {
                var field = f;
                var p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
            if (Serialized.IsSerializableClass(t) && !t.IsValueType) info.OnDeserialized = o => Serialized.FillDefaults(o);
            if (info.CreateObject == null && !t.IsAbstract && !t.IsInterface && !t.IsValueType) info.CreateObject = () => Serialized.New(t);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var options = Options(prettyPrint);
            if (!(obj is Object)) return JsonSerializer.Serialize(obj, obj.GetType(), options);
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint })) WriteFields(w, obj, options);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (!typeof(ScriptableObject).IsAssignableFrom(type))
                    throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
                var so = ScriptableObject.CreateInstance(type);
                FromJsonOverwrite(json, so);
                return so;
            }
            // This reads whatever shape System.Text.Json accepts, including a top-level array or a
            // bare number. Unity needs a JSON object at the top and throws an ArgumentException
            // for anything else.
            return JsonSerializer.Deserialize(json, type, Options(false));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            // JSON that fails to parse throws System.Text.Json's JsonException here, where Unity
            // throws an ArgumentException that reports a JSON parse error.
            using var doc = JsonDocument.Parse(json);
            ReadFields(doc.RootElement, objectToOverwrite, Options(false));
        }

        static void WriteFields(Utf8JsonWriter w, object obj, JsonSerializerOptions options)
        {
            w.WriteStartObject();
            foreach (var f in Serialized.Fields(obj.GetType(), false))
            {
                w.WritePropertyName(f.Name);
                JsonSerializer.Serialize(w, f.GetValue(obj), f.FieldType, options);
            }
            w.WriteEndObject();
        }

        static void ReadFields(JsonElement json, object obj, JsonSerializerOptions options)
        {
            var fields = new Dictionary<string, System.Reflection.FieldInfo>();
            foreach (var f in Serialized.Fields(obj.GetType(), false)) fields[f.Name] = f;
            foreach (var p in json.EnumerateObject())
                if (fields.TryGetValue(p.Name, out var f))
                    f.SetValue(obj, p.Value.Deserialize(f.FieldType, options));
        }

        // a [Serializable] class that is also a collection (e.g. a list wrapper) is stored by its fields, as Unity does
        sealed class FieldShapeConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type t) => Serialized.IsSerializableClass(t) && typeof(System.Collections.IEnumerable).IsAssignableFrom(t);
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) =>
                (JsonConverter)Activator.CreateInstance(typeof(FieldShapeConverter<>).MakeGenericType(t));
        }

        sealed class FieldShapeConverter<T> : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                if (r.TokenType == JsonTokenType.Null) return default;
                using var doc = JsonDocument.ParseValue(ref r);
                object obj = Serialized.New(t);
                Serialized.FillDefaults(obj);
                ReadFields(doc.RootElement, obj, o);
                return (T)obj;
            }

            public override void Write(Utf8JsonWriter w, T value, JsonSerializerOptions o) => WriteFields(w, value, o);
        }

        sealed class ObjectRefConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) =>
                (JsonConverter)Activator.CreateInstance(typeof(ObjectRefConverter<>).MakeGenericType(t));
        }

        sealed class ObjectRefConverter<T> : JsonConverter<T> where T : Object
        {
            public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                if (r.TokenType == JsonTokenType.String) return Resources.Load(r.GetString(), t) as T;
                if (r.TokenType == JsonTokenType.StartObject)
                {
                    using var doc = JsonDocument.ParseValue(ref r);
                    return null;
                }
                return null;
            }

            public override void Write(Utf8JsonWriter w, T value, JsonSerializerOptions o)
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value ? value.GetInstanceID() : 0);
                w.WriteEndObject();
            }
        }
    }
}
