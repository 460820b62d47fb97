using CoreFramework;
using CoreFramework.Json;

using System;
using System.Collections.Generic;

namespace FrameworkOverlay
{
  /// <summary>
  /// Holds one model per achievement across every game, keyed by game ID plus index, and keeps the
  /// server copy in step through two stores: per-game repetition counts in player data and unlocked
  /// indices in global data.
  /// </summary>
  public sealed class AchievementService : Service
  {
    /// <summary>
    /// The server player data key that contains achievement information.
    /// </summary>
    private const string k_keyAchievements = "Achievements";

    private AchievementDataLoader m_achievementLoader = null;
    private ServerDataService m_serverDataService = null;
    private LoginService m_loginService = null;
    private MetricsService m_metricsService = null;
    private ConnectionService m_connectionService = null;
    private ProfileService m_profileService = null;
    private PopupService m_popupService = null;

    /// <summary>
    /// Filled once the achievement loader fires, so every lookup returns null or empty until then.
    /// </summary>
    private List<AchievementModel> m_achievementModels = new List<AchievementModel>();

    /// <summary>
    /// Has there been any changes to the achievement models.
    /// </summary>
    public bool m_achievementsUpdated { get; private set; }
    /// <summary>
    /// Whether achievements unlocked via log event will be displayed in a toast.
    /// </summary>
    public bool m_toastsActive = true;

    /// <summary>
    /// The ID of which toast to display when an achievement is unlocked via log event.
    /// </summary>
    public string m_toastID = PopupIdentifiers.k_toastAchievement;

    /// <summary>
    /// Called after achievements have been updated.
    /// </summary>
    public event Action OnAchievementsUpdated = null;
    /// <summary>
    /// Called after achievements have been changed.
    /// </summary>
    public event Action<List<AchievementModel>> OnAchievementsChanged = null;

    /// <summary>
    /// Has the data been requested to be unlocked in the game data.
    /// </summary>
    private bool m_unlockAchievementsRequested = false;

    public override void OnCompleteInitialisation()
    {
      m_achievementsUpdated = false;

      // Load the achievements data and only continue once loaded.
      m_achievementLoader = GlobalDirector.Service<MetadataService>().GetLoader<AchievementData>() as AchievementDataLoader;
      // Models are created in OnAchievementsLoaded, so a refresh that lands before this fires
      // finds no models and drops the server values.
      m_achievementLoader.OnDataLoaded.CallWhenTriggered(OnAchievementsLoaded);

      // Cache required sevices.
      m_serverDataService = GlobalDirector.Service<ServerDataService>();
      m_loginService = GlobalDirector.Service<LoginService>();
      m_metricsService = GlobalDirector.Service<MetricsService>();
      m_profileService = GlobalDirector.Service<ProfileService>();
      m_popupService = GlobalDirector.Service<PopupService>();
      m_connectionService = GlobalDirector.Service<ConnectionService>();

      // Refresh the achievements as soon as it connects.
      m_connectionService.CallWhenConnected(RefreshAchievements);
    }

    public override void ServiceUpdate()
    {
      // If we have requested achievements to be unlocked, do so here.
      if (m_unlockAchievementsRequested)
      {
        // Cleared before the upload so that an unlock raised during UpdateUnlockedAchievements is
        // picked up on the next update instead of being lost.
        m_unlockAchievementsRequested = false;
        UpdateUnlockedAchievements();
      }
    }

    /// <summary>
    /// Finds and returns the achievement model of the specified index and/or game ID, otherwise returns null.
    /// </summary>
    public AchievementModel GetAchievement(int index, string gameID = "")
    {
      // An empty or null game ID means the currently logged-in game; the same rule holds for every
      // lookup below.
      string requestedGameID = string.IsNullOrEmpty(gameID) ? m_loginService.m_gameID : gameID;
      return m_achievementModels.Find((AchievementModel item) =>
      {
        return item.m_achievementData.m_index == index && item.m_achievementData.m_gameID == requestedGameID;
      });
    }

    /// <summary>
    /// Returns all achievement models generated.
    /// </summary>
    public List<AchievementModel> GetAchievements()
    {
      return m_achievementModels;
    }

