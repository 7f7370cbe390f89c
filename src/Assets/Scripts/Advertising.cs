/*
 * Handles ad playback for the game. Show requests go to whatever IAdvertisingProvider component
 * sits on the same GameObject, and the On… handlers pass ad lifecycle notifications on to
 * Analytics. The class keeps only two pieces of state: whether a banner has been shown, and the
 * callback waiting for the current interstitial to close. DontDestroyOnLoad keeps the object alive
 * across scene loads.
 */
using UnityEngine;
using DanielLochner.Assets.SimpleCrossPlatformAdvertising;

/// <summary>
/// Advertising management.
/// </summary>
public class Advertising : Singleton, IAdvertising
{
    #region Fields
    private bool            bannerShowing;
    /// <summary>
    /// Holds the action from the latest ShowInterstitial call; a second call before the close
    /// replaces it, so only the newest action runs.
    /// </summary>
    private System.Action   onInterstitialClosedEvent;
    #endregion

    #region Methods
    protected override void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        base.Awake();
    }

    public bool CanShowRewardedVideo()
    {
        return GetComponent<IAdvertisingProvider>().CanShowRewardedVideo();
    }

    public void ShowRewardedVideo()
    {
        GetComponent<IAdvertisingProvider>().ShowRewardedVideo();
    }

    public void ShowInterstitial(System.Action action)
    {
        // The action is stored before the provider is asked to show, so it is in place whenever
        // the close handler runs.
        onInterstitialClosedEvent = action;
        GetComponent<IAdvertisingProvider>().ShowInterstitial();
    }

    public bool IsShowingBanner()
    {
        return bannerShowing;
    }

    #region Event Handlers
    public void OnInterstitialShown()
    {
        Get<Analytics>().OnInterstitialShown();
    }

    public void OnInterstitialClicked()
    {
        Get<Analytics>().OnInterstitialClicked();
    }

    public void OnInterstitialClosed()
    {
       Get<Analytics>().OnInterstitialClosed();
       onInterstitialClosedEvent();
    }

    public void OnRewardedVideoShown()
    {
        Get<Analytics>().OnRewardedVideoShown();
    }

    public void OnRewardedVideoClosed()
    {
        Get<Analytics>().OnRewardedVideoClosed();
    }

    public void OnRewardedVideoFinished()
    {
        Get<Analytics>().OnRewardedVideoFinished();
    }

    public void OnBannerShown()
    {
        // Nothing in this class clears this flag, so IsShowingBanner stays true once any banner
        // has been shown.
        bannerShowing = true;
    }

    public void OnBannerClicked()
    {
        Get<Analytics>().OnBannerClicked();
    }
    #endregion
    #endregion
}
