namespace Trinity.Ads.Google {
    /// <summary>
    /// A Google banner ad unit.
    /// </summary>
    public class GoogleBannerData {
    }

    /// <summary>
    /// A Google interstitial ad unit, shown for the tag it is registered under.
    /// </summary>
    public class GoogleInterstitialData {
        public string adUnitId;
        public string tag;
    }
}
