/*
 * Lets the player choose with a slider how many achievement points to convert. It shows the banked
 * amount, the unlocked total and a preview of the result. Initialise must run first, since every
 * other method uses the services it caches. RefreshRate stores the "AP" rate from the global bank.
 * SetCurrencyAmount sets the slider range and reapplies the amount chosen last.
 * OnSliderValueChanged clamps and snaps the amount, then updates the button and text. OnConverted
 * is raised only when the chosen amount converts to at least one unit.
 */
using CoreFramework;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FrameworkOverlay
{
  public sealed class CurrencyConversionPanel : MonoBehaviour
  {
    [SerializeField] private Slider m_slider = null;
    [SerializeField] private Button m_convertButton = null;
    [SerializeField] private TextMeshProUGUI m_convertText = null;
    [SerializeField] private TextMeshProUGUI m_totalText = null;
    [SerializeField] private TextMeshProUGUI m_currentText = null;

    private const string k_keyConversion = "Conversion";

    private BankService m_bankService = null;
    private GlobalBankService m_globalBank = null;
    private LocalisationService m_localisationService = null;

    public event Action<int> OnConverted = null;

    private float m_conversionRate = 0f;
    private int m_currentAmount = 0;
    private int m_amountToConvert = 0;

    public void Initialise()
    {
      m_bankService = GlobalDirector.Service<BankService>();
      m_globalBank = GlobalDirector.Service<GlobalBankService>();
      m_localisationService = GlobalDirector.Service<LocalisationService>();
    }

    public void RefreshRate(Action<bool> callback)
    {
      m_globalBank.RetrieveConversionRate("AP", (float conversionRate) =>
      {
        m_conversionRate = conversionRate;
        callback.SafeInvoke(conversionRate != 0f);
      });
    }

    public void SetCurrencyAmount(int currentAmount)
    {
      m_slider.minValue = 0;
      // The new balance becomes both the slider maximum and m_currentAmount. Passing the earlier
      // choice back through OnSliderValueChanged clamps it to this balance.
      m_slider.maxValue = m_currentAmount = currentAmount;

      string text = m_localisationService.GetFrameworkText(@"InBankTextFormat");
      m_currentText.SafeText(string.Format(text, currentAmount));

      OnSliderValueChanged(m_amountToConvert);
    }

    public void SetAchievementsAmount(int achievementsUnlocked, int achievementsAmount)
    {
      string text = m_localisationService.GetFrameworkText(@"TrophiesUnlockedTextFormat");
      m_totalText.SafeText(string.Format(text, achievementsUnlocked, achievementsAmount));
    }

    public void OnSliderValueChanged(float amount)
    {
      // The amount is clamped and rounded: a slider value of 57.6 with 40 points in the bank
      // becomes 40.
      m_amountToConvert = Mathf.RoundToInt(Mathf.Clamp(amount, m_slider.minValue, m_slider.maxValue));
      int convertedAmount = Mathf.FloorToInt(m_amountToConvert * m_conversionRate);

      // Below a rate of 1, the amount is rounded down to the cost of whole converted units: 10
      // points at 0.25 gives 2 units, which snaps to 8 points. A rate of 0 (not yet retrieved)
      // leaves the amount as chosen.
      if (m_conversionRate > 0 && m_conversionRate < 1)
      {
        m_amountToConvert = Mathf.FloorToInt(convertedAmount / m_conversionRate);
      }

      if (m_convertButton != null)
      {
        m_convertButton.interactable = m_amountToConvert > 0;
      }

      if (m_currentAmount > 0)
      {
        // This moves the slider to the snapped amount. It is skipped at 0 points, which would
        // divide by zero.
        m_slider.normalizedValue = (float)m_amountToConvert / m_currentAmount;
      }

      // The preview text also shows the current "credits" balance next to the two amounts.
      int credits = m_bankService.GetBalance("credits");
      string text = m_localisationService.GetFrameworkText(@"ConvertTextFormat");
      m_convertText.SafeText(string.Format(text, m_amountToConvert, convertedAmount, credits));
    }

    public void OnConvertPressed()
    {
      GlobalDirector.Service<AudioService>().PlaySFX(AudioIdentifiers.k_buttonPressed);

      // The converted amount is worked out again from the stored amount and rate. A zero rate, or
      // an amount too small to give one unit, raises no event.
      int convertedAmount = Mathf.FloorToInt(m_amountToConvert * m_conversionRate);

      if (convertedAmount > 0)
      {
        OnConverted.SafeInvoke(m_amountToConvert);
      }
    }
  }
}
