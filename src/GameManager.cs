using System.Linq;
using Tabtale;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives from the title scene on and holds the level and skin configs. Loads the main menu and the
/// levels, handing each level its group and index once it is loaded.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public LevelData levelsConfig;
    public MaterialSkin boardSkins;
    public MaterialSkin stringSkins;
    public PrefabSkin pinSkins;

    private int m_loadingGroup = -1;
    private int m_loadingLevel = -1;
    private bool m_showLoading;

    /// <summary>
    /// Counts the set bits over every group's "Level" mask, e.g. masks 3 and 16 give 3.
    /// </summary>
    public int LevelsCompleted
    {
        get
        {
            int count = 0;
            for (int g = 0; g < levelsConfig.AllGroups.Count; g++)
            {
                int score = PlayerPrefs.GetInt("Level" + g, 0);
                for (int bit = 0; bit < 32; bit++)
                {
                    if (IsBitSet(score, bit))
                        count++;
                }
            }
            return count;
        }
    }

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
        Vibrations.InitIphoneHaptic();
    }

    public bool IsBitSet(int value, int bit)
    {
        return (value & (1 << bit)) != 0;
    }

    public void LoadMainMenu()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// The level is the 1-based running index over the groups sorted by requiredLevels, as the grid
    /// counts them.
    /// </summary>
    public void LoadLevel(int groupIndex, int levelIndex, bool showLoading)
    {
        var levels = levelsConfig.AllGroups.OrderBy(x => x.requiredLevels).SelectMany(x => x.AllLevels).ToList();
        m_loadingGroup = groupIndex;
        m_loadingLevel = levelIndex;
        m_showLoading = showLoading;
        if (showLoading)
            LoadingCanvas.Toggle(true);
        SceneManager.LoadScene(levels[levelIndex - 1].scene);
    }

    /// <summary>
    /// Runs after the level's Awake and before its Start, so Start sees the level index.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (m_loadingLevel < 0)
            return;

        FindObjectOfType<LevelManager>().InitializeData(m_loadingGroup, m_loadingLevel);
        m_loadingLevel = -1;
        if (m_showLoading)
            LoadingCanvas.Toggle(false);
    }
}
