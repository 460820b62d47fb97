using System;
using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;
using TMPro;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>One achievement of one of the studio's games, from Metadata/Achievements.</summary>
	public sealed class AchievementData : IMetaDataSerializable
	{
		public string m_id { get; set; }
		public int m_index { get; private set; }
		public string m_gameID { get; private set; }
		public string m_event { get; private set; }
		public int m_valueInt { get; private set; }
		public string m_valueString { get; private set; }
		public int m_repetition { get; private set; }
		public int m_rewardAmount { get; private set; }

		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data, true);
			m_index = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, "Index", 0));
			m_gameID = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, "GameID", string.Empty));
			m_event = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, "Event", string.Empty));
			m_valueInt = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, "ValueInt", 0));
			m_valueString = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, "ValueString", string.Empty));
			m_repetition = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, "Repetition", 1));
			m_rewardAmount = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, "RewardAmount", 0));
		}
	}

	public sealed class AchievementDataLoader : MetadataLoader<AchievementData>
	{
		protected override void Init()
		{
			m_dataPath = "Metadata/Achievements/";
			m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
		}
	}

	/// <summary>One of the studio's games, from Metadata/Games.</summary>
	public sealed class GameData : IMetaDataSerializable
	{
		public string m_id { get; set; }
		public string m_name { get; private set; }
		public bool m_visible { get; private set; }

		public object Serialize()
		{
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data, true);
			m_name = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, "Name", m_id));
			m_visible = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, "Visible", true));
		}
	}

	public sealed class GameDataLoader : MetadataLoader<GameData>
	{
		protected override void Init()
		{
			m_dataPath = "Metadata/Games/";
			m_loaderBehaviour = LoaderBehaviour.LoadAllAtInit;
		}

		/// <summary>A new list of the games shown to players.</summary>
		public List<GameData> GetVisibleGames()
		{
			return GetAllItems().FindAll(game => game.m_visible);
		}
	}

	/// <summary>The player's progress on one achievement; ordered by game, then index.</summary>
	public sealed class AchievementModel : IComparable<AchievementModel>
	{
		public AchievementData m_achievementData { get; private set; }
		public bool m_unlocked;
		public int m_currentRepetitions;
		public int m_currentValue;

		public void SetData(AchievementData achievementData)
		{
			m_achievementData = achievementData;
		}

		/// <summary>From 0 to 1: the value reached for a one-off value goal, else the repetitions done.</summary>
		public float GetProgressPercentage()
		{
			if (m_unlocked)
			{
				return 1f;
			}
			if (m_achievementData.m_repetition == 1 && m_achievementData.m_valueInt > 0)
			{
				return Mathf.Clamp01((float)m_currentValue / m_achievementData.m_valueInt);
			}
			return Mathf.Clamp01((float)m_currentRepetitions / Math.Max(1, m_achievementData.m_repetition));
		}

		public int CompareTo(AchievementModel other)
		{
			int byGame = string.CompareOrdinal(m_achievementData.m_gameID, other.m_achievementData.m_gameID);
			return byGame != 0 ? byGame : m_achievementData.m_index.CompareTo(other.m_achievementData.m_index);
		}
	}

	/// <summary>One game's achievements on the achievements page, each a row with its progress.</summary>
	public class AchievementGroup : MonoBehaviour
	{
		const string k_progressFormat = "{0}%";

		[SerializeField]
		TextMeshProUGUI m_titleText = null;
		[SerializeField]
		RectTransform m_achievementsHolder = null;

		public string m_gameID;
		public bool m_expandOnRefresh;

		List<AchievementModel> m_achievements = new List<AchievementModel>();

		public event Action<AchievementModel> OnAchievementPressed;

		public void Initialise(GameData gameData)
		{
			m_gameID = gameData.m_id;
			m_titleText.SafeText(gameData.m_name);
		}

		public void RefreshAchievements(List<AchievementModel> achievements)
		{
			m_achievements = achievements;
			m_achievementsHolder.DestroyChildren();
			LocalisationService localisation = GlobalDirector.Service<LocalisationService>();
			foreach (AchievementModel achievement in achievements)
			{
				var row = new GameObject(achievement.m_achievementData.m_id, typeof(TextMeshProUGUI));
				row.transform.SetParent(m_achievementsHolder, false);
				row.GetComponent<TextMeshProUGUI>().text = localisation.GetText("Achievements", achievement.m_achievementData.m_id) + " "
					+ string.Format(k_progressFormat, Mathf.FloorToInt(achievement.GetProgressPercentage() * 100f));
			}
		}

		/// <summary>A tap on the achievement at that row.</summary>
		public void OnAchievementTapped(int row)
		{
			OnAchievementPressed.SafeInvoke(m_achievements[row]);
		}
	}
}
