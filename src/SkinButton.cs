/*
 * One entry in the skins grid. SkinsWindow reuses pooled buttons and refills each one through
 * LoadData. The entry is unlocked when completed levels reach its price. Its colour and sprite are
 * applied to the preview images, and it is marked selected when PlayerPrefs under its key holds
 * its index. Clicking an unlocked entry stores that index and asks the owning SkinsWindow to
 * redraw everything.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinButton : MonoBehaviour
{

    [SerializeField] private Button button;
    [SerializeField] private GameObject locked;
    [SerializeField] private GameObject selected;
    [SerializeField] private TextMeshProUGUI price;

    [SerializeField] private GameObject boardShadow;
    [SerializeField] private Image boardImage;
    [SerializeField] private GameObject pinShadow;
    [SerializeField] private Image pinImage;
    [SerializeField] private GameObject stringShadow;
    [SerializeField] private Image stringImage;
    
    private string key;
    private int index;

    private SkinsWindow skinWindow;
    
    public void LoadData(Color color, int price, string key, int index, Sprite image, SkinsWindow skinWindow)
    {
        // Buttons are reused, and SkinsWindow may have deactivated this one earlier, so it is
        // reactivated here.
        gameObject.SetActive(true);
        
        int levelsCompleted = GameManager.Instance.LevelsCompleted;
        
        // The listener is removed before it might be added again, so repeated LoadData calls never
        // stack click handlers and a locked entry ends up with none.
        button.onClick.RemoveListener(Selected);
        
        // The price label shows progress; for example, 12 levels completed toward a price of 20
        // reads "12/20".
        this.price.text = levelsCompleted + "/" + price;
        this.key = key;
        this.index = index;
        this.skinWindow = skinWindow;
        boardImage.color = color;
        pinImage.color = color;
        stringImage.sprite = image;
        // Unlocked when levelsCompleted >= price; for example, 20 completed with a price of 20
        // unlocks it.
        if (levelsCompleted >= price)
        {
            button.onClick.AddListener(Selected);
            locked.gameObject.SetActive(false);
            this.price.gameObject.SetActive(false);
        }
        else
        {
            locked.gameObject.SetActive(true);
            this.price.gameObject.SetActive(true);
        }

        // A missing key reads as 0, so with nothing saved the first entry (index 0) shows as
        // selected.
        if (PlayerPrefs.GetInt(key, 0) == index)
        {
            selected.SetActive(true);
        }
        else
        {
            selected.SetActive(false);
        }

        // Only the shadow matching the skin category is shown. A key outside these three leaves
        // all shadows as they were.
        switch (key)
        {
            case "BoardSkin":
                boardShadow.SetActive(true);
                pinShadow.SetActive(false);
                stringShadow.SetActive(false);
                break;
            case "PinSkin":
                boardShadow.SetActive(false);
                pinShadow.SetActive(true);
                stringShadow.SetActive(false);
                break;
            case "StringSkin":
                boardShadow.SetActive(false);
                pinShadow.SetActive(false);
                stringShadow.SetActive(true);
                break;
        }

    }

    private void Selected()
    {
        // Saving the index alone would not update the other buttons, so RefreshUI reloads the
        // whole current tab and moves the selected marker.
        PlayerPrefs.SetInt(key, index);
        skinWindow.RefreshUI();
    }
}
