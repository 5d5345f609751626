/*
 * A component kept across scene loads that holds interstitial completion callbacks under string
 * handles. AddInterstitialCallback stores one, and OnShowInterstitialComplete, called with the
 * same handle, runs it and forgets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Trinity.Ads.Google {
    public class GoogleAdsServiceMessageProxy : MonoBehaviour {

        public AdsService adsService;

        Dictionary<string, Action> interstitialCallbacks = new Dictionary<string, Action>();

        void Awake() {
            DontDestroyOnLoad(this.gameObject);
        }

        public void AddInterstitialCallback(string key, Action callback) {
            // Dictionary.Add throws ArgumentException for a handle that is already registered, so
            // each handle must stay unique until completed.
            interstitialCallbacks.Add(key, callback);
        }

        public void OnBannerShown(string tag) {

        }

        public void OnInterstitialShown(string tag) {

        }

        public void OnShowInterstitialComplete(string callbackHandle) {
            Action action;
            if (interstitialCallbacks.TryGetValue(callbackHandle, out action)) {
                // Removed before invoking, so each callback runs at most once; an unknown handle
                // is ignored.
                interstitialCallbacks.Remove(callbackHandle);
                action();
            }
        }
    }
}
