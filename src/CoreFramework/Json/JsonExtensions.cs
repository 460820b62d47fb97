/*
 * Each method forwards to the JsonWrapper method of the same name, so calls chain on parsed
 * values, as in data.AsDictionary().GetValue(key).AsInt(). Only AsSerializable adds logic of its
 * own.
 */
using System.Collections.Generic;

namespace CoreFramework.Json
{
	/// <summary>The JsonWrapper conversions as extensions on parsed values.</summary>
	public static class JsonExtensions
	{
		/// <summary>
		/// createIfNull defaults to false here, so a value that is not a dictionary gives null.
		/// </summary>
		public static Dictionary<string, object> AsDictionary(this object data, bool createIfNull = false)
		{
			return JsonWrapper.AsDictionary(data, createIfNull);
		}

		public static int AsInt(this object data)
		{
			return JsonWrapper.AsInt(data);
		}

		public static bool AsBool(this object data)
		{
			return JsonWrapper.AsBool(data);
		}

		public static string AsString(this object data)
		{
			return JsonWrapper.AsString(data);
		}

		public static List<T> AsList<T>(this object data)
		{
			return JsonWrapper.AsList<T>(data);
		}

		public static T AsSerializable<T>(this object data) where T : ISerializable, new()
		{
			// Builds a fresh T with its parameterless constructor and lets it fill itself from the
			// data, such as a parsed JsonDictionary.
			T result = new T();
			result.Deserialize(data);
			return result;
		}

		public static object GetValue(this Dictionary<string, object> dictionary, string key)
		{
			return JsonWrapper.GetValue(dictionary, key);
		}

		public static object GetValueOrDefault(this Dictionary<string, object> dictionary, string key, object defaultValue)
		{
			return JsonWrapper.GetValueOrDefault(dictionary, key, defaultValue);
		}

		public static object GetValueOrAssert(this Dictionary<string, object> dictionary, string key, object defaultValue = null)
		{
			return JsonWrapper.GetValueOrAssert(dictionary, key, defaultValue);
		}
	}
}
