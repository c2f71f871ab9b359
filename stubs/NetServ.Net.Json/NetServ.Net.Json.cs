// Stand-in for the JSON library NetServ.Net.Json, which NuGet doesn't serve: only what the plug-in calls,
// written from its callers; the reading and writing of JSON text is handed on to System.Text.Json.
// A missing name, or a value read as another type, fails where it is read; JSON null is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace NetServ.Net.Json
{
    public interface IJsonType
    {
    }

    public class JsonObject : Dictionary<string, IJsonType>, IJsonType
    {
        public void Write(JsonWriter writer)
        {
            writer.WriteValue(this);
        }
    }

    public class JsonArray : List<IJsonType>, IJsonType
    {
    }

    public class JsonString : IJsonType
    {
        public string Value { get; set; }
    }

    public class JsonNumber : IJsonType
    {
        public decimal Value { get; set; }
    }

    public class JsonBoolean : IJsonType
    {
        public bool Value { get; set; }
    }

    public class JsonParser
    {
        private readonly TextReader reader;

        // The plug-in always passes true for the flag, which this stand-in has no use for.
        public JsonParser(TextReader reader, bool flag)
        {
            this.reader = reader;
        }

        public JsonObject ParseObject()
        {
            using (JsonDocument document = JsonDocument.Parse(reader.ReadToEnd()))
                return (JsonObject)Convert(document.RootElement);
        }

        private static IJsonType Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                        obj[property.Name] = Convert(property.Value);
                    return obj;
                case JsonValueKind.Array:
                    JsonArray array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(Convert(item));
                    return array;
                case JsonValueKind.String:
                    return new JsonString { Value = element.GetString() };
                case JsonValueKind.Number:
                    return new JsonNumber { Value = element.GetDecimal() };
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JsonBoolean { Value = element.GetBoolean() };
                default:
                    return null;
            }
        }
    }

    public class JsonWriter : IDisposable
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly Utf8JsonWriter writer;

        public JsonWriter()
        {
            writer = new Utf8JsonWriter(stream);
        }

        internal void WriteValue(IJsonType value)
        {
            switch (value)
            {
                case JsonObject obj:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, IJsonType> pair in obj)
                    {
                        writer.WritePropertyName(pair.Key);
                        WriteValue(pair.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case JsonArray array:
                    writer.WriteStartArray();
                    foreach (IJsonType item in array)
                        WriteValue(item);
                    writer.WriteEndArray();
                    break;
                case JsonString str:
                    writer.WriteStringValue(str.Value);
                    break;
                case JsonNumber number:
                    writer.WriteNumberValue(number.Value);
                    break;
                case JsonBoolean boolean:
                    writer.WriteBooleanValue(boolean.Value);
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }

        public override string ToString()
        {
            writer.Flush();
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
