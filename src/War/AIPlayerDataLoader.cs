/*
 * Loads AI profiles from the AIPlayers metadata folder one at a time as needed and returns a
 * random one.
 */
namespace War
{
	public sealed class AIPlayerDataLoader : CoreFramework.MetadataLoader<AIPlayerData>
	{
		const string k_jsonMetadataFolderPath = "Metadata/AIPlayers/";
		const string k_playerIDFormat = "AI_{0}";
		const int k_playersAmount = 100;

		protected override void Init()
		{
			m_dataPath = k_jsonMetadataFolderPath;
			m_loaderBehaviour = LoaderBehaviour.LoadIndividuallyWhenNeeded;
		}

		public AIPlayerData GetRandomAIPlayer()
		{
			// Unity's integer Random.Range excludes the maximum, so ids run from AI_0 to AI_99.
			int id = UnityEngine.Random.Range(0, k_playersAmount);
			string aiPlayerID = string.Format(k_playerIDFormat, id);
			return GetItem(aiPlayerID);
		}
	}
}
