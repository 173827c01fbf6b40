// Stand-in for the ad network's Unity SDK (UnityEngine.Advertisements): a plain stand-in. Ads are
// ready once it is initialised; showing one prints it and finishes on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }

        public static void Reset() { isInitialized = isShowing = false; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(string placementId, ShowOptions showOptions = null)
        {
            if (!IsReady(placementId) || isShowing)
            {
                showOptions?.resultCallback?.Invoke(ShowResult.Failed);
                return;
            }
            Debug.Log("Ad: showing " + placementId);
            isShowing = true;
            Later.Run(() =>
            {
                isShowing = false;
                Debug.Log("Ad: " + placementId + " finished");
                showOptions?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
