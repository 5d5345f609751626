/*
 * Creates the TrinityPlatform GameObject unless one already woke and set TrinityPlatformCreated,
 * then removes only this component.
 */
using UnityEngine;

namespace Trinity {
    public class TrinityPlatformBootStrap : MonoBehaviour {

        public static bool TrinityPlatformCreated = false;

        void Awake() {
            if (!TrinityPlatformCreated) {
                // Adding the component this way runs TrinityPlatform.Awake at once, which sets the
                // flag for later bootstraps.
                new GameObject("TrinityPlatform", typeof(TrinityPlatform));
            }

            Destroy(this);
        }
    }
}
