// Stand-in for the publisher SDK (Tabtale.PSDKWrapper, Tabtale.Analytics.SendDeltaEvent,
// Tabtale.LoadingCanvas, TabTale.BackButtonService, TabTale.IBackButtonHandler): each call logs one line
// with its arguments; set-up is done at once, a rewarded video is always ready, and banners and rate-us
// record their state.
using System.Collections.Generic;
using RSG;
using UnityEngine;

namespace Tabtale
{
    public class PSDKWrapper
    {
        public static PSDKWrapper Instance { get; } = new PSDKWrapper();
        public bool BannersShown { get; private set; }
        public bool RateUsNeverShow { get; private set; }

        internal static void Reset()
        {
            Instance.BannersShown = Instance.RateUsNeverShow = false;
            TabTale.BackButtonService.handlers.Clear();
        }

        public static IPromise Setup()
        {
            Debug.Log("PSDK Setup()");
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static void AppIsReady() => Debug.Log("PSDK AppIsReady()");

        public bool IsRVReady()
        {
            Debug.Log("PSDK IsRVReady()");
            return true;
        }

        public void ToggleBanners(bool show)
        {
            Debug.Log($"PSDK ToggleBanners({show})");
            BannersShown = show;
        }

        public void RequestRateUs(bool value) => Debug.Log($"PSDK RequestRateUs({value})");

        public void RequestRateUsNeverShow()
        {
            Debug.Log("PSDK RequestRateUsNeverShow()");
            RateUsNeverShow = true;
        }
    }

    public static class LoadingCanvas
    {
        public static void Toggle(bool show) => Debug.Log($"PSDK LoadingCanvas.Toggle({show})");
    }
}

namespace Tabtale.Analytics
{
    public static class SendDeltaEvent
    {
        public static void AnnounceRope() => Debug.Log("Analytics AnnounceRope()");
        public static void LogMissionStarted(string mission) => Debug.Log($"Analytics LogMissionStarted({mission})");

        public static void LogMissionCompleted(string mission, int stars, int hints, int skips, int pulls) =>
            Debug.Log($"Analytics LogMissionCompleted({mission}, {stars}, {hints}, {skips}, {pulls})");
    }
}

namespace TabTale
{
    public interface IBackButtonHandler
    {
        bool HandleBackButton();
    }

    /// <summary>A back press asks the newest registered handler first and stops at the first that takes it.</summary>
    public static class BackButtonService
    {
        internal static readonly List<IBackButtonHandler> handlers = new List<IBackButtonHandler>();

        public static void Register(IBackButtonHandler handler) => handlers.Add(handler);
        public static void Unregister(IBackButtonHandler handler) => handlers.Remove(handler);

        public static bool Press()
        {
            Debug.Log("PSDK back button");
            for (int i = handlers.Count - 1; i >= 0; i--)
                if (handlers[i].HandleBackButton()) return true;
            return false;
        }
    }
}
