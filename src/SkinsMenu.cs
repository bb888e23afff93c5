/*
 * Swaps between the skins panel and the main menu. ToggleSkins(true) shows skins and hides the
 * main menu, and false does the reverse. While enabled, the back button closes skins.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

public class SkinsMenu : MonoBehaviour, IBackButtonHandler
{

    [SerializeField] private GameObject skinsMenu;
    [SerializeField] private GameObject mainMenu;

    public void ToggleSkins(bool toggle)
    {
        skinsMenu.SetActive(toggle);
        mainMenu.SetActive(!toggle);
    }
    
    private void OnEnable() {
        TabTale.BackButtonService.Register(this);
    }

    private void OnDisable() {
        TabTale.BackButtonService.Unregister(this);
    }

    public bool HandleBackButton()
    {
        ToggleSkins(false);
        return true;
    }
}
