/*
 * Builds a Google ads service from the configured ad units that match the current platform and
 * iPad flag. Interstitials are then offered at startup, on each resume from pause and on gameplay
 * request. ShowInterstitial shows at most one ad per 30 seconds, and when it shows none it runs
 * the caller's callback at once. Instance points at this component from Start onward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MobileSdkManager : MonoBehaviour
{
    [Serializable]
    public class AdUnitSettings
    {
        public PlatformExtraInfo.Platform Platform;
        public bool ForIpad;
        public string Tag = string.Empty;
        public string AdID = string.Empty;
    }

    public AdUnitSettings[] m_GoogleAdUnits;

    private Trinity.Ads.Google.GoogleAdsService _GoogleAds;
    /// <summary>
    /// MinValue makes the first call pass the 30-second check.
    /// </summary>
    private DateTime _LastInterstitialShown = DateTime.MinValue;

    public static MobileSdkManager Instance;

    private void Start()
    {
        Instance = this;

        if (m_GoogleAdUnits != null && m_GoogleAdUnits.Length != 0)
        {
            var banners = new List<Trinity.Ads.Google.GoogleBannerData>();
            var interstitials = new List<Trinity.Ads.Google.GoogleInterstitialData>();
            foreach (var unit in m_GoogleAdUnits)
            {
                if (unit.Platform == PlatformExtraInfo.GetPlatform(true) &&
                     unit.ForIpad == PlatformExtraInfo.IsIpad())
                {
                    interstitials.Add(new Trinity.Ads.Google.GoogleInterstitialData
                    {
                        adUnitId = unit.AdID,
                        tag = unit.Tag
                    });
                }
            }

            // With no matching unit the service stays null, so ShowInterstitial never shows an ad
            // and only runs the callback.
            if (interstitials.Count > 0)
            {
                _GoogleAds = new Trinity.Ads.Google.GoogleAdsService(banners, interstitials, 0f, null);
            }
        }

        ShowStartupInterstitial();
    }

    /// <summary>
    /// Unity passes false when the app resumes, which offers another startup interstitial under the
    /// same 30-second gate.
    /// </summary>
    public void OnApplicationPause(bool didPause)
    {
        // resume
        if (didPause == false)
        {
            ShowStartupInterstitial();
        }
    }

    public void ShowStartupInterstitial()
    {
        ShowInterstitial("sInt", 0f, null);
    }

    public void ShowGameplayInterstitial(System.Action callback)
    {
        ShowInterstitial("gInt", 5f, callback);
    }

    public void ShowInterstitial(string tag, float timeoutSeconds, System.Action callback)
    {
        // Example: an ad shown 20 seconds ago gives false; one shown 31 seconds ago gives true.
        bool canShowInterstitial = (DateTime.UtcNow - _LastInterstitialShown).TotalSeconds > 30;

        if (_GoogleAds != null && canShowInterstitial)
        {
            // Stamped before the service call, so the 30-second window counts from the request
            // rather than from any later display.
            _LastInterstitialShown = DateTime.UtcNow;

            if (callback == null)
            {
                // The service always receives a non-null callback, even when the caller passed
                // null.
                callback = DummyCallback;
            }

            _GoogleAds.ShowInterstitial(tag, timeoutSeconds, callback);
            Debug.Log("Show interstitial: " + tag);
        }
        else if (callback != null)
        {
            callback();
        }
    }

    private void DummyCallback()
    { }
}
