using System;
using System.Collections.Generic;

namespace CoreFramework
{
	/// <summary>A dictionary that a scene holds as a serialized field.</summary>
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
