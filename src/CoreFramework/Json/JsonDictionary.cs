using System.Collections.Generic;

namespace CoreFramework.Json
{
	/// <summary>A JSON object as the parser gives it and as Serialize writes it.</summary>
	public class JsonDictionary : Dictionary<string, object>
	{
		public JsonDictionary()
		{
		}
	}
}
