/*
 * Serializable data shapes exchanged as JSON between peers: a player's identity and looks, the
 * room setup with placed and excluded card ids, and one card placement. JsonUtility serializes
 * these public fields, so renaming a field changes its JSON key, and peers that still use the old
 * name stop reading it.
 */
using CoreFramework;
using FrameworkOverlay;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace War
{
    [Serializable]
    public sealed class ServerPlayerInfo
    {
	    public string m_playerID = string.Empty;
        public string m_playerName = string.Empty;
        public string m_playerPicture = string.Empty;
        public string m_coverID = string.Empty;
    }

    [Serializable]
    public sealed class ServerRoomData
    {
        public SortDataType m_question;
        public string m_reference = string.Empty;

        public List<string> m_placedCards = new List<string>();
        public List<string> m_excludedCards = new List<string>();
    }

    [Serializable]
    public sealed class ServerCardPlacement
    {
        public string m_cardID = string.Empty;
        public int m_placementIndex;
        public bool m_wellPlaced;
    }
}