    /// <summary>
    /// Returns all unlocked achievements from the specified game.
    /// </summary>
    public List<AchievementModel> GetUnlockedAchievements(string gameID = "")
    {
      string requestedGameID = string.IsNullOrEmpty(gameID) ? m_loginService.m_gameID : gameID;
      return m_achievementModels.FindAll((AchievementModel item) =>
      {
        return item.m_unlocked && item.m_achievementData.m_gameID == requestedGameID;
      });
    }

    /// <summary>
    /// Returns all achievement models for the specified game.
    /// </summary>
    public List<AchievementModel> GetAchievementsForGame(string gameID = "")
    {
      string requestedGameID = string.IsNullOrEmpty(gameID) ? m_loginService.m_gameID : gameID;
      return m_achievementModels.FindAll((AchievementModel item) =>
      {
        return item.m_achievementData.m_gameID == requestedGameID;
      });
    }

    /// <summary>
    /// Returns the numerical achievement progress of the specified index and/or game ID.
    /// Returns 0 if no achievement was found.
    /// </summary>
    public int GetAchievementProgress(int index, string gameID = "")
    {
      int returnValue = 0;
      AchievementModel achievementModel = GetAchievement(index, gameID);

      if (achievementModel != null)
      {
        returnValue = achievementModel.m_currentRepetitions;
      }

      return returnValue;
    }

    /// <summary>
    /// Returns the percentaged achievement progress of the specified index and/or game ID.
    /// Returns 0 if no achievement was found.
    /// </summary>
    public float GetAchievementProgressPercentage(int index, string gameID = "")
    {
      float returnValue = 0f;
      AchievementModel achievementModel = GetAchievement(index, gameID);

      if (achievementModel != null)
      {
        returnValue = achievementModel.GetProgressPercentage();
      }

      return returnValue;
    }

    /// <summary>
    /// Returns whether or not the specified achievement has been unlocked.
    /// Returns false if no achievement was found.
    /// </summary>
    public bool IsAchievementUnlocked(int index, string gameID = "")
    {
      bool returnValue = false;
      AchievementModel achievementModel = GetAchievement(index, gameID);

      if (achievementModel != null)
      {
        returnValue = achievementModel.m_unlocked;
      }

      return returnValue;
    }

    /// <summary>
    /// Progress all achievements with the specified event ID by the specified repetitions.
    /// </summary>
    public void LogEvent(string eventID, int repetitions = 1)
    {
      // Only models that are still locked in the current game are matched, so an unlocked
      // achievement never gains further progress or grants its reward a second time.
      List<AchievementModel> achievements = m_achievementModels.FindAll((AchievementModel item) =>
      {
        return item.m_achievementData.m_gameID == m_loginService.m_gameID && !item.m_unlocked && item.m_achievementData.m_event == eventID;
      });

      AddProgress(achievements, repetitions);
    }

    /// <summary>
    /// Progress all achievements with the specified event ID and value (int) by the specified repetitions.
    /// </summary>
    public void LogEventWithValue(string eventID, int value, int repetitions = 1)
    {
      List<AchievementModel> achievements = m_achievementModels.FindAll((AchievementModel item) =>
      {
        // Unlike the string overload, the logged value only needs to reach the threshold, so
        // logging 10 advances achievements whose value is 5 or 10.
        return item.m_achievementData.m_gameID == m_loginService.m_gameID && !item.m_unlocked && item.m_achievementData.m_event == eventID && item.m_achievementData.m_valueInt <= value;
      });

      AddProgress(achievements, repetitions);
    }

    /// <summary>
    /// Progress all achievements with the specified event ID and value (string) by the specified repetitions.
    /// </summary>
    public void LogEventWithValue(string eventID, string value, int repetitions = 1)
    {
      List<AchievementModel> achievements = m_achievementModels.FindAll((AchievementModel item) =>
      {
        return item.m_achievementData.m_gameID == m_loginService.m_gameID && !item.m_unlocked && item.m_achievementData.m_event == eventID && item.m_achievementData.m_valueString == value;
      });

      AddProgress(achievements, repetitions);
    }

