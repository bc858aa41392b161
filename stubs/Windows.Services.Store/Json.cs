// Stands in for the Windows Runtime's JSON reader (Windows.Data.Json), over Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public enum JsonValueType
    {
        Null,
        Boolean,
        Number,
        String,
        Array,
        Object
    }

    public class JsonValue
    {
        internal readonly JToken token;

        internal JsonValue(JToken token)
        {
            this.token = token ?? JValue.CreateNull();
        }

        public JsonValueType ValueType
        {
            get
            {
                switch (token.Type)
                {
                    case JTokenType.Boolean: return JsonValueType.Boolean;
                    case JTokenType.Integer:
                    case JTokenType.Float: return JsonValueType.Number;
                    case JTokenType.String: return JsonValueType.String;
                    case JTokenType.Array: return JsonValueType.Array;
                    case JTokenType.Object: return JsonValueType.Object;
                    default: return JsonValueType.Null;
                }
            }
        }

        public JsonObject GetObject()
        {
            return new JsonObject((JObject)token);
        }

        public JsonArray GetArray()
        {
            return new JsonArray((JArray)token);
        }

        public double GetNumber()
        {
            return (double)token;
        }

        public string GetString()
        {
            return (string)token;
        }
    }

    public sealed class JsonObject : JsonValue
    {
        internal JsonObject(JObject token) : base(token)
        {
        }

        /// <summary>
        /// A missing key gives a JsonValue of type Null in this stub, because the absent token
        /// becomes a JSON null; the Windows JsonObject throws for a key it lacks.
        /// </summary>
        public JsonValue this[string key] => new JsonValue(token[key]);

        public static JsonObject Parse(string input)
        {
            return new JsonObject(JObject.Parse(input));
        }
    }

    public sealed class JsonArray : JsonValue
    {
        internal JsonArray(JArray token) : base(token)
        {
        }

        public JsonValue this[int index] => new JsonValue(token[index]);
    }
}
