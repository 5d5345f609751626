/*
 * An AdsService whose constructor keeps none of its arguments. The banner and disable calls return
 * without effect, and ShowInterstitial runs its callback at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Trinity.Ads;
using Trinity.Core.Types;
using Trinity.Core.Information;

namespace Trinity.Ads.Google {
    public class GoogleAdsService : AdsService {

        public GoogleAdsService(List<GoogleBannerData> banners, List<GoogleInterstitialData> interstitials, float bannerRefreshIntervalSeconds, String installTrackingID) {

        }


        #region AdsProvider

        /// <summary>
        /// The callback runs synchronously before this returns, so callers continue as if the
        /// interstitial had closed; tag and timeout are not read.
        /// </summary>
        public void ShowInterstitial(string tag, float timeoutSeconds, Action callback) {
            callback();
        }

        public void ShowBanner(string tag) {
        }

        public void RefreshBanner(string tag) {
        }

        public void HideBanners() {
        }

        public void DisableAds() {
        }
        #endregion //AdsProvider
    }
}
