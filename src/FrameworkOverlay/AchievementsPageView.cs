/*
 * Shows one group of achievements per visible game, with the logged-in game first, above a panel
 * for converting achievement points. Initialise reads whether conversion is enabled, lays out the
 * panel at once, and builds the groups when game data has loaded, calling back only after that.
 * RefreshAchievements hands each group the models whose game ID matches it and updates the
 * unlocked total. RefreshCurrency tweens the scroll area's top anchor and the conversion panel's
 * alpha to show or hide the panel. Conversions picked in the panel go up through
 * OnPointsConverted, and group presses go up through OnAchievementPressed.
 */
using CoreFramework;
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FrameworkOverlay
{
  public sealed class AchievementsPageView : PageView
  {
    /// <summary>
    /// These values are the scroll area's anchorMax.y with the conversion panel shown (0.675) or
    /// hidden (0.825). The lower value moves the area's top edge down.
    /// </summary>
    private const float k_anchorConversion = 0.675f;
    private const float k_anchorNoConversion = 0.825f;

    private const float k_tweenDuration = 1f;

    [SerializeField] private CurrencyConversionPanel m_currencyPanel = null;
    [SerializeField] private Transform m_achievementGroupsHolder = null;
    [SerializeField] private RectTransform m_scrollableGroups = null;
    [SerializeField] private GameObject m_achievementGroupPrefab = null;
    [SerializeField] private GameObject m_conversionPanel = null;
    [SerializeField] private CanvasGroup m_conversionPanelCanvasGroup = null;
    [SerializeField] private InfoButtonComponent m_infoButtonComponent = null;

    /// <summary>
    /// The tweens are kept so each layout update can stop the running ones before starting new
    /// ones, and so OnDestroy can stop both.
    /// </summary>
    private Tweener m_anchorTween = null;
    private Tweener m_alphaTween = null;

    private List<AchievementGroup> m_achievementGroups = new List<AchievementGroup>();

    /// <summary>
    /// The default applies until Initialise replaces it with the game setting.
    /// </summary>
    private bool m_conversionEnabled = true;

    public event Action<AchievementModel> OnAchievementPressed = null;
    public event Action<int> OnPointsConverted = null;

    private void Awake()
    {
      m_currencyPanel.OnConverted += OnConverted;
    }

    private void OnDestroy()
    {
      // Both tweens animate this view's objects, so they are stopped when it is destroyed.
      m_anchorTween.Stop(false);
      m_alphaTween.Stop(false);
    }

    public void Initialise(Action callback)
    {
      m_currencyPanel.Initialise();

      m_conversionEnabled = GameSettings.Instance().APConversionEnabled;
      // A zero duration sets the layout at once.
      UpdateCurrency(m_conversionEnabled, 0, 0f);

      if (!m_conversionEnabled)
      {
        // With conversion off, the no-conversion text replaces every info body the button had.
        m_infoButtonComponent.m_infoBodies.Clear();
        m_infoButtonComponent.m_infoBodies.Add("FrameworkTutorialAPNoConversion");
      }

      GameDataLoader loader = GlobalDirector.Service<MetadataService>().GetLoader<GameData>() as GameDataLoader;
      loader.OnDataLoaded.CallWhenTriggered(() =>
      {
        CreateAchievementGroups();

        callback.SafeInvoke();
      });
    }

    public void RefreshCurrency(int currentAmount, Action callback = null)
    {
      if (m_conversionEnabled)
      {
        m_currencyPanel.RefreshRate((bool success) =>
        {
          UpdateCurrency(success, currentAmount, k_tweenDuration, callback);
        });
      }
      else
      {
        UpdateCurrency(m_conversionEnabled, currentAmount, k_tweenDuration, callback);
      }
    }

    public void RefreshAchievements(List<AchievementModel> achievements)
    {
      // The unlocked total counts every model passed in, across all games, not only the logged-in
      // game.
      List<AchievementModel> achievementsUnlocked = achievements.FindAll((AchievementModel item) =>
      {
        return item.m_unlocked;
      });

      m_currencyPanel.SetAchievementsAmount(achievementsUnlocked.Count, achievements.Count);

      foreach (AchievementGroup achievementGroup in m_achievementGroups)
      {
        List<AchievementModel> gameAchievements = achievements.FindAll((AchievementModel item) =>
        {
          return item.m_achievementData.m_gameID == achievementGroup.m_gameID;
        });

        achievementGroup.RefreshAchievements(gameAchievements);

        // A game's group shows only while it has achievements.
        achievementGroup.gameObject.SetActive(gameAchievements.Count > 0);
      }
    }

    private void OnConverted(int amount)
    {
      // Amounts of zero or less are dropped here.
      if (amount > 0)
      {
        OnPointsConverted.SafeInvoke(amount);
      }
    }

    private void UpdateCurrency(bool showConversion, int currentAmount, float duration, Action callback = null)
    {
      m_currencyPanel.SetCurrencyAmount(currentAmount);

      if (m_conversionPanel != null)
      {
        // The panel is switched on first so a fade-in is visible. The alpha tween's completion
        // switches it off again if it ends hidden.
        m_conversionPanel.SetActive(true);

        // Set up variables based on whether we want to show the conversion panel or not.
        float anchorEnd = k_anchorConversion;
        float alphaEnd = 1f;

        // The panel also hides with 0 points: conversion enabled and a balance of 0 gives an
        // anchor of 0.825 and an alpha of 0. Overwriting showConversion makes the completion
        // callback use this final choice.
        if (!showConversion || currentAmount == 0)
        {
          anchorEnd = k_anchorNoConversion;
          alphaEnd = 0f;
          showConversion = false;
        }

        Vector2 anchor = new Vector2(m_scrollableGroups.anchorMax.x, anchorEnd);

        m_anchorTween.Stop(false);
        m_anchorTween = m_scrollableGroups.DOAnchorMax(anchor, duration);

        m_alphaTween.Stop(false);
        // The getter and setter tween the canvas group's alpha directly. With a duration of 0, as
        // in Initialise, the end value applies at once.
        m_alphaTween = DOTween.To(() => m_conversionPanelCanvasGroup.alpha, (value) => m_conversionPanelCanvasGroup.alpha = value, alphaEnd, duration).OnComplete(() =>
        {
          m_conversionPanel.SetActive(showConversion);
        });
      }

      // The callback runs as soon as the tweens start, not when they finish.
      callback.SafeInvoke();
    }

    private void CreateAchievementGroups()
    {
      // Earlier groups are unhooked and destroyed first, so a second Initialise doesn't add
      // duplicate groups or handlers.
      foreach (AchievementGroup achievementGroup in m_achievementGroups)
      {
        achievementGroup.OnAchievementPressed -= OnAchievementPressed;
        Destroy(achievementGroup.gameObject);
      }

      m_achievementGroups.Clear();

      GameDataLoader loader = GlobalDirector.Service<MetadataService>().GetLoader<GameData>() as GameDataLoader;
      List<GameData> games = loader.GetVisibleGames();

      // Get currently loaded game.
      string loginGameID = GameSettings.Instance().m_gameID;
      GameData currentGame = loader.GetItem(loginGameID);

      if (currentGame != null)
      {
        // Removing the game before inserting it at index 0 keeps it from appearing twice. If the
        // logged-in game has no data, the visible order stays as it is.
        games.RemoveIfContained(currentGame);
        games.Insert(0, currentGame);
      }

      foreach (GameData gameData in games)
      {
        GameObject group = Instantiate(m_achievementGroupPrefab, m_achievementGroupsHolder);
        group.name = gameData.m_id;

        AchievementGroup achievementGroup = group.GetComponent<AchievementGroup>();
        achievementGroup.Initialise(gameData);
        // This adds the handlers subscribed to the view's event at this moment. Handlers added to
        // the view later don't reach groups that already exist.
        achievementGroup.OnAchievementPressed += OnAchievementPressed;

        m_achievementGroups.Add(achievementGroup);

        if (gameData.m_id == loginGameID)
        {
          // Only the logged-in game's group is marked to expand on refresh.
          achievementGroup.m_expandOnRefresh = true;
        }
      }
    }
  }
}