    public void RefreshAchievements(Action callback)
    {
      // Only request updated achievement progression if we have retrieved the latest player data.
      m_profileService.RetrieveAccountInfo((ProfileData profileData) =>
      {
        m_serverDataService.RetrievePlayerUserData(k_keyAchievements, (Dictionary<string, object> dictionary) =>
        {
          // Progress achievements.
          foreach (KeyValuePair<string, object> pair in dictionary)
          {
            // Keys are saved as index strings by RequestAchievementsProgressed; a key that is not
            // an integer makes int.Parse throw inside the callback.
            int index = int.Parse(pair.Key);
            int repetition = JsonWrapper.AsInt(pair.Value);

            // This applies to the logged-in game only, so the counts in this dictionary are taken
            // to belong to that game.
            SetAchievementRepetition(index, repetition);
          }

          // Unlock achievements.
          foreach (GameDetailData game in profileData.m_gamesDetail)
          {
            foreach (int index in game.m_achievementsUnlocked)
            {
              // These unlocks come from the server and cause no toast, metrics or deposit, so
              // rewards are never granted again on refresh.
              SetAchievementUnlocked(index, game.m_gameID);
            }
          }

          // The server state was just loaded, so the upload request raised by the unlocks above is
          // dropped.
          m_unlockAchievementsRequested = false;
          m_achievementsUpdated = true;

          // The failure branch also calls back, but it leaves m_achievementsUpdated unset, so
          // pages waiting on OnAchievementsUpdated still get notified.
          callback.SafeInvoke();

        }, () =>
        {
          callback.SafeInvoke();
        });
      }, false);
    }

    /// <summary>
    /// Sets the specified achievement progress and sets it to unlocked if progress is more than or equals repetition.
    /// </summary>
    public void SetAchievementRepetition(int index, int repetition)
    {
      AchievementModel achievementModel = GetAchievement(index, m_loginService.m_gameID);

      if (achievementModel != null)
      {
        achievementModel.m_currentRepetitions = repetition;

        // Progress is clamped to the target, so with a target of 3 a stored value of 7 shows as 3
        // and unlocks.
        if (achievementModel.m_currentRepetitions >= achievementModel.m_achievementData.m_repetition)
        {
          achievementModel.m_currentRepetitions = achievementModel.m_achievementData.m_repetition;
          SetAchievementUnlocked(index, m_loginService.m_gameID);
        }
      }
    }

    /// <summary>
    /// Sets the specified achievement int value and sets it to unlocked if the int value is more than or equals the value and its repetition is equal to 1.
    /// </summary>
    public void SetAchievementIntValue(int index, int intValue)
    {
      AchievementModel achievementModel = GetAchievement(index, m_loginService.m_gameID);

      if (achievementModel != null && !achievementModel.m_unlocked)
      {
        achievementModel.m_currentValue = intValue;

        // Only single-repetition achievements unlock by value; for the others this just records
        // the value.
        if (achievementModel.m_achievementData.m_repetition == 1 && intValue >= achievementModel.m_achievementData.m_valueInt)
        {
          achievementModel.m_currentValue = achievementModel.m_achievementData.m_valueInt;
          SetAchievementUnlocked(index, m_loginService.m_gameID);
        }
      }
    }

    public void ClearAchievements()
    {
      for (int i = 0; i < m_achievementModels.Count; i++)
      {
        // This uses GameSettings rather than the login game ID, while the progress upload below
        // filters by the login game, so both IDs need to match for the reset to be consistent.
        if (m_achievementModels[i].m_achievementData.m_gameID == GameSettings.Instance().m_gameID)
        {
          m_achievementModels[i].m_unlocked = false;
          m_achievementModels[i].m_currentRepetitions = 0;
          m_achievementModels[i].m_currentValue = 0;
        }
      }

      UpdateUnlockedAchievements();
      RequestAchievementsProgressed();

      m_achievementsUpdated = true;
    }

    private void OnAchievementsLoaded()
    {
      List<AchievementData> achievements = m_achievementLoader.GetAllItems();

      foreach (AchievementData achievementData in achievements)
      {
        AchievementModel achievementModel = new AchievementModel();
        achievementModel.SetData(achievementData);

        m_achievementModels.Add(achievementModel);
      }

      // Relies on AchievementModel being comparable; the order decides the list that
      // GetAchievements hands out.
      m_achievementModels.Sort();
    }

    private string GetAchievementID(int index)
    {
      return GetAchievementID(m_loginService.m_gameID, index);
    }

    private string GetAchievementID(string gameID, int index)
    {
      // Plain concatenation, so game "g1" with index 12 gives "g112".
      return gameID + index;
    }

