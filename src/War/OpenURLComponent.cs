/*
 * Opens the serialized URL through Application.OpenURL when OpenURL is called, ignoring an empty
 * URL.
 */
using UnityEngine;

namespace War
{
public sealed class OpenURLComponent : MonoBehaviour
{
    [SerializeField] private string m_url = string.Empty;

    public void OpenURL()
    {
        if (m_url != string.Empty)
        {
            Application.OpenURL(m_url);
        }
    }
}
}
