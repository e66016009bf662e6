// Stand-in for the Odin serializer that the game embeds (namespace Peglin.OdinSerializer): SerializeValue / DeserializeValue
// round-trip a value's Unity-serialized fields (public or [SerializeField], not [NonSerialized]), keeping each
// object's concrete type and shared references, as Odin does. The writing is handed on to Json.NET: Binary is BSON
// (Newtonsoft.Json.Bson), JSON is JSON text. Unity objects held by the data are written as null (out of scope).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Peglin.OdinSerializer
{
    public enum DataFormat
    {
        Binary = 0
    }

    public static class SerializationUtility
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
            Converters = { new UnityObjectAsNullConverter() }
        });

        public static byte[] SerializeValue<T>(T value, DataFormat format)
        {
            using (var stream = new MemoryStream())
            {
                SerializeValue(value, stream, format);
                return stream.ToArray();
            }
        }

        public static void SerializeValue<T>(T value, Stream stream, DataFormat format)
        {
            var root = new Root<T> { value = value };
            if (format == DataFormat.Binary)
            {
                using (var writer = new BsonDataWriter(stream) { CloseOutput = false })
                {
                    Serializer.Serialize(writer, root, typeof(Root<T>));
                }
            }
            else
            {
                using (var text = new StreamWriter(stream, new System.Text.UTF8Encoding(false), 4096, true))
                using (var writer = new JsonTextWriter(text) { CloseOutput = false })
                {
                    Serializer.Serialize(writer, root, typeof(Root<T>));
                    writer.Flush();
                }
            }
        }

        public static T DeserializeValue<T>(Stream stream, DataFormat format)
        {
            JsonReader reader = format == DataFormat.Binary
                ? new BsonDataReader(stream) { CloseInput = false }
                : new JsonTextReader(new StreamReader(stream)) { CloseInput = false };
            using (reader)
            {
                Root<T> root = Serializer.Deserialize<Root<T>>(reader);
                return root == null ? default(T) : root.value;
            }
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format)
        {
            return DeserializeValue<T>(new MemoryStream(bytes), format);
        }

        /// <summary>The document that holds the value, so that any value (not only an object) can be the root.</summary>
        private sealed class Root<T>
        {
            public T value;
        }

        /// <summary>
        /// Unity's serialization policy, as Odin's Unity policy applies it: instance fields that are public or marked
        /// [SerializeField], neither [NonSerialized], readonly nor delegates; no properties. Objects are made without
        /// running a constructor (the data sets their fields), as Odin makes them.
        /// </summary>
        private sealed class UnityFieldsContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var hierarchy = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    hierarchy.Insert(0, t);
                }
                foreach (Type t in hierarchy)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = field.IsDefined(typeof(SerializeField), true);
                        if ((field.IsPublic || marked) && !field.IsNotSerialized && !field.IsInitOnly
                            && !typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsDefined(typeof(CompilerGeneratedAttribute), false))
                        {
                            members.Add(field);
                        }
                    }
                }
                return members;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                var names = new HashSet<string>();
                foreach (MemberInfo member in GetSerializableMembers(type))
                {
                    JsonProperty property = CreateProperty(member, memberSerialization);
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    property.ValueProvider = new ReflectionValueProvider(member);
                    if (!names.Add(property.PropertyName))
                    {
                        // A private field hidden by one of the same name lower down keeps its own slot.
                        property.PropertyName = member.DeclaringType.Name + "." + member.Name;
                        names.Add(property.PropertyName);
                    }
                    properties.Add(property);
                }
                return properties;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.CreatorParameters.Clear();
                    contract.OverrideCreator = args => RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return contract;
            }
        }

        private sealed class UnityObjectAsNullConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteNull();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return null;
            }
        }
    }
}
