/*
 * Reports game progression and ad events to the GameAnalytics SDK. Start initializes the SDK, and
 * each public method turns one game event into a single SDK call. Level start, fail and completion
 * become progression events tagged with the game mode's enum name. Continue and restart become
 * design events that carry the level number as their value. The advertising handlers, called from
 * Advertising, send fixed design event ids.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class Analytics : Singleton
{
    protected override void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        base.Awake();
    }

    // Start is called before the first frame update
    void Start()
    {
        GameAnalytics.Initialize();
    }

    public void OnLevelStart(EGameMode mode)
    {
        // mode.ToString() gives the enum member name, so EGameMode.SOLO is reported as "SOLO".
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, mode.ToString());
    }

    public void OnLose(EGameMode mode)
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, mode.ToString());
    }

    public void OnLevelComplete(EGameMode mode)
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, mode.ToString());
    }

    public void OnContinue(int level)
    {
        // The level is passed as the event's numeric value, so a continue on level 5 is sent as
        // "continue" with value 5.
        GameAnalytics.NewDesignEvent("continue", level);
    }

    public void OnRestart(int level)
    {
        GameAnalytics.NewDesignEvent("restart", level);
    }

    #region Advertising
    public void OnRewardedVideoShown()
    {
        GameAnalytics.NewDesignEvent("advertising:rewarded_video:shown");
    }

    public void OnRewardedVideoFinished()
    {
        GameAnalytics.NewDesignEvent("advertising:rewarded_video:finished");
    }

    public void OnRewardedVideoClosed()
    {
        GameAnalytics.NewDesignEvent("advertising:rewarded_video:closed");
    }

    public void OnInterstitialShown()
    {
        GameAnalytics.NewDesignEvent("advertising:interstitial:shown");
    }

    public void OnInterstitialClicked()
    {
        GameAnalytics.NewDesignEvent("advertising:interstitial:clicked");
    }

    public void OnInterstitialClosed()
    {
        GameAnalytics.NewDesignEvent("advertising:interstitial:closed");
    }

    public void OnBannerClicked()
    {
        GameAnalytics.NewDesignEvent("advertising:banner:clicked");
    }
    #endregion
}
