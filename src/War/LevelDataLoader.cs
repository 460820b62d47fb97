/*
 * Loads every level definition from the Metadata/Levels/ folder at initialisation so levels can be
 * fetched by IDs such as "Level_3".
 */
using CoreFramework;


namespace War
{    
    public sealed class LevelDataLoader : MetadataLoader<LevelData>
    {
        private const string k_metadataFolder = "Metadata/Levels/";


        protected override void Init()
        {
            m_dataPath = k_metadataFolder;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
