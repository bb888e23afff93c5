/*
 * Static haptics helper. A persistent on/off flag is stored in PlayerPrefs under "Vibrate" as 1 or
 * 0, and wrappers play a NiceVibrations haptic type only while the flag is on. InitIphoneHaptic
 * initializes iOS haptics only on an iPhone player.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;

public static class Vibrations
{
    /// <summary>
    /// Evaluated once, when the class is first used.
    /// </summary>
    public static bool isIphone = Application.platform == RuntimePlatform.IPhonePlayer;
    public static bool Enabled
    {
        // A missing key reads as 1, so vibrations start enabled.
        get => PlayerPrefs.GetInt("Vibrate", 1) == 1;
        set => PlayerPrefs.SetInt("Vibrate", value ? 1 : 0);
    }

    public static void InitIphoneHaptic()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            MMVibrationManager.iOSInitializeHaptics();
    }

    public static void LightVibration()
    {
        // Each wrapper rechecks the flag on every call, so a toggle takes effect immediately.
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.LightImpact);
    }

    public static void MediumVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.MediumImpact);
    }
    
    public static void HeavyVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
    }

    public static void FailureVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.Failure);
    }
    
    public static void SelectionVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.Selection);
    }
    
    public static void SuccessVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.Success);
    }

    public static void WarningVibration()
    {
        if (!Enabled) return;
        MMVibrationManager.Haptic(HapticTypes.Warning);
        
    }
}
