using UnityEngine;

/// <summary>
/// Scrolls the content vertically so an item's centre sits at the viewport's centre, never past the
/// top.
/// </summary>
public class ScrollRectEnsureVisible : MonoBehaviour
{
    [SerializeField] private RectTransform m_viewport;
    [SerializeField] private RectTransform m_content;

    /// <summary>
    /// The item's offset is the height of the content's active children above it.
    /// </summary>
    public void CenterOnItem(RectTransform item)
    {
        float above = 0;
        foreach (RectTransform child in m_content)
        {
            if (child == item)
                break;
            if (child.gameObject.activeSelf)
                above += child.sizeDelta.y;
        }

        float y = above + item.sizeDelta.y / 2 - m_viewport.sizeDelta.y / 2;
        m_content.anchoredPosition = new Vector2(m_content.anchoredPosition.x, Mathf.Max(y, 0));
    }
}
