// Stand-in for UnityEngine.JsonUtility, with Unity's serialization rules: the public and [SerializeField]
// instance fields (no properties, statics, consts, readonly or [NonSerialized] fields) of the supported
// types. Enums are integers; fields of UnityEngine.Object types are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		// Unity's limit too: it stops a cycle of serializable classes from recursing for ever.
		const int k_maxDepth = 10;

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
			var options = new JsonWriterOptions
			{
				Indented = prettyPrint,
				IndentSize = 4,
				Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
			};
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, options))
				{
					WriteObject(writer, obj, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
			}
			if (string.IsNullOrWhiteSpace(json))
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			object obj = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, obj);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null)
			{
				throw new ArgumentNullException(nameof(objectToOverwrite));
			}
			if (string.IsNullOrWhiteSpace(json))
			{
				return;
			}
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
			using (doc)
			{
				if (doc.RootElement.ValueKind == JsonValueKind.Object)
				{
					ReadObject(doc.RootElement, objectToOverwrite, 0);
				}
			}
		}

		/// <summary>The serialized fields of the type, base class fields first.</summary>
		static List<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			var fields = new List<FieldInfo>();
			foreach (Type t in chain)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (GameObject.IsSerialized(field) && IsSupported(field.FieldType, true))
					{
						fields.Add(field);
					}
				}
			}
			return fields;
		}

		static bool IsSupported(Type type, bool allowCollection)
		{
			// Other primitives such as byte, short, uint, ulong and char are not supported here,
			// so fields of those types are dropped, unlike Unity, which serializes them.
			if (type == typeof(bool) || type == typeof(int) || type == typeof(long) || type == typeof(float)
				|| type == typeof(double) || type == typeof(string) || type.IsEnum)
			{
				return true;
			}
			if (allowCollection && ElementType(type) is Type element)
			{
				return IsSupported(element, false);
			}
			return IsSerializableStruct(type) || IsSerializableClass(type);
		}

		static bool IsSerializableStruct(Type type)
		{
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
			{
				return true;
			}
			return type.IsValueType && !type.IsPrimitive && !type.IsEnum && IsUserType(type) && type.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsSerializableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
				&& IsUserType(type) && type.IsDefined(typeof(SerializableAttribute), false) && ElementType(type) == null;
		}

		/// <summary>.NET marks many of its own types [Serializable] (Dictionary, DateTime); Unity takes none of them.</summary>
		static bool IsUserType(Type type)
		{
			return type.Namespace == null || (type.Namespace != "System" && !type.Namespace.StartsWith("System.", StringComparison.Ordinal));
		}

		/// <summary>The element type of a T[] or List&lt;T&gt;, else null.</summary>
		static Type ElementType(Type type)
		{
			if (type.IsArray && type.GetArrayRank() == 1)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
		{
			writer.WriteStartObject();
			if (depth <= k_maxDepth)
			{
				foreach (FieldInfo field in Fields(obj.GetType()))
				{
					writer.WritePropertyName(field.Name);
					WriteValue(writer, field.FieldType, field.GetValue(obj), depth);
				}
			}
			writer.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
		{
			if (type == typeof(bool))
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (type == typeof(int))
			{
				writer.WriteNumberValue((int)value);
			}
			else if (type == typeof(long))
			{
				writer.WriteNumberValue((long)value);
			}
			else if (type == typeof(float))
			{
				WriteFloating(writer, (float)value);
			}
			else if (type == typeof(double))
			{
				WriteFloating(writer, (double)value);
			}
			else if (type == typeof(string))
			{
				writer.WriteStringValue((string)value ?? "");
			}
			else if (type.IsEnum)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else if (ElementType(type) is Type element)
			{
				writer.WriteStartArray();
				if (value != null)
				{
					foreach (object item in (IEnumerable)value)
					{
						WriteValue(writer, element, item, depth + 1);
					}
				}
				writer.WriteEndArray();
			}
			else
			{
				// A null serializable class is written as a default one, as Unity's serializer holds no nulls.
				WriteObject(writer, value ?? Activator.CreateInstance(type, true), depth + 1);
			}
		}

		static void WriteFloating(Utf8JsonWriter writer, double value)
		{
			if (double.IsFinite(value))
			{
				writer.WriteNumberValue(value);
			}
			else
			{
				writer.WriteStringValue(double.IsNaN(value) ? "NaN" : value > 0 ? "Infinity" : "-Infinity");
			}
		}

		static void WriteFloating(Utf8JsonWriter writer, float value)
		{
			if (float.IsFinite(value))
			{
				writer.WriteNumberValue(value);
			}
			else
			{
				WriteFloating(writer, (double)value);
			}
		}

		static void ReadObject(JsonElement json, object obj, int depth)
		{
			if (depth > k_maxDepth)
			{
				return;
			}
			foreach (FieldInfo field in Fields(obj.GetType()))
			{
				if (json.TryGetProperty(field.Name, out JsonElement element)
					&& TryRead(element, field.FieldType, field.GetValue(obj), depth, out object value))
				{
					field.SetValue(obj, value);
				}
			}
		}

		/// <summary>Reads a value of the type; false when the JSON does not fit it, so the field stays as it is.</summary>
		static bool TryRead(JsonElement json, Type type, object current, int depth, out object value)
		{
			value = null;
			if (type == typeof(bool))
			{
				if (json.ValueKind != JsonValueKind.True && json.ValueKind != JsonValueKind.False)
				{
					return false;
				}
				value = json.GetBoolean();
				return true;
			}
			if (type == typeof(int) || type == typeof(long) || type.IsEnum)
			{
				if (json.ValueKind != JsonValueKind.Number)
				{
					return false;
				}
				long number = json.TryGetInt64(out long l) ? l : (long)json.GetDouble();
				value = type.IsEnum ? Enum.ToObject(type, number) : type == typeof(int) ? (object)(int)number : number;
				return true;
			}
			if (type == typeof(float) || type == typeof(double))
			{
				double number;
				if (json.ValueKind == JsonValueKind.Number)
				{
					number = json.GetDouble();
				}
				else if (json.ValueKind != JsonValueKind.String || !double.TryParse(json.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
				{
					return false;
				}
				value = type == typeof(float) ? (object)(float)number : number;
				return true;
			}
			if (type == typeof(string))
			{
				if (json.ValueKind != JsonValueKind.String)
				{
					return false;
				}
				value = json.GetString();
				return true;
			}
			if (ElementType(type) is Type element)
			{
				if (json.ValueKind != JsonValueKind.Array)
				{
					return false;
				}
				var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JsonElement item in json.EnumerateArray())
				{
					items.Add(TryRead(item, element, null, depth + 1, out object read) ? read : DefaultOf(element));
				}
				if (type.IsArray)
				{
					Array array = Array.CreateInstance(element, items.Count);
					items.CopyTo(array, 0);
					value = array;
				}
				else
				{
					value = items;
				}
				return true;
			}
			if (json.ValueKind != JsonValueKind.Object)
			{
				return false;
			}
			// A struct arrives boxed, so its fields are written into the box that goes back.
			object target = current ?? Activator.CreateInstance(type, true);
			ReadObject(json, target, depth + 1);
			value = target;
			return true;
		}

		static object DefaultOf(Type type)
		{
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsValueType || IsSerializableClass(type))
			{
				return Activator.CreateInstance(type, true);
			}
			return null;
		}
	}
}
