using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One grid entry for up to two levels. UpdateInfo runs again on every Show, so it replaces the
/// click listeners instead of adding to them.
/// </summary>
public class ButtonBehaviour : MonoBehaviour
{
    [SerializeField] private Button[] m_buttons;
    [SerializeField] private Text[] m_numbers;
    [SerializeField] private GameObject[] m_passed;
    [SerializeField] private GameObject m_locked;

    public bool levelCompleted { get; private set; }

    /// <summary>
    /// firstLevel is the grid's running index k of the first slot; the level loads as index k + 1,
    /// which titles it "Level k" and keeps bit k of the group's mask. A null second level hides its
    /// slot.
    /// </summary>
    public void UpdateInfo(bool unlocked, int groupIndex, int firstLevel, LevelData.GroupData.LevelConfig[] levels)
    {
        int score = PlayerPrefs.GetInt("Level" + groupIndex, 0);
        levelCompleted = true;
        m_locked.SetActive(!unlocked);

        for (int i = 0; i < m_buttons.Length; i++)
        {
            bool shown = levels[i] != null;
            m_buttons[i].gameObject.SetActive(shown);
            if (!shown)
                continue;

            int level = firstLevel + i;
            bool passed = GameManager.Instance.IsBitSet(score, level);
            levelCompleted &= passed;
            m_numbers[i].text = level.ToString();
            m_passed[i].SetActive(passed);
            m_buttons[i].interactable = unlocked;
            m_buttons[i].onClick.RemoveAllListeners();
            if (unlocked)
                m_buttons[i].onClick.AddListener(() => GameManager.Instance.LoadLevel(groupIndex, level + 1, false));
        }
    }
}
