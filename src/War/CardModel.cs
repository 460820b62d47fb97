/*
 * Holds a card's ID and an optional state string, stored as a JSON dictionary with a single
 * "State" key. Serialize leaves the key out while the state is empty. Deserialize keeps the
 * current state when the key is missing, so a fresh model round-trips as an empty dictionary.
 */
using CoreFramework;
using CoreFramework.Json;

namespace War
{
    public sealed class CardModel : IMetaDataSerializable, ISerializable
    {
        private const string k_keyState = "State";
        
        public string m_id { get; set; }
        public string m_state { get; private set; }

        
        public CardModel()
        {
            m_state = string.Empty;
        }

        
        public object Serialize()
        {
            JsonDictionary serializedData = new JsonDictionary();

            if (m_state != string.Empty)
            {
                serializedData[k_keyState] = m_state;
            }

            return serializedData;
        }

        public void Deserialize(object data)
        {
            System.Collections.Generic.Dictionary<string, object> detailsData = JsonWrapper.AsDictionary(data);
            if (detailsData.ContainsKey(k_keyState))
            {
                m_state = JsonWrapper.AsString(JsonWrapper.GetValue(detailsData, k_keyState));
            }
        }
    }
}
