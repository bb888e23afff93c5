/*
 * Drives one puzzle level. It listens for rope releases and, once every rope is docked and every
 * pin is on, shows the illustration, logs analytics and fades in the next button. InitializeData
 * should run before Start, which logs and labels using the stored level index; it also applies the
 * saved board skin. A rewarded video unlocks hints and later a skip option, and completed levels
 * are saved as bits in a per-group PlayerPrefs integer. The back button service returns to the
 * menu only while the back button object is visible.
 */
using System.Collections;
using TabTale;
using Tabtale;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;


public class LevelManager : MonoBehaviour, IBackButtonHandler
{
    [FormerlySerializedAs("_tutorial")] public GameObject tutorial;
    [SerializeField] private Text _levelTxt;
    [SerializeField] private CanvasGroup m_skipButton;
    [SerializeField] private CanvasGroup m_hintButton;
    [SerializeField] private Image m_background;
    [SerializeField] private MeshRenderer m_block;
    [SerializeField] private GameObject m_backButton;
    [SerializeField] private Image m_blockShadow;
    [SerializeField] private Image m_topShadow;
    [SerializeField] private Image m_shapeBackground;
    [SerializeField] private RectTransform m_illustration;
    

    private bool m_hintClicked;
    private bool m_skipClicked;
    /// <summary>
    /// Both indices stay -1 until InitializeData sets them.
    /// </summary>
    private int m_groupIndex = -1;
    private int m_levelIdx = -1;
    /// <summary>
    /// Counts consecutive UpdatePullCount calls with value 1; any other value resets it to 0, and
    /// the total is sent with the completion event.
    /// </summary>
    private int pullCount;

    private void Awake()
    {
        // The in-level back button appears only after the tutorial flag has been saved as nonzero.
        m_backButton.SetActive(PlayerPrefs.GetInt("Tutorial", 0) != 0);

        // Completion is checked each time a rope is released.
        foreach (var rope in FindObjectsOfType<PullRope>())
        {
            // Only ropes present at Awake are subscribed.
            rope.OnMouseRelease.AddListener(CheckCompleted);
        }
    }    

    /// <summary>
    /// The level is complete once every rope is docked and every pin is lit: the picture shows and
    /// the next button follows.
    /// </summary>
    void CheckCompleted()
    {
        foreach (var rope in FindObjectsOfType<PullRope>())
        {
            // Returns at the first undocked rope, so pins are only checked when all ropes are
            // docked.
            if (!rope.IsDocked) return;
        }

        foreach (var pin in FindObjectsOfType<Pin>())
        {
            if (!pin.IsOn) return;
        }

        m_illustration.GetComponent<Illustration>().Activate();
        LevelCompleted();
    }
    
    public void InitializeData(int groupIndex, int levelIndex)
    {
        m_groupIndex = groupIndex;
        m_levelIdx = levelIndex;

        var skin = GameManager.Instance.boardSkins.GetSkin(PlayerPrefs.GetInt("BoardSkin", 0));
        m_background.sprite = skin.background;
        m_block.material = skin.material;
        m_topShadow.color = skin.topShadow;
        // The shape background takes the skin's shadow color, then its alpha is set to 56 of 255,
        // about 22 percent.
        m_blockShadow.color = m_shapeBackground.color = skin.shadowColor;
        Color32 col = m_shapeBackground.color;
        col.a = 56;
        m_shapeBackground.color = col;

    }

    IEnumerator Start()
    {
        Tabtale.Analytics.SendDeltaEvent.LogMissionStarted(m_levelIdx.ToString());
        var ratio = ((float) Screen.width / Screen.height);
        // A ratio of 0.5 or less means the screen is at least twice as tall as wide, e.g.
        // 1080x2340 gives about 0.46; the camera, shadow and illustration are then resized.
        if (ratio <= 0.5f)
        {
            Camera.main.orthographicSize = 4.8f;
            m_blockShadow.rectTransform.anchoredPosition = new Vector2(4.35f,-444);
            m_blockShadow.rectTransform.sizeDelta = new Vector2(525.1f,581.90f);
            m_illustration.sizeDelta = Vector2.one * 500f;
        }
        // The label shows the index minus one, so index 2 reads "Level 1".
        _levelTxt.text = "Level " + (m_levelIdx - 1).ToString();
        if (GameManager.Instance.LevelsCompleted > 5)
        {
            PSDKWrapper.Instance.ToggleBanners(true);
        }

        // From index 4 on, the hint button appears after 10 s and once a rewarded video is ready,
        // then fades in over about one second.
        if (m_levelIdx >= 4)
        {
            yield return new WaitForSeconds(10);

            yield return new WaitUntil(() => PSDKWrapper.Instance.IsRVReady());
            m_hintButton.gameObject.SetActive(true);
            m_hintButton.interactable = true;
            var t = 0f;
            while (t < 1)
            {
                m_hintButton.alpha = t;
                t += Time.deltaTime;
                yield return null;
            }

            m_hintButton.alpha = 1;
        }
    }

    public void UpdatePullCount(int _pullcount)
    {
        if (_pullcount == 1)
        {
            pullCount++;
        }
        else
        {
            pullCount = 0;
        }
    }

