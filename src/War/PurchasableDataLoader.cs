/*
 * Loads every purchasable metadata file from the Purchasables folder at initialisation and offers
 * filtering by type.
 */
using System.Collections.Generic;
using CoreFramework;

namespace War
{
    public sealed class PurchasableDataLoader : MetadataLoader<PurchasableData>
    {
        private const string k_jsonMetadataFolderPath = "Metadata/Purchasables/";

        protected override void Init()
        {
            m_dataPath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }

        public List<PurchasableData> GetItemsWithType(string type)
        {
            // This is an exact string match, so an unknown type yields an empty list.
            return GetAllItems().FindAll((data) => data.m_type == type);
        }
    }
}
