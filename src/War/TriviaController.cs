/*
 * Builds a list of localised trivia strings for a card and pages through it with the view's
 * previous and next buttons. Sort-data trivia uses keys "{cardId}_{SortDataType}", and science
 * trivia uses "{cardId}_Trivia{n}" counting up from 1. Each Show method replaces the list, sets
 * the dot count on the view, resets the index to 0 and displays the first entry. ExcludeType and
 * SetMaxTriviaAmount only affect later calls to GetAvailableTrivia and to the random selection.
 */
using CoreFramework;
using FrameworkOverlay;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace War
{
    public sealed class TriviaController : Controller
    {
        private const string k_triviaFormat = "{0}_{1}";
        private const string k_scienceTriviaFormat = "{0}_Trivia{1}";

        private TriviaView m_triviaView;
        private AudioService m_audioService;
        private LocalisationService m_localisationService;

        private int m_maxTrivia = 3; // The maximum trivia that the players wants to see.
        /// <summary>
        /// Left at its default enum value, this type is still excluded by GetAvailableTrivia.
        /// </summary>
        private SortDataType m_excludedType;

        private List<string> m_availableTrivia = new List<string>();
        /// <summary>
        /// Index into m_availableTrivia. It can go out of range on an empty list, and
        /// UpdateTriviaText guards against that.
        /// </summary>
        private int m_currentTrivia;

        public TriviaController(LocalDirector localDirector, TriviaView triviaView) : base(localDirector)
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_audioService = GlobalDirector.Service<AudioService>();
            m_triviaView = triviaView;

            m_triviaView.ClearTrivia();
            m_triviaView.OnNextTrivia += OnNextTrivia;
            m_triviaView.OnPreviousTrivia += OnPreviousTrivia;
        }

        public void ExcludeType(SortDataType excludedType)
        {
            m_excludedType = excludedType;
        }

        /// <summary>
        /// Sets the maximum trivia the player should see.
        /// </summary>
        /// <param name="amount">Amount.</param>
        public void SetMaxTriviaAmount(int amount)
        {
            m_maxTrivia = amount;
        }

        /// <summary>
        /// Fade the current trivia out.
        /// </summary>
        /// <param name="fadeAmount">Fade amount.</param>
        /// <param name="callback">Callback on complete.</param>
        public void FadeTrivia(float fadeAmount, Action callback = null)
        {
            m_triviaView.FadeTrivia(fadeAmount, callback);
        }

        public void ClearTrivia()
        {
            m_availableTrivia.Clear();
            m_triviaView.ClearTrivia();
        }

        public void ShowTriviaForCard(CardData cardData, SortDataType sortType)
        {
            m_availableTrivia.Clear();
            // Always adds exactly one entry and one dot position, whether or not the key exists.
            m_availableTrivia.Add(GetTrivia(cardData, sortType));
            m_triviaView.SetTriviaAmount(1);
            m_currentTrivia = 0;

            UpdateTriviaText();
        }

        public void ShowTriviaForCard(CardData cardData)
        {
            m_availableTrivia = GetAvailableTrivia(cardData);
            // The dot count is taken before the list is shrunk. For example, 5 matches with a
            // maximum of 3 gives 3 dots.
            m_triviaView.SetTriviaAmount(Mathf.Min(m_maxTrivia, m_availableTrivia.Count));
            m_currentTrivia = 0;

            if (m_availableTrivia.Count > 0)
            {
                // The list is replaced by the result of GetDistinctRandoms with m_maxTrivia. This
                // only happens when there is at least one match.
                m_availableTrivia = CoreFramework.List.GetDistinctRandoms(m_availableTrivia, m_maxTrivia);
                UpdateTriviaText();
            }
        }

        public void ShowScienceTriviaForCard(CardData cardData)
        {
            m_availableTrivia = GetScienceTrivia(cardData);
            m_triviaView.SetTriviaAmount(m_availableTrivia.Count);
            m_currentTrivia = 0;

            UpdateTriviaText();
        }

        public void ShowScienceTriviaForCard(CardData cardData, SortDataType sortType)
        {
            m_availableTrivia.Clear();

            string triviaText = GetTrivia(cardData, sortType);
            // Sort trivia is included only when its localised text exists. Science trivia always
            // follows it.
            if (triviaText != string.Empty)
            {
                m_availableTrivia.Add(triviaText);
            }

            m_availableTrivia.AddRange(GetScienceTrivia(cardData));
            m_triviaView.SetTriviaAmount(m_availableTrivia.Count);
            m_currentTrivia = 0;

            UpdateTriviaText();
        }

        public void ShowAllTriviaForCard(CardData cardData)
        {
            m_availableTrivia = GetScienceTrivia(cardData);
            // Science trivia comes first, then every non-excluded sort trivia, with no cap from
            // m_maxTrivia.
            m_availableTrivia.AddRange(GetAvailableTrivia(cardData));
            m_triviaView.SetTriviaAmount(m_availableTrivia.Count);
            m_currentTrivia = 0;

            UpdateTriviaText();
        }

        private void OnPreviousTrivia()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            // Wraps backwards: with 3 entries, index 0 becomes -1 and then 2. With 0 entries it
            // stays -1 and nothing is shown.
            m_currentTrivia--;
            if (m_currentTrivia < 0)
            {
                m_currentTrivia += m_availableTrivia.Count;
            }

            UpdateTriviaText();
        }

        private void OnNextTrivia()
        {
            m_audioService.PlaySFX(AudioIdentifiers.k_buttonPressed);

            m_currentTrivia++;
            // Wraps forwards only on an exact match with Count. With 3 entries, 2 goes to 3 and
            // then 0.
            if (m_currentTrivia == m_availableTrivia.Count)
            {
                m_currentTrivia = 0;
            }

            UpdateTriviaText();
        }

        private void UpdateTriviaText()
        {
            if (0 <= m_currentTrivia && m_currentTrivia < m_availableTrivia.Count)
            {
                m_triviaView.SetText(m_availableTrivia[m_currentTrivia], m_currentTrivia);
            }
        }

        private List<string> GetScienceTrivia(CardData cardData)
        {
            List<string> availableTrivias = new List<string>();

            int index = 1;
            string scienceTriviaID = string.Format(k_scienceTriviaFormat, cardData.m_id, index);
            // Stops at the first missing index. If _Trivia1 and _Trivia2 exist but _Trivia3 does
            // not, two entries are returned, even if _Trivia4 exists.
            while (m_localisationService.HasText("Names", scienceTriviaID))
            {
                availableTrivias.Add(m_localisationService.GetText("Names", scienceTriviaID));
                scienceTriviaID = string.Format(k_scienceTriviaFormat, cardData.m_id, ++index);
            }

            return availableTrivias;
        }

        private List<string> GetAvailableTrivia(CardData cardData)
        {
            List<string> availableTrivias = new List<string>();

            // Follows the iteration order of m_sortData and skips types without localised text.
            foreach (KeyValuePair<SortDataType, long> kvp in cardData.m_sortData)
            {
                if (kvp.Key != m_excludedType)
                {
                    string triviaID = string.Format(k_triviaFormat, cardData.m_id, kvp.Key.ToString());
                    if (m_localisationService.HasText("Names", triviaID))
                    {
                        availableTrivias.Add(m_localisationService.GetText("Names", triviaID));
                    }
                }
            }

            return availableTrivias;
        }

        private string GetTrivia(CardData cardData, SortDataType sortType)
        {
            // Returns an empty string when the key is missing. Callers use this value to decide
            // whether to add the entry.
            string triviaText = string.Empty;

            string triviaID = string.Format(k_triviaFormat, cardData.m_id, sortType.ToString());
            if (m_localisationService.HasText("Names", triviaID))
            {
                triviaText = m_localisationService.GetText("Names", triviaID);
            }

            return triviaText;
        }
    }
}