    public void LevelCompleted()
    {
        // Cancels any pending hint or skip fade-in so those buttons cannot reappear after
        // completion.
        StopAllCoroutines();
        m_hintButton.gameObject.SetActive(false);
        m_skipButton.gameObject.SetActive(false);
        m_skipButton.alpha = 0;
        // Hint and skip use are reported as 1 or 0, then both flags are cleared.
        Tabtale.Analytics.SendDeltaEvent.LogMissionCompleted(m_levelIdx.ToString(), 0, m_hintClicked ? 1 : 0,
            m_skipClicked ? 1 : 0, pullCount);
        m_hintClicked = m_skipClicked = false;
        StartCoroutine(LevelCompleteCoro());
    }

    public void SkipClicked()
    {
        if (!m_skipClicked)
        {
            m_skipClicked = true;
            LoadNextLevel();
        }
    }

    public void LoadNextLevel()
    {
        // While the hint flag is set, from the video callback until LevelCompleted clears it, the
        // end screen is shown instead of saving progress.
        if (m_hintClicked)
        {
            FindObjectOfType<EndScreen>().ShowEndScreen();
            return;
        }
        NextClicked();
    }

    void NextClicked()
    {
        var score = PlayerPrefs.GetInt("Level" + m_groupIndex, 0);
        // Level index n is stored as bit n - 1, e.g. index 3 adds 4; the check keeps a repeat
        // completion from adding the bit twice and carrying into another level's bit.
        if (!GameManager.Instance.IsBitSet(score,m_levelIdx-1))
        {
            score += 1 << (m_levelIdx-1);
            PlayerPrefs.SetInt("Level" + m_groupIndex, score);
        }

        // Index 2 or later, or a saved tutorial flag, marks the tutorial done and returns to the
        // menu; otherwise level (0, 2) is loaded.
        if(m_levelIdx >= 2 || PlayerPrefs.GetInt("Tutorial",0) == 1)
        {
            PlayerPrefs.SetInt("Tutorial", 1);

            Tabtale.LoadingCanvas.Toggle(true);
            Tabtale.LoadingCanvas.Toggle(false);
            GameManager.Instance.LoadMainMenu();
        }
        else
        {
            GameManager.Instance.LoadLevel(0,2,true);
        }
    }

    public void LoadPrevLevel()
    {
        GameManager.Instance.LoadMainMenu();
    }

    public void HintClicked()
    {
        if (!m_hintClicked)
        {
            // The first callback runs after the video and starts the hints; the second is empty,
            // so nothing changes if the video does not reward.
            SDK.GetInstence().ShowADVideo(() =>
            {
                FindObjectOfType<HintSystem>().StartHints();
                m_hintClicked = true;
                StartCoroutine(ShowSkip());
            }, () =>
            {
            });
        }
    }

    /// <summary>
    /// Fades the hint button out over about one second, then, after 10 s and a ready video, shows
    /// the skip button with its first child and fades it in.
    /// </summary>
    IEnumerator ShowSkip()
    {
        m_skipButton.gameObject.SetActive(true);
        m_hintButton.interactable = false;
        var t = 0f;
        while (t < 1)
        {
            m_hintButton.alpha = (1 - t);
            t += Time.deltaTime;
            yield return null;
        }

        m_hintButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(10);

        yield return new WaitUntil(() => PSDKWrapper.Instance.IsRVReady());
        m_skipButton.transform.GetChild(0).gameObject.SetActive(true);
        m_skipButton.interactable = true;
        var r = 0f;
        while (r < 1)
        {
            m_skipButton.alpha = r;
            r += Time.deltaTime;
            yield return null;
        }

        m_skipButton.alpha = 1;
    }

    IEnumerator LevelCompleteCoro()
    {
        yield return new WaitForSeconds(1.5f);
        var interstitialDone = false;
        Tabtale.LoadingCanvas.Toggle(true);
        interstitialDone = true;

        float startTime = Time.time;
        while (!interstitialDone && Time.time - startTime < 3f)
        {
            yield return null;
        }
        Tabtale.LoadingCanvas.Toggle(false);

        // Reuses the skip button as the next button with its first child hidden, crossfading it in
        // while the hint button fades out.
        m_skipButton.gameObject.SetActive(true);
        m_skipButton.alpha = 0;
        m_skipButton.interactable = true;
        m_skipButton.transform.GetChild(0).gameObject.SetActive(false);
        var t = 0f;
        while (t < 1)
        {
            m_skipButton.alpha = t;
            m_hintButton.alpha = (1 - t);
            t += Time.deltaTime;
            yield return null;
        }

        m_skipButton.alpha = 1;
    }

    private void OnEnable()
    {
        BackButtonService.Register(this);
    }

    private void OnDisable()
    {
        BackButtonService.Unregister(this);
    }

    /// <summary>
    /// Returns true only when it handled the press by going back to the menu.
    /// </summary>
    public bool HandleBackButton()
    {
        if (m_backButton.activeInHierarchy)
        {
            LoadPrevLevel();
            return true;
        }

        return false;
    }
}
