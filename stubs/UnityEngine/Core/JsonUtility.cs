// Stand-in for Unity's UnityEngine.JsonUtility, handed on to Newtonsoft.Json with Unity's rules: public and
// [SerializeField] fields only, no properties, enums as numbers, UnityEngine.Object references left out,
// serialization callbacks honoured, top level an object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = Settings(false);
        internal static readonly JsonSerializerSettings s_AssetSettings = Settings(true);

        static JsonSerializerSettings Settings(bool assetRefs) => new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(assetRefs),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

        /// <summary>
        /// When T is a MonoBehaviour or ScriptableObject type, this stub builds a new instance,
        /// while Unity throws an ArgumentException and requires FromJsonOverwrite for such types.
        /// </summary>
        public static T FromJson<T>(string json) => (T)Read(json, typeof(T), null, s_Settings);

        internal static object Read(string json, Type type, object target, JsonSerializerSettings settings)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return target;
            }
            if (!json.TrimStart().StartsWith("{"))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            try
            {
                if (target != null)
                {
                    JsonConvert.PopulateObject(json, target, settings);
                }
                else
                {
                    target = JsonConvert.DeserializeObject(json, type, settings);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            SerializationRules.FillNulls(target);
            return target;
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            readonly bool m_AssetRefs;

            public UnityContractResolver(bool assetRefs)
            {
                m_AssetRefs = assetRefs;
            }

            protected override JsonContract CreateContract(Type t)
            {
                bool plain = t.IsPrimitive || t.IsEnum || t == typeof(string) || SerializationRules.ElementType(t) != null
                    || Nullable.GetUnderlyingType(t) != null || t == typeof(object);
                if (plain || !(SerializationRules.IsSerializableType(t) || t.IsValueType || SerializationRules.IsUnityObject(t)))
                {
                    return base.CreateContract(t);
                }
                JsonObjectContract contract = CreateObjectContract(t);
                if (!t.IsValueType)
                {
                    contract.DefaultCreator = () => SerializationRules.NewInstance(t);
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            /// <summary>
            /// Unity writes a UnityEngine.Object field as an object holding its instanceID, while
            /// the default settings here drop the field from the JSON entirely.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type t)
                => SerializationRules.SerializedFields(t)
                    .Where(f => m_AssetRefs || !SerializationRules.IsUnityObject(SerializationRules.ElementType(f.FieldType) ?? f.FieldType))
                    .GroupBy(f => f.Name).Select(g => (MemberInfo)g.First()).ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                Type ft = ((FieldInfo)member).FieldType, element = SerializationRules.ElementType(ft);
                if (SerializationRules.IsUnityObject(ft))
                {
                    p.Converter = new AssetPathConverter();
                }
                else if (element != null && SerializationRules.IsUnityObject(element))
                {
                    p.ItemConverter = new AssetPathConverter();
                }
                else if (ft == typeof(string) || element != null)
                {
                    p.ValueProvider = new EmptyForNull(p.ValueProvider, ft);
                }
                return p;
            }
        }

        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider m_Inner;
            readonly Type m_Type;

            public EmptyForNull(IValueProvider inner, Type type)
            {
                m_Inner = inner;
                m_Type = type;
            }

            public object GetValue(object target) => m_Inner.GetValue(target) ?? SerializationRules.EmptyValue(m_Type);
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
        }

        sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => true;
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    return Resources.Load((string)reader.Value, objectType);
                }
                reader.Skip();
                return null;
            }
        }
    }
}