    private void RefreshAchievements()
    {
      RefreshAchievements(() => OnAchievementsUpdated.SafeInvoke());
    }

    private void SetAchievementUnlocked(int index, string gameID)
    {
      AchievementModel achievementModel = GetAchievement(index, gameID);

      if (achievementModel != null)
      {
        // Forcing progress to the target keeps progress percentages at full for achievements
        // unlocked by the server.
        achievementModel.m_currentRepetitions = achievementModel.m_achievementData.m_repetition;
        achievementModel.m_unlocked = true;
        m_unlockAchievementsRequested = true;
      }
    }

    private void RequestAchievementsProgressed()
    {
      JsonDictionary achievements = new JsonDictionary();
      List<AchievementModel> achievementModels = GetAchievementsForGame(string.Empty);

      foreach (AchievementModel achievementModel in achievementModels)
      {
        // Sends every achievement of the game, whether changed or not, so the server copy is
        // replaced in full each time.
        achievements.Add(achievementModel.m_achievementData.m_index.ToString(), achievementModel.m_currentRepetitions);
      }

      m_serverDataService.UpdateUserData(k_keyAchievements, achievements, null);
    }

    private void RequestAchievementsUnlocked(List<AchievementModel> achievements)
    {
      int totalReward = 0;

      foreach (AchievementModel achievementModel in achievements)
      {
        // Points are added up so that one batch of unlocks makes a single deposit, while metrics
        // are still logged for each achievement.
        totalReward += achievementModel.m_achievementData.m_rewardAmount;

        if (achievementModel.m_achievementData.m_rewardAmount > 0)
        {
          m_metricsService.LogSourceAPEvent(achievementModel.m_achievementData.m_rewardAmount, MetricsIdentifiers.k_typeAchievement, achievementModel.m_achievementData.m_id);
        }
      }

      if (totalReward > 0)
      {
        GlobalDirector.Service<BankService>().Deposit("AP", totalReward);
      }

      UpdateUnlockedAchievements();

      OnAchievementsChanged.SafeInvoke(achievements);
    }

    private void UpdateUnlockedAchievements()
    {
      string gameID = GameSettings.Instance().m_gameID;
      JsonDictionary achievementData = new JsonDictionary();
      List<AchievementModel> unlockedAchievements = GetUnlockedAchievements(gameID);
      // Only indices are sent, and they are rebuilt from the full unlocked set each time rather
      // than sent as a delta.
      object[] achievementsUnlocked = JsonWrapper.CreateJsonArray(unlockedAchievements.Count);

      for (int i = 0; i < unlockedAchievements.Count; i++)
      {
        achievementsUnlocked[i] = unlockedAchievements[i].m_achievementData.m_index;
      }

      achievementData.Add(k_keyAchievements, achievementsUnlocked);

      m_serverDataService.UpdateGlobalData(gameID, achievementData, null);
    }

    private void AddProgress(List<AchievementModel> achievements, int repetitions = 1)
    {
      bool progressChanged = false;
      List<AchievementModel> achievementsUnlocked = new List<AchievementModel>();

      foreach (AchievementModel achievement in achievements)
      {
        // No upper bound is checked before adding; the clamp below brings progress back to the
        // target once it is reached.
        achievement.m_currentRepetitions += repetitions;

        if (achievement.m_currentRepetitions >= achievement.m_achievementData.m_repetition)
        {
          achievement.m_currentRepetitions = achievement.m_achievementData.m_repetition;
          achievement.m_unlocked = true;

          achievementsUnlocked.Add(achievement);

          if (m_toastsActive)
          {
            // The cast assumes the popup for m_toastID is a ToastAchievement; any other popup type
            // gives null and fails on the next line.
            ToastAchievement toastAchievement = m_popupService.QueueToastPopup(m_toastID) as ToastAchievement;
            toastAchievement.Initialise(achievement.m_achievementData);
          }
        }

        // Set for every matched model, so an empty list causes no server write.
        progressChanged = true;
      }

      if (progressChanged)
      {
        RequestAchievementsProgressed();
      }

      if (achievementsUnlocked.Count > 0)
      {
        RequestAchievementsUnlocked(achievementsUnlocked);
      }
    }
  }
}
