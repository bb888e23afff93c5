// Stand-ins for the ad SDK (SDK, ADType), the haptics plug-in (MoreMountains.NiceVibrations) and the
// part of the RSG promise library that the scripts use. Each ad and haptic is logged; the rewarded
// video always reports watched.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ADType { AD_Screen_Setting }

public class SDK
{
    static readonly SDK instance = new SDK();

    public static SDK GetInstence() => instance;

    public static void ShowAD(ADType type) => Debug.Log($"Ad ShowAD({type})");

    public void ShowADVideo(Action onDone, Action onFail)
    {
        Debug.Log("Ad ShowADVideo()");
        onDone();
    }
}

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact }

    public static class MMVibrationManager
    {
        public static void Haptic(HapticTypes type) => Debug.Log($"Haptic {type}");
        public static void iOSInitializeHaptics() => Debug.Log("Haptic iOSInitializeHaptics()");
    }
}

namespace RSG
{
    public interface IPromise
    {
        void Done(Action onResolved);
    }

    public interface IPendingPromise : IPromise
    {
        void Resolve();
    }

    /// <summary>Runs its Done callbacks once resolved, at once when already resolved.</summary>
    public class Promise : IPendingPromise
    {
        readonly List<Action> callbacks = new List<Action>();
        bool resolved;

        public void Done(Action onResolved)
        {
            if (resolved) onResolved();
            else callbacks.Add(onResolved);
        }

        public void Resolve()
        {
            resolved = true;
            foreach (var callback in callbacks) callback();
            callbacks.Clear();
        }
    }

    public struct TimeData { }
}
