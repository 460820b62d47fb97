/*
 * Raises OnBackRequested when OnBackTapped is called; SceneController subscribes to it for back
 * handling.
 */
using CoreFramework;
using System;
using UnityEngine;

namespace War
{
    public abstract class SceneView : MonoBehaviour
    {
        public event Action OnBackRequested = null;

        public void OnBackTapped()
        {
            OnBackRequested.SafeInvoke();
        }
    }
}
