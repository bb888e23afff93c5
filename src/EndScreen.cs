using UnityEngine;

/// <summary>
/// Sits on an active object and shows its hidden panel, e.g. after a skip that followed a hint.
/// </summary>
public class EndScreen : MonoBehaviour
{
    [SerializeField] private GameObject m_panel;

    public void ShowEndScreen()
    {
        m_panel.SetActive(true);
    }
}
