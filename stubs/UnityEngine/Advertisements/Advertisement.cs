// Stand-in for Unity Ads (UnityEngine.Advertisements): the ad service is not here, so no placement is ready unless a
// test makes it so; an ad shown plays until a test ends it with a result.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // The placements a test made ready; null is the default placement.
        internal static readonly HashSet<string> ReadyPlacements = new HashSet<string>();
        private static bool _initialized;
        private static Action<ShowResult> _resultCallback;

        static Advertisement() => Engine.Resetting += () =>
        {
            ReadyPlacements.Clear();
            _initialized = isShowing = false;
            _resultCallback = null;
        };

        public static bool isShowing { get; private set; }

        public static void Initialize(string gameId)
        {
            _initialized = true;
        }

        public static bool IsReady(string placementId = null)
        {
            return _initialized && !isShowing && ReadyPlacements.Contains(placementId);
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!IsReady(placementId))
            {
                showOptions.resultCallback?.Invoke(ShowResult.Failed);
                return;
            }
            isShowing = true;
            _resultCallback = showOptions.resultCallback;
        }

        // The ad on screen ends, as the player watched, skipped or lost it.
        internal static void End(ShowResult result)
        {
            isShowing = false;
            var callback = _resultCallback;
            _resultCallback = null;
            callback?.Invoke(result);
        }
    }
}
