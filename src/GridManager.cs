/*
 * Builds and refreshes a scrollable level-select grid. The configured groups are sorted by their
 * required completed-level count and laid out with two levels per button, and each group after the
 * first is preceded by a requirements banner. PopulateList instantiates the banners and buttons
 * once. Show calls PopulateList while the button list is empty, then walks the same sorted groups
 * again and reuses the stored banners and buttons by index, so both passes must produce the same
 * order and count. Show ends by starting a coroutine that scrolls toward the first incomplete
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tabtale;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    [SerializeField] private ButtonBehaviour m_levelPrefab;
    [SerializeField] private RequirementsUpdater m_requirementsPrefab;
    [SerializeField] private RectTransform m_gridContent;

    /// <summary>
    /// Holds one banner per group after the first, so group g maps to index g - 1 in Show.
    /// </summary>
    private List<RequirementsUpdater> requirementsUpdaters = new List<RequirementsUpdater>();
    private List<ButtonBehaviour> buttonLevels = new List<ButtonBehaviour>();

    public void PopulateList()
    {
        // The sort fixes g, which is also the PlayerPrefs key suffix and the group index handed to
        // each button.
        List<LevelData.GroupData> groups = GameManager.Instance.levelsConfig.AllGroups.OrderBy(x => x.requiredLevels).ToList();

        int levelsCompleted = GameManager.Instance.LevelsCompleted;
        int currentLevel = 0;
        for (int g = 0; g < groups.Count; g++)
        {
            LevelData.GroupData group = groups[g];
            
            
            // Seeds a zero score for the group the first time; LevelManager later adds completion
            // bits to this same "Level"+g key.
            if (!PlayerPrefs.HasKey("Level" + g))
                PlayerPrefs.SetInt("Level" + g, 0);
            
            
            if (g != 0)
            {
               var updater = Instantiate(m_requirementsPrefab,m_gridContent,false);
               updater.UpdateInfo(group,levelsCompleted);
               requirementsUpdaters.Add(updater);
            }

            // Steps by two: a group of 5 levels yields buttons for (0,1), (2,3) and (4,null), and
            // currentLevel advances by 2, 2 and 1, ending 5 higher.
            for (int i = 0; i <= group.AllLevels.Count - 1; i += 2)
            {
                bool noSecondLevel = i + 1 >= group.AllLevels.Count;
                var levelButton = Instantiate(m_levelPrefab, m_gridContent, false);
                // The group is unlocked once LevelsCompleted reaches its requiredLevels;
                // currentLevel is the running index, across all groups, of this button's first
                // level.
                levelButton.UpdateInfo(levelsCompleted >= group.requiredLevels, g,currentLevel, new LevelData.GroupData.LevelConfig[] { group.AllLevels[i], noSecondLevel ? null : group.AllLevels[i + 1] });
                buttonLevels.Add(levelButton);
                
                currentLevel += noSecondLevel ? 1 : 2;
            }
        }
    }


    public IEnumerator CenterOnCurrentLevel()
    {
        yield return null;
        // If every level is completed, FirstOrDefault gives null and IndexOf gives -1, which Max
        // clamps to 0; otherwise the button just before the first incomplete one is centred.
        var currentLevel = buttonLevels.FirstOrDefault(l => !l.levelCompleted);
        var which = buttonLevels.IndexOf(currentLevel);
        currentLevel = buttonLevels[Mathf.Max(which - 1, 0)];
        if (currentLevel != null)
        {
            GetComponentInChildren<ScrollRectEnsureVisible>().CenterOnItem(currentLevel.GetComponent<RectTransform>());
        }
    }
    public void Show()
    {
        if (buttonLevels.Count == 0)
            PopulateList();
        
        List<LevelData.GroupData> groups = GameManager.Instance.levelsConfig.AllGroups.OrderBy(x => x.requiredLevels).ToList();

        int levelsCompleted = GameManager.Instance.LevelsCompleted;
        int currentButton = 0;
        int currentLevel = 0;
        for (int g = 0; g < groups.Count; g++)
        {
            LevelData.GroupData group = groups[g];

            // Banner g - 1 belongs to group g, matching the order PopulateList created them in.
            if (g != 0)
                requirementsUpdaters[g - 1].UpdateInfo(group, levelsCompleted);

            for (int i = 0; i <= group.AllLevels.Count - 1; i += 2)
            {
                bool noSecondLevel = i + 1 >= group.AllLevels.Count;
                // Unlike PopulateList, the debug flag DebugToggleLevels.showAllLevels also unlocks
                // every group here.
                buttonLevels[currentButton].UpdateInfo(levelsCompleted >= group.requiredLevels || DebugToggleLevels.showAllLevels, g,currentLevel, new LevelData.GroupData.LevelConfig[] { group.AllLevels[i], noSecondLevel ? null : group.AllLevels[i + 1] });
                currentButton++;

                currentLevel += noSecondLevel ? 1 : 2;
            }
        }

        StartCoroutine(CenterOnCurrentLevel());
    }
}
