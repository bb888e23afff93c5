/*
 * Fills a shared scroll content with pooled SkinButton children for one of three skin categories
 * and highlights the matching tab icon. ShowData picks the category by tab index, and both
 * PopulateData overloads resize the pool and then call LoadData on each button in use. SkinButton
 * calls RefreshUI after a selection, which re-renders the remembered currentIndex. Awake fills the
 * board category up front.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinsWindow : MonoBehaviour
{
    [SerializeField] private SkinButton skinPrefab;
    [SerializeField] private RectTransform content;
    /// <summary>
    /// Tabs are indexed the same way as ShowData and skinKeys: 0 board, 1 string, 2 pin.
    /// </summary>
    [SerializeField] private List<TabData> tabs = new List<TabData>();
    
    private Vector3 touchPoint;
    private int currentIndex;

    /// <summary>
    /// The order must match the ShowData cases, because ShowData looks up the PlayerPrefs key by
    /// tab index.
    /// </summary>
    private readonly string[] skinKeys = {"BoardSkin", "StringSkin", "PinSkin"};

    [System.Serializable]
    private struct TabData
    {
        public Image icon;
        public Sprite onIcon;
        public Sprite offIcon;
    }
    
    private void Awake()
    {
        // Only the content is filled here. Tab icons keep their scene state until ShowData is
        // first called.
        PopulateData(GameManager.Instance.boardSkins, skinKeys[0]);
    }

    private void PopulateData(MaterialSkin skins, string key)
    {
        // The pool only grows. For example, 3 children and 5 skins instantiate 2 more, while 8
        // children and 5 skins deactivate children 5 to 7.
        var childCount = content.childCount;
        if (childCount < skins.Skins.Length)
        {
            for (int i = 0; i < skins.Skins.Length - childCount; i++)
            {
                // childCount was cached before this loop, so new children do not change the number
                // created.
                Instantiate(skinPrefab, content, false);
            }
        }
        else
        {
            for (int i = skins.Skins.Length; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < skins.Skins.Length; i++)
        {
            int index = i;
            SkinButton skinButton = content.GetChild(index).GetComponent<SkinButton>();
            var skin = skins.Skins[index];
            
            // LoadData reactivates each button in use, including ones hidden by an earlier, larger
            // category.
            skinButton.LoadData(skin.skinColor, skin.price, key, index, skin.image, this);
            
        }
    }

    /// <summary>
    /// Same pooling as the MaterialSkin overload, but these skins supply no sprite, so null is
    /// passed as the image.
    /// </summary>
    private void PopulateData(PrefabSkin skins, string key)
    {
        var childCount = content.childCount;
        if (childCount < skins.Skins.Length)
        {
            for (int i = 0; i < skins.Skins.Length - childCount; i++)
            {
                Instantiate(skinPrefab, content, false);
            }
        }
        else
        {
            for (int i = skins.Skins.Length; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < skins.Skins.Length; i++)
        {
            int index = i;
            SkinButton skinButton = content.GetChild(index).GetComponent<SkinButton>();
            var skin = skins.Skins[index];
            skinButton.LoadData(skin.color, skin.price, key, index, null, this);
        }
    }

    public void ShowData(int index)
    {
        switch (index)
        {
            case 0:
                PopulateData(GameManager.Instance.boardSkins, skinKeys[index]);
                break;
            case 1:
                PopulateData(GameManager.Instance.stringSkins, skinKeys[index]);
                break;
            case 2:
                PopulateData(GameManager.Instance.pinSkins, skinKeys[index]);
                break;
        }

        // Every tab is reset to its off icon first, so only the chosen tab shows as on.
        foreach (var tab in tabs)
        {
            tab.icon.sprite = tab.offIcon;
        }

        tabs[index].icon.sprite = tabs[index].onIcon;
        // Remembered so that RefreshUI can redraw the same category after a selection.
        currentIndex = index;
    }

    public void RefreshUI()
    {
        ShowData(currentIndex);
    }
}
