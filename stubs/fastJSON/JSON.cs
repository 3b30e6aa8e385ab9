// Stands in for the fastJSON library's JSON class (RalsaNexBusiness.fastJson.JSON), which can't be had here.
// It hands on to Newtonsoft.Json and keeps the fastJSON rules the callers rely on: public fields and
// properties with a setter are written, get-only properties are not; unknown keys are skipped; Parse gives
// Dictionary<string,object>, List<object> and plain values, with dates left as strings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace RalsaNexBusiness.fastJson
{
    public sealed class JSON
    {
        public delegate object GenericGetter(object obj);

        public static readonly JSON Instance = new JSON();

        private JSON()
        {
            UseSerializerExtension = true;
            UseOptimizedDatasetSchema = true;
        }

        // fastJSON writes "$type" metadata when this is on; the stand-in never does, so both flags are kept only.
        public bool UseSerializerExtension { get; set; }

        public bool UseOptimizedDatasetSchema { get; set; }

        public string ToJSON(object obj)
        {
            return ToJSON(obj, UseSerializerExtension);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions)
        {
            return ToJSON(obj, enableSerializerExtensions, true, UseOptimizedDatasetSchema, true);
        }

        public string ToJSON(object obj, bool enableSerializerExtensions, bool enableFastGuid, bool enableOptimizedDatasetSchema, bool serializeNullValues)
        {
            var settings = CreateSettings();
            settings.NullValueHandling = serializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore;
            return JsonConvert.SerializeObject(obj, settings);
        }

        public T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, CreateSettings());
        }

        public object Parse(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToPlain(JToken.ReadFrom(reader));
            }
        }

        private static object ToPlain(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                return obj.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
            }
            var array = token as JArray;
            if (array != null)
            {
                return array.Select(ToPlain).ToList();
            }
            return ((JValue)token).Value;
        }

        private static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = FastJsonContractResolver.Instance,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }

        // fastJSON's member rules: public fields and properties with a set accessor (even a private one) are
        // written and read; get-only properties are skipped.
        private sealed class FastJsonContractResolver : DefaultContractResolver
        {
            public static readonly FastJsonContractResolver Instance = new FastJsonContractResolver();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    var setter = propertyInfo.GetSetMethod(true);
                    property.Ignored = setter == null;
                    property.Writable = setter != null;
                }
                return property;
            }
        }
    }
}
