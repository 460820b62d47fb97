/*
 * Parsing walks a System.Text.Json document recursively and copies each element into plain .NET
 * values before the document is disposed. Writing runs those values through a type switch into a
 * Utf8JsonWriter. The As* methods coerce loosely typed values, and Convert dispatches to them by
 * target type for each element of AsList and AsDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace CoreFramework.Json
{
	/// <summary>
	/// Parses JSON into JsonDictionary, List&lt;object&gt;, long, double, string, bool and null, writes
	/// those back (object keys in ordinal order, so equal data gives equal text), and converts the
	/// parsed values.
	/// </summary>
	public static class JsonWrapper
	{
		public static object Deserialize(string json)
		{
			// Values are fully copied out inside the using, since element data is invalid once the
			// document is disposed. Malformed text makes Parse throw a JsonException.
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return FromElement(document.RootElement);
			}
		}

		static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dictionary = new JsonDictionary();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dictionary[property.Name] = FromElement(property.Value);
					}
					return dictionary;
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(FromElement).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					// Whole numbers that fit a long come back as long and all others as double: 42
					// gives 42L, while 2.5 and 1e300 give doubles.
					return element.TryGetInt64(out long l) ? (object)l : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object data)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream))
				{
					// The writer is disposed, and so flushed, before the stream is read. Reading
					// inside its using could give incomplete text.
					Write(writer, data);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object data)
		{
			// Case order matters. string comes before IEnumerable so text is not written as an
			// array of chars. ISerializable comes before the collection cases so such types use
			// their own form. IDictionary comes before IEnumerable so dictionaries become objects.
			switch (data)
			{
				case null:
					writer.WriteNullValue();
					break;
				case string s:
					writer.WriteStringValue(s);
					break;
				case bool b:
					writer.WriteBooleanValue(b);
					break;
				case Enum e:
					// Enums are written by name, so AsEnum can read them back.
					writer.WriteStringValue(e.ToString());
					break;
				case int _:
				case long _:
				case short _:
				case byte _:
				case uint _:
					// Only the listed integer types widen to long. ulong, sbyte, ushort and
					// decimal fall through to the string default.
					writer.WriteNumberValue(System.Convert.ToInt64(data));
					break;
				case float f:
					// Going through the float's invariant text keeps its short form, so 0.1f
					// writes 0.1 rather than the wider double value of the same bits.
					writer.WriteNumberValue(double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
					break;
				case double d:
					writer.WriteNumberValue(d);
					break;
				case ISerializable serializable:
					Write(writer, serializable.Serialize());
					break;
				case IDictionary dictionary:
					writer.WriteStartObject();
					// Keys are written in ordinal order of their text, so "B" comes before "a" and
					// equal dictionaries give equal output.
					foreach (object key in dictionary.Keys.Cast<object>().OrderBy(k => k.ToString(), StringComparer.Ordinal))
					{
						writer.WritePropertyName(key.ToString());
						Write(writer, dictionary[key]);
					}
					writer.WriteEndObject();
					break;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list)
					{
						Write(writer, item);
					}
					writer.WriteEndArray();
					break;
				default:
					writer.WriteStringValue(data.ToString());
					break;
			}
		}

		/// <summary>The object as a dictionary; null stays null unless createIfNull asks for an empty one.</summary>
		public static Dictionary<string, object> AsDictionary(object data)
		{
			return AsDictionary(data, false);
		}

		public static Dictionary<string, object> AsDictionary(object data, bool createIfNull)
		{
			switch (data)
			{
				// A Dictionary<string, object>, including JsonDictionary, is returned as is, so
				// changes through the result reach the caller's data. Other dictionaries are
				// copied, with their keys turned to text.
				case Dictionary<string, object> dictionary:
					return dictionary;
				case IDictionary other:
					var copy = new JsonDictionary();
					foreach (DictionaryEntry entry in other)
					{
						copy[entry.Key.ToString()] = entry.Value;
					}
					return copy;
				// A string that looks like a JSON object is parsed and converted. Other strings
				// fall to the default.
				case string json when json.TrimStart().StartsWith("{"):
					return AsDictionary(Deserialize(json), createIfNull);
				default:
					return createIfNull ? new JsonDictionary() : null;
			}
		}

		public static Dictionary<TKey, TValue> AsDictionary<TKey, TValue>(object data)
		{
			var result = new Dictionary<TKey, TValue>();
			Dictionary<string, object> dictionary = AsDictionary(data, true);
			foreach (KeyValuePair<string, object> pair in dictionary)
			{
				// Keys and values go through Convert, so a TKey of int turns key "5" into 5. Keys
				// that convert to the same value keep the last one.
				result[(TKey)Convert(pair.Key, typeof(TKey))] = (TValue)Convert(pair.Value, typeof(TValue));
			}
			return result;
		}

		public static List<T> AsList<T>(object data)
		{
			if (data is List<T> typed)
			{
				// A list of the right type is copied, so changing the result leaves the source
				// alone.
				return new List<T>(typed);
			}
			// Strings are excluded so text is not split into characters. Null or a non-enumerable
			// value gives an empty list.
			if (data is IEnumerable list && !(data is string))
			{
				return list.Cast<object>().Select(item => (T)Convert(item, typeof(T))).ToList();
			}
			return new List<T>();
		}

		public static List<T> AsEnumList<T>(object data)
		{
			return AsList<T>(data);
		}

		/// <summary>An enum from its name or from an enum or integer value.</summary>
		public static T AsEnum<T>(object value)
		{
			return (T)Convert(value, typeof(T));
		}

		public static int AsInt(object data)
		{
			return (int)AsLong(data);
		}

		public static long AsLong(object data)
		{
			switch (data)
			{
				case null:
					return 0;
				case string s:
					// Text that is not a whole number goes through AsFloat and is truncated, so
					// "3.7" gives 3 and "abc" gives 0. A double 3.7 instead reaches
					// Convert.ToInt64, which rounds it to 4.
					return long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : (long)AsFloat(s);
				case bool b:
					return b ? 1 : 0;
				default:
					return System.Convert.ToInt64(data, CultureInfo.InvariantCulture);
			}
		}

		public static float AsFloat(object data)
		{
			switch (data)
			{
				case null:
					return 0f;
				case string s:
					return float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
				case bool b:
					return b ? 1f : 0f;
				default:
					return System.Convert.ToSingle(data, CultureInfo.InvariantCulture);
			}
		}

		public static bool AsBool(object data)
		{
			switch (data)
			{
				case null:
					return false;
				case bool b:
					return b;
				case string s:
					// Only "true" in any case and "1" count as true, so "yes" or "2" is false.
					return s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1";
				default:
					return AsLong(data) != 0;
			}
		}

		public static string AsString(object data)
		{
			switch (data)
			{
				case null:
					return null;
				case string s:
					return s;
				case IDictionary _:
				case IList _:
					// Dictionaries and lists come back as JSON text rather than their type name.
					return Serialize(data);
				default:
					return System.Convert.ToString(data, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Picks a conversion by target type. An unhandled type returns the value unchanged, so the
		/// caller's cast then works only if the value already has that type.
		/// </summary>
		static object Convert(object value, Type type)
		{
			if (type == typeof(object))
			{
				return value;
			}
			if (type == typeof(string))
			{
				return AsString(value);
			}
			if (type.IsEnum)
			{
				if (value is string name)
				{
					// Names match regardless of case, and an unknown name makes Enum.Parse throw.
					return Enum.Parse(type, name, true);
				}
				// Other values become the enum member with that number, so 2L gives the member
				// whose value is 2.
				return Enum.ToObject(type, value is Enum e ? System.Convert.ToInt64(e) : AsLong(value));
			}
			if (type == typeof(int))
			{
				return AsInt(value);
			}
			if (type == typeof(long))
			{
				return AsLong(value);
			}
			if (type == typeof(float))
			{
				return AsFloat(value);
			}
			if (type == typeof(double))
			{
				return (double)AsFloat(value);
			}
			if (type == typeof(bool))
			{
				return AsBool(value);
			}
			return value;
		}

		public static object GetValue(Dictionary<string, object> dictionary, string key)
		{
			dictionary.TryGetValue(key, out object value);
			return value;
		}

		public static object GetValueOrDefault(Dictionary<string, object> dictionary, string key, object defaultValue)
		{
			// A null dictionary gives the default.
			return dictionary != null && dictionary.TryGetValue(key, out object value) ? value : defaultValue;
		}

		/// <summary>A required key: its absence is reported and the default returned.</summary>
		public static object GetValueOrAssert(Dictionary<string, object> dictionary, string key, object defaultValue = null)
		{
			if (dictionary != null && dictionary.TryGetValue(key, out object value))
			{
				return value;
			}
			Debug.Assert(false, "Missing required key: " + key);
			return defaultValue;
		}

		public static object[] CreateJsonArray(int length)
		{
			return new object[length];
		}

		public static object SerializeListOfTypes<T>(List<T> list)
		{
			// Null gives an empty list. Elements are boxed but not converted, and become JSON only
			// when written.
			return list == null ? new List<object>() : list.Cast<object>().ToList();
		}
	}
}
