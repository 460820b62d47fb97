/*
 * Describes one cover read from metadata: its path, index, whether it can be bought, and its costs
 * and rewards. CoverDataLoader reads every cover from one metadata folder when it initialises and
 * can return only the buyable ones.
 */
using System.Collections.Generic;

using CoreFramework;
using CoreFramework.Json;
using FrameworkOverlay;

namespace War
{
	/// <summary>
	/// The data associated with a cover.
	/// </summary>
	public sealed class CoverData : IMetaDataSerializable, ISerializable
	{
		private const string k_keyIndex = "Index";
		private const string k_keyCoverPath = "CoverPath";
		private const string k_keyCanBuy = "CanBuy";
		private const string k_keyCosts = "Costs";
		private const string k_keyRewards = "Rewards";

		public string m_id
		{
			get;
			set;
		}

		public string m_coverPath
		{
			get;
			set;
		}

		public int m_index
		{
			get;
			set;
		}

		public bool m_canBuy
		{
			get;
			set;
		}

		public CostsContainer m_costs
		{
			get;
			private set;
		}

		public RewardsContainer m_rewards
		{
			get;
			private set;
		}

		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = data.AsDictionary(true);

			// CoverPath and Index are required and go through GetValueOrAssert, while CanBuy falls
			// back to true when absent.
			m_coverPath = dictionary.GetValueOrAssert(k_keyCoverPath).AsString();
			m_index = dictionary.GetValueOrAssert(k_keyIndex).AsInt();
			m_canBuy = dictionary.GetValueOrDefault(k_keyCanBuy, true).AsBool();
			// Costs and rewards start as empty containers so they are not null when their keys are
			// missing; a present key replaces them with the deserialized container.
			m_costs = new CostsContainer();
			if (dictionary.ContainsKey(k_keyCosts))
			{
				m_costs = dictionary.GetValue(k_keyCosts).AsSerializable<CostsContainer>();
			}

			m_rewards = new RewardsContainer();
			if (dictionary.ContainsKey(k_keyRewards))
			{
				m_rewards = dictionary.GetValue(k_keyRewards).AsSerializable<RewardsContainer>();
			}
		}
	}

	public sealed class CoverDataLoader : MetadataLoader<CoverData>
	{
		private const string k_jsonMetadataFolderPath = "Metadata/Covers";

		protected override void Init()
		{
			m_dataPath = k_jsonMetadataFolderPath;
			m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
		}

		// Returns only the covers that can be bought.
		public List<CoverData> GetAllUnlockables()
		{
			// Filters on m_canBuy, which is true for any cover whose data leaves out CanBuy.
			return GetAllItems().FindAll((CoverData item) =>
			{
				return item.m_canBuy;
			});
		}
	}
}
