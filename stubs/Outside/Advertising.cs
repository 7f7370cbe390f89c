// Stand-in for the Simple Cross-Platform Advertising asset (DanielLochner.Assets.SimpleCrossPlatformAdvertising):
// its interfaces, and one provider with no ads here: an interstitial reports shown, then closed, at once; no rewarded video.
using UnityEngine;

namespace DanielLochner.Assets.SimpleCrossPlatformAdvertising
{
    public interface IAdvertising
    {
        void OnInterstitialShown();
        void OnInterstitialClosed();
    }

    public interface IAdvertisingProvider
    {
        bool CanShowRewardedVideo();
        void ShowRewardedVideo();
        void ShowInterstitial();
    }

    public class NoAdsProvider : MonoBehaviour, IAdvertisingProvider
    {
        public bool CanShowRewardedVideo() => false;

        public void ShowRewardedVideo()
        {
        }

        public void ShowInterstitial()
        {
            System.Console.Error.WriteLine("Advertising: interstitial requested, none here");
            IAdvertising advertising = GetComponent<IAdvertising>();
            advertising.OnInterstitialShown();
            advertising.OnInterstitialClosed();
        }
    }
}
