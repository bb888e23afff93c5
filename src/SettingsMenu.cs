/*
 * Swaps between the settings panel and the main menu and toggles haptics. The offHaptics indicator
 * mirrors Vibrations.Enabled, which is persisted in PlayerPrefs, at Start and after each toggle.
 * While enabled, the menu answers the back button by closing settings.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour, IBackButtonHandler
{

    [SerializeField] private GameObject settingsMenu;
    [SerializeField] private GameObject mainMenu;
    [SerializeField] private GameObject offHaptics;
    [SerializeField] private Color offColor = Color.white;
    // Start is called before the first frame update
    void Start()
    {
        // The "off" indicator is visible exactly when vibrations are disabled.
        offHaptics.SetActive(!Vibrations.Enabled);
    }

    public void ToggleHaptics()
    {
        Vibrations.Enabled = !Vibrations.Enabled;
        offHaptics.SetActive(!Vibrations.Enabled);
    }

    public void ToggleSettings(bool toggle)
    {
        if (toggle)
        {
            // An ad is requested only when the panel opens, not when it closes.
            SDK.ShowAD(ADType.AD_Screen_Setting);   
        }

        // Settings and main menu are always set to opposite states, so only one of them is
        // visible.
        settingsMenu.SetActive(toggle);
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
        ToggleSettings(false);
        return true;
    }
}
