/*
 * Quit confirmation popup. Yes calls Application.Quit and No hides the popup. HandleBackButton
 * runs No, and the popup is registered with BackButtonService only while it is enabled.
 */
using UnityEngine;

public class QuitPopUp : MonoBehaviour,TabTale.IBackButtonHandler
{
    private void OnEnable() {
        TabTale.BackButtonService.Register(this);
    }

    private void OnDisable() {
        TabTale.BackButtonService.Unregister(this);
    }
    public void No()
    {
        
        gameObject.SetActive(false);
    }

    public void Yes()
    {
        Application.Quit();
    }

    public bool HandleBackButton()
    {
        No();
        return true;
    }
}
