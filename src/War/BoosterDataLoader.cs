/*
 * Points the generic metadata loader at the booster JSON folder and asks it to load every booster
 * as soon as it initialises.
 */
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class BoosterDataLoader : MetadataLoader<BoosterData>
    {
		private const string k_jsonMetadataFolderPath = "Metadata/Boosters";

		public BoosterDataLoader()
		{
        }

        protected override void Init()
        {
            m_dataPath = k_jsonMetadataFolderPath;
            m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
        }
    }
}
