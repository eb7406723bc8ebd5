// Stand-in for UnityEngine's JsonUtility (Unity engine): Unity's JSON rules (serialized fields only, [Serializable] nesting, enums as numbers) on Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (!UnityJsonContractResolver.IsObjectType(obj.GetType()))
            {
                return "{}";
            }

            StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                CreateSerializer().Serialize(writer, obj);
            }
            return stringWriter.ToString();
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (!UnityJsonContractResolver.IsObjectType(type) || type.IsAbstract || typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }

            JToken token = Parse(json);
            using (JsonReader reader = token.CreateReader())
            {
                return CreateSerializer().Deserialize(reader, type);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException("objectToOverwrite");
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            JToken token = Parse(json);
            using (JsonReader reader = token.CreateReader())
            {
                CreateSerializer().Populate(reader, objectToOverwrite);
            }
        }

        private static JToken Parse(string json)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new JsonReaderException("The document root must not be followed by other values.");
                        }
                    }
                    if (token.Type != JTokenType.Object)
                    {
                        throw new ArgumentException("JSON must represent an object type.");
                    }
                    return token;
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static JsonSerializer CreateSerializer()
        {
            JsonSerializer serializer = new JsonSerializer
            {
                ContractResolver = UnityJsonContractResolver.Instance,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Include,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                DateParseHandling = DateParseHandling.None,
                Culture = CultureInfo.InvariantCulture
            };
            // Like Unity, a value of the wrong kind for a field leaves that field alone instead of failing the whole read.
            serializer.Error += (sender, args) => args.ErrorContext.Handled = true;
            return serializer;
        }
    }

    // Unity's serialization rules for JsonUtility, as a Newtonsoft contract resolver.
    internal sealed class UnityJsonContractResolver : DefaultContractResolver
    {
        internal static readonly UnityJsonContractResolver Instance = new UnityJsonContractResolver();

        // Unity stops instantiating nested classes after this many levels.
        private const int MaxDepth = 10;

        private static readonly ConditionalWeakTable<object, object> CreatedDepths = new ConditionalWeakTable<object, object>();

        private UnityJsonContractResolver()
        {
            IgnoreSerializableInterface = true;
            IgnoreSerializableAttribute = true;
        }

        internal static bool IsObjectType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type.IsArray || type == typeof(string) || type.IsPointer)
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type))
            {
                return false;
            }
            return type.IsClass || type.IsValueType;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return new List<MemberInfo>(GetSerializedFields(objectType));
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            contract.OnDeserializedCallbacks.Add((target, context) => FillNullObjects(target, 1));
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> properties = new List<JsonProperty>();
            HashSet<string> names = new HashSet<string>();
            foreach (FieldInfo field in GetSerializedFields(type))
            {
                if (!names.Add(field.Name))
                {
                    continue;
                }
                JsonProperty property = new JsonProperty
                {
                    PropertyName = field.Name,
                    UnderlyingName = field.Name,
                    PropertyType = field.FieldType,
                    DeclaringType = field.DeclaringType,
                    ValueProvider = new UnityFieldValueProvider(field),
                    Readable = true,
                    Writable = true
                };
                if (field.FieldType == typeof(string) || IsListType(field.FieldType))
                {
                    property.Converter = NullAsEmptyConverter.Instance;
                }
                properties.Add(property);
            }
            return properties;
        }

        // Fields Unity serializes: base class fields first; public or [SerializeField]; not static, const, readonly or [NonSerialized]; of a serializable type.
        internal static IEnumerable<FieldInfo> GetSerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
            {
                if (current.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(current))
                {
                    break;
                }
                chain.Add(current);
            }
            chain.Reverse();

            foreach (Type declaring in chain)
            {
                foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (IsSerializableFieldType(field.FieldType, true))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSerializableFieldType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && IsSerializableFieldType(type.GetElementType(), false);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && IsSerializableFieldType(type.GetGenericArguments()[0], false);
            }
            return IsSerializableClass(type);
        }

        // A [Serializable] class or struct of the game's own (not a collection, not a UnityEngine.Object, not a .NET library type).
        private static bool IsSerializableClass(Type type)
        {
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || type.IsPointer)
            {
                return false;
            }
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal)))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsListType(Type type)
        {
            return type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object CreateEmptyList(Type type)
        {
            return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type);
        }

        // After a read, nested serializable class fields are never null (as in Unity).
        private static void FillNullObjects(object target, int depth)
        {
            if (target == null || depth >= MaxDepth)
            {
                return;
            }
            foreach (FieldInfo field in GetSerializedFields(target.GetType()))
            {
                if (field.FieldType.IsValueType || !IsSerializableClass(field.FieldType) || field.GetValue(target) != null)
                {
                    continue;
                }
                object created = CreateInstance(field.FieldType);
                field.SetValue(target, created);
                FillNullObjects(created, depth + 1);
            }
        }

        // Reads the field; on write, a null string is written as "", a null array or list as [], a null nested class as an object with default fields.
        private sealed class UnityFieldValueProvider : IValueProvider
        {
            private readonly FieldInfo field;

            public UnityFieldValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null)
                {
                    return value;
                }

                Type type = field.FieldType;
                if (type == typeof(string))
                {
                    return "";
                }
                if (IsListType(type))
                {
                    return CreateEmptyList(type);
                }

                object parentDepth;
                int depth = CreatedDepths.TryGetValue(target, out parentDepth) ? (int)parentDepth + 1 : 1;
                if (depth >= MaxDepth)
                {
                    return null;
                }
                object created = CreateInstance(type);
                CreatedDepths.AddOrUpdate(created, depth);
                return created;
            }
        }

        // On read, a JSON null for a string field gives "", for an array or list field an empty one.
        private sealed class NullAsEmptyConverter : JsonConverter
        {
            public static readonly NullAsEmptyConverter Instance = new NullAsEmptyConverter();

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string) || IsListType(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return objectType == typeof(string) ? "" : CreateEmptyList(objectType);
                }
                if (objectType == typeof(string))
                {
                    if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                    {
                        reader.Skip();
                        return existingValue;
                    }
                    return Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
                }
                return serializer.Deserialize(reader, objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
