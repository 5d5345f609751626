using ManagedSteam;
using UnityEngine;

namespace SteamworksAPI {
    /// <summary>
    /// Steam helpers for the UI: Steam IDs in image URLs ("steam:&lt;id&gt;") and their avatars.
    /// </summary>
    public class Utils {
        public enum ImageSize {
            MEDIUM
        }

        /// <summary>
        /// A Steam ID written as its 64-bit number.
        /// </summary>
        public bool TryParseSteamID(string text, out SteamTypes.SteamID steamID) {
            ulong value;
            if (!string.IsNullOrEmpty(text) && ulong.TryParse(text.Trim(), out value)) {
                steamID = new SteamTypes.SteamID(value);
                return true;
            }
            steamID = new SteamTypes.SteamID(0);
            return false;
        }

        /// <summary>
        /// The player's avatar at that size; null while Steam has no image for it (the caller
        /// then shows none). This Steam layer hands out no avatar images.
        /// </summary>
        public Texture2D GetTextureFromSteamID(SteamTypes.SteamID steamID, ImageSize size) {
            return null;
        }
    }
}
