using CoreFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace FrameworkOverlay
{
  /// <summary>The player's friends, one row each by display name; a tap on a row picks that friend.</summary>
  public sealed class FriendsPageView : PageView
  {
    [SerializeField] private Transform m_friendsHolder = null;

    private List<KeyValuePair<string, ProfileData>> m_friends = new List<KeyValuePair<string, ProfileData>>();

    public event Action<string, ProfileData> OnFriendPressed = null;

    public void RefreshFriends(Dictionary<string, ProfileData> friends)
    {
      m_friendsHolder.DestroyChildren();
      m_friends = friends.ToList();
      foreach (KeyValuePair<string, ProfileData> friend in friends)
      {
        var row = new GameObject(friend.Key, typeof(TextMeshProUGUI));
        row.transform.SetParent(m_friendsHolder, false);
        row.GetComponent<TextMeshProUGUI>().text = friend.Value.GetDisplayName();
      }
    }

    /// <summary>A tap on the friend at that row.</summary>
    public void OnFriendTapped(int row)
    {
      OnFriendPressed.SafeInvoke(m_friends[row].Key, m_friends[row].Value);
    }
  }
}
