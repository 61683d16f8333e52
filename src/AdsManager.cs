/*
 * Shows Unity Ads in two ways: a forced video once per day or every few matches, and an on-demand
 * rewarded video whose completion runs a caller's action. Injected config and localization are
 * filled by BuildUp in Start, so they are null before Start runs. Both ways disable the current
 * EventSystem while an ad plays and turn it back on from the ads result callback, which blocks UI
 * input in between. The forced-ad schedule is kept in PlayerPrefs as a last-ad day and a match
 * counter, so it survives restarts.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using UnityDI;
using UnityEngine.EventSystems;

public partial class AdsManager : MonoBehaviour
{
    [Inject] private LordaraLib.ClientConfig.Config _config;
    [Inject] private LordaraLib.SharedLogic.Modules.LocalizationData _localizationData;

    /// <summary>
    /// ShowAd sets this and AdCallbackHandler reads it. A second ShowAd call before the first ad
    /// finishes replaces it.
    /// </summary>
    private Action successCallback;

    void Start()
    {
        ContainerHolder.Container.BuildUp(this);
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
    }

    public bool IsReady(string zone = "rewardedVideo")
    {
        return Advertisement.IsReady(zone);
    }

    public void ShowForcedAdOrIncrementCounter()
    {
        // The default of -1 never equals a DayOfYear (1 to 366), so the first call takes the daily
        // path. Days are compared by DayOfYear alone.
        int lastDay = PlayerPrefs.GetInt("last_forced_ad_day", -1);
        int currentDay = DateTimeOffset.Now.DayOfYear;
        if(currentDay != lastDay)
        {
            // When no video is ready nothing is written, so the next call retries the daily ad
            // instead of counting a match.
            if (Advertisement.IsReady("video"))
            {
                var eventSystem = EventSystem.current;
                eventSystem.enabled = false;

                var showOptions = new ShowOptions();
                showOptions.resultCallback = r => { eventSystem.enabled = true; };
                Advertisement.Show("video", showOptions);
                PlayerPrefs.SetInt("last_forced_ad_day", currentDay);
                PlayerPrefs.SetInt("ads_matches_counter", 0);

                return;
            }
        }
        else
        {
            int matchesCounter = PlayerPrefs.GetInt("ads_matches_counter", 0);
            // Example with ForcedMatchEveryNMatches 5: the divisor is 4. After a reset, calls move
            // the counter 0→1→2→3→4, and the fifth call sees 4, shows the ad and resets to 0. If
            // no video is ready the counter stays at 4 and the next call retries.
            if (matchesCounter > 0 && (matchesCounter % (_config.ForcedMatchEveryNMatches - 1) == 0))
            {
                if (Advertisement.IsReady("video"))
                {
                    var eventSystem = EventSystem.current;
                    eventSystem.enabled = false;

                    var showOptions = new ShowOptions();
                    showOptions.resultCallback = r => { eventSystem.enabled = true; };
                    Advertisement.Show("video", showOptions);
                    PlayerPrefs.SetInt("last_forced_ad_day", currentDay);
                    PlayerPrefs.SetInt("ads_matches_counter", 0);
                }
            }
            else
            {
                matchesCounter++;
                PlayerPrefs.SetInt("ads_matches_counter", matchesCounter);
                return;
            }
        }
    }

    public void ShowAd(Action onSuccess = null, string zone = "rewardedVideo")
    {
        // An empty zone is replaced by null before both IsReady and Show.
        if (string.Equals(zone, string.Empty))
            zone = null;

        successCallback = onSuccess;
        if (Advertisement.IsReady(zone))
        {
            var eventSystem = EventSystem.current;
            eventSystem.enabled = false;

            var showOptions = new ShowOptions();
            showOptions.resultCallback = r => { AdCallbackHandler(r); eventSystem.enabled = true; };

            Advertisement.Show(zone, showOptions);
        }
        else
        {
            // With no ad ready, the stored action is never invoked and a localized message box
            // with a no-op OK button is shown instead.
            LordaraLib.UI.GenericMessageBoxDef def = new LordaraLib.UI.GenericMessageBoxDef();
            def.Icon = "message_box_assert";
            def.Caption = _localizationData.Get("attention");
            def.Description = _localizationData.Get("no_ads_available");
            def.ButtonALabel = _localizationData.Get("common_ok");
            def.ButtonAAction = () => { };
            LordaraLib.UI.GenericMessageBoxScreen.Show(def);
        }
    }


    void AdCallbackHandler(ShowResult result)
    {
        // Only a finished ad runs the stored success action; skipped and failed results only log.
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Ad Finished. Rewarding player...");
                if (successCallback != null)
                {
                    successCallback();
                }
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad skipped. Son, I am dissapointed in you");
                break;
            case ShowResult.Failed:
                Debug.Log("I swear this has never happened to me before");
                break;
        }
    }

    /// <summary>
    /// Freezes Time.timeScale and waits one frame so the ad can start. It then yields each frame
    /// while an ad is showing and restores the saved scale.
    /// </summary>
    private System.Collections.IEnumerator WaitForAd()
    {
        float currentTimeScale = Time.timeScale;
        Time.timeScale = 0f;

        yield return null;

        while (Advertisement.isShowing)
        {
            yield return null;
        }
        Time.timeScale = currentTimeScale;

    }
}
