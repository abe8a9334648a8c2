// Stand-in for the Unity engine (UnityEngine): reading serialized engine data from JSON (the form used by Resources
// assets and AssetBundle prefabs): [SerializeField] fields count as members, {"$ref": id} names another object, a texture
// written inline may name its image file under Resources.Folder ({"file": "Watermark.png"}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal sealed class UnityJson : DefaultContractResolver
	{
		internal static JsonSerializer CreateSerializer(Dictionary<string, Object> references)
		{
			JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new UnityJson() });
			serializer.Converters.Add(new ReferenceConverter(references));
			return serializer;
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> members = base.GetSerializableMembers(objectType);
			for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
			{
				members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => f.IsDefined(typeof(SerializeField)) && !members.Contains(f)));
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			if (member is FieldInfo)
			{
				property.Readable = true;
				property.Writable = true;
			}
			return property;
		}

		private sealed class ReferenceConverter : JsonConverter
		{
			private readonly Dictionary<string, Object> _references;

			public ReferenceConverter(Dictionary<string, Object> references) { _references = references; }

			public override bool CanWrite { get { return false; } }

			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				JToken token = JToken.Load(reader);
				Object target;
				if (token.Type == JTokenType.Object && token["$ref"] == null && !typeof(Component).IsAssignableFrom(objectType) && objectType != typeof(GameObject))
				{
					// An asset written inline (a Material, a Mesh): a new one with those values.
					target = (Object)Activator.CreateInstance(objectType, true);
					serializer.Populate(token.CreateReader(), target);
					if (target is Texture2D texture && token["file"] != null)
					{
						texture.LoadImage(System.IO.File.ReadAllBytes(System.IO.Path.Combine(Resources.Folder, (string)token["file"])));
					}
					return target;
				}
				if (token.Type != JTokenType.Object || token["$ref"] == null || !_references.TryGetValue((string)token["$ref"], out target))
				{
					return null;
				}
				if (objectType.IsInstanceOfType(target))
				{
					return target;
				}
				GameObject go = target as GameObject ?? (target as Component)?.gameObject;
				return objectType == typeof(GameObject) ? go : go?.GetComponent(objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
		}
	}
}
