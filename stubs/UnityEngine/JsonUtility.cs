// Stand-in for UnityEngine.JsonUtility (the Unity engine is not on this machine), handing on to
// System.Text.Json with Unity's rules: public fields and [SerializeField] fields are written, not
// properties, [NonSerialized] or static fields, nor references to engine objects.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_Compact = Options(false);
		static readonly JsonSerializerOptions s_Pretty = Options(true);

		static JsonSerializerOptions Options (bool indented)
		{
			var resolver = new DefaultJsonTypeInfoResolver();
			resolver.Modifiers.Add(UnityFields);
			return new JsonSerializerOptions
			{
				WriteIndented = indented,
				TypeInfoResolver = resolver,
				NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
			};
		}

		static void UnityFields (JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			info.Properties.Clear();
			for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Engine.Serialized(field) || typeof(Object).IsAssignableFrom(field.FieldType)) continue;
					if (info.Properties.Any(p => p.Name == field.Name)) continue;
					JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
					FieldInfo f = field;
					property.Get = obj => f.GetValue(obj);
					property.Set = (obj, value) => f.SetValue(obj, value);
					info.Properties.Add(property);
				}
			}
		}

		public static string ToJson (object obj) { return ToJson(obj, false); }

		public static string ToJson (object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Compact);
		}

		public static T FromJson<T> (string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson (string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			// A top-level JSON array or primitive is read here by System.Text.Json, whereas
			// Unity's FromJson throws an ArgumentException unless the JSON is an object.
			return JsonSerializer.Deserialize(json, type, s_Compact);
		}
	}
}
