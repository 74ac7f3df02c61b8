// Stand-in for GameSparks' GSData and GSRequestData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameSparks.Core
{
    public class GSData
    {
        internal JsonObject node = new JsonObject();

        public GSData()
        {
        }

        public GSData(IDictionary<string, object> data)
        {
            foreach (KeyValuePair<string, object> kv in data)
            {
                node[kv.Key] = ToNode(kv.Value);
            }
        }

        internal static JsonNode ToNode(object value)
        {
            if (value is GSData)
            {
                return ((GSData)value).node.DeepClone();
            }
            return JsonSerializer.SerializeToNode(value);
        }

        internal static T Wrap<T>(JsonNode n) where T : GSData, new()
        {
            return n is JsonObject ? new T { node = (JsonObject)n } : null;
        }

        public string JSON
        {
            get { return node.ToJsonString(); }
        }

        public override string ToString()
        {
            return JSON;
        }

        public bool ContainsKey(string key)
        {
            return node.ContainsKey(key);
        }

        static double? Num(JsonNode n)
        {
            JsonValue v = n as JsonValue;
            if (v == null)
            {
                return null;
            }
            double d;
            switch (v.GetValueKind())
            {
                case JsonValueKind.Number:
                    return double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture);
                case JsonValueKind.String:
                    return double.TryParse(v.GetValue<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
            }
            return null;
        }

        static string Str(JsonNode n)
        {
            JsonValue v = n as JsonValue;
            if (v == null)
            {
                return null;
            }
            return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
        }

        public string GetString(string key)
        {
            return Str(node[key]);
        }

        public double? GetDouble(string key)
        {
            return Num(node[key]);
        }

        public double? GetNumber(string key)
        {
            return Num(node[key]);
        }

        public float? GetFloat(string key)
        {
            double? d = Num(node[key]);
            return d.HasValue ? (float)d.Value : (float?)null;
        }

        public long? GetLong(string key)
        {
            double? d = Num(node[key]);
            return d.HasValue ? (long)d.Value : (long?)null;
        }

        public int? GetInt(string key)
        {
            double? d = Num(node[key]);
            return d.HasValue ? (int)d.Value : (int?)null;
        }

        public bool? GetBoolean(string key)
        {
            JsonValue v = node[key] as JsonValue;
            if (v != null && v.GetValueKind() == JsonValueKind.String)
            {
                bool b;
                return bool.TryParse(v.GetValue<string>(), out b) ? b : (bool?)null;
            }
            double? d = Num(v);
            return d.HasValue ? d.Value != 0 : (bool?)null;
        }

        public GSData GetGSData(string key)
        {
            return Wrap<GSData>(node[key]);
        }

        internal List<T> GetList<T>(string key) where T : GSData, new()
        {
            JsonArray a = node[key] as JsonArray;
            return a == null ? null : a.Select(n => Wrap<T>(n)).ToList();
        }

        public List<GSData> GetGSDataList(string key)
        {
            return GetList<GSData>(key) ?? new List<GSData>();
        }

        public List<int> GetIntList(string key)
        {
            JsonArray a = node[key] as JsonArray;
            return a == null ? null : a.Select(n => (int)(Num(n) ?? 0)).ToList();
        }

        public List<string> GetStringList(string key)
        {
            JsonArray a = node[key] as JsonArray;
            return a == null ? null : a.Select(Str).ToList();
        }
    }

    /// <summary>
    /// Unlike the SDK's GSRequestData, this one has no Add methods and no empty constructor. Data
    /// only comes in through the dictionary.
    /// </summary>
    public class GSRequestData : GSData
    {
        public GSRequestData(IDictionary<string, object> data) : base(data)
        {
        }
    }
}
