/*
 * Holds one AI opponent profile read from metadata JSON: a display name, picture and cover ids,
 * and the card ids its hand is drawn from. Deserialize reads these four keys, and Serialize
 * returns null.
 */
namespace War
{
	using System.Collections.Generic;
	using CoreFramework.Json;

	public sealed class AIPlayerData : CoreFramework.IMetaDataSerializable, ISerializable
	{
		const string k_keyDisplayName = "DisplayName";
		const string k_keyPictureID = "PictureID";
		const string k_keyCoverID = "CoverID";
		const string k_keyCards = "CardIDs";

		public string m_id { get; set; }
		public string m_displayName { get; set; }
		public string m_pictureID { get; set; }
		public string m_coverID { get; set; }
		public List<string> m_cardIDs { get; set; }

		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dataDict = JsonWrapper.AsDictionary(data, true);
			m_displayName = JsonWrapper.AsString(JsonWrapper.GetValue(dataDict, k_keyDisplayName));
			m_pictureID = JsonWrapper.AsString(JsonWrapper.GetValue(dataDict, k_keyPictureID));
			m_coverID = JsonWrapper.AsString(JsonWrapper.GetValue(dataDict, k_keyCoverID));
			// AIController keeps the ids that are not excluded and have a value for the room's
			// question.
			m_cardIDs = JsonWrapper.AsList<string>(JsonWrapper.GetValue(dataDict, k_keyCards));
		}
	}
}
