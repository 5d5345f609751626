namespace Trinity.Ads {
    /// <summary>
    /// Base of the ad network services (interstitials and banners by tag).
    /// </summary>
    public class AdsService {
    }
}

namespace Trinity.Ads.Types {
}

namespace Trinity.Serialization {
}
