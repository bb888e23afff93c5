/*
 * Rate-us popup whose three actions all end by closing it. Rate calls
 * PSDKWrapper.RequestRateUs(true), Never calls RequestRateUsNeverShow, and Later only closes.
 * HandleBackButton behaves like Later.
 */
using TabTale;
using UnityEngine;

public class RateUsPopup : MonoBehaviour, IBackButtonHandler
{
    private void OnEnable()
    {
        TabTale.BackButtonService.Register(this);
    }

    private void OnDisable()
    {
        TabTale.BackButtonService.Unregister(this);
    }
    public void Rate()
    {
        Tabtale.PSDKWrapper.Instance.RequestRateUs(true);
        // Close deactivates the object, so Unity runs OnDisable and the popup unregisters from the
        // back-button service.
        Close();
    }

    public void Later()
    {
        Close();
    }

    public void Never()
    {
        Tabtale.PSDKWrapper.Instance.RequestRateUsNeverShow();
        Close();
    }

    private void Close()
    {
        gameObject.SetActive(false);
    }

    public bool HandleBackButton()
    {
        Later();
        return true;
    }
}
