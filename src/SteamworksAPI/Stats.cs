/*
 * Wraps the Steam stats interface for achievements. The constructor subscribes to the received and
 * stored callbacks and requests the current stats. Only a successful received callback for this
 * app sets m_Initialized; until then SetAchievement returns false and SyncAchievements does
 * nothing. Upload results arrive later in UserStatsStored, which only logs them.
 */
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using UnityEngine;

namespace SteamworksAPI {
    public class Stats {

        private IStats m_Stats;

        private bool m_Initialized = false;

        public Stats() {
            // Without Steam, m_Stats stays null and the instance never initializes.
            if (Steamworks.SteamInterface == null) {
                Debug.LogError("SteamInterface startup failed!");
                return;
            }
            m_Stats = Steamworks.SteamInterface.Stats;

            m_Stats.UserStatsReceived += UserStatsReceived;
            m_Stats.UserStatsStored += UserStatsStored;

            m_Stats.RequestCurrentStats();
        }

        private void UserStatsReceived(UserStatsReceived value) {
            // Callbacks for other game IDs are ignored.
            if (value.GameID != Steamworks.SteamInterface.AppID) {
                return;
            }

            if (value.Result != SteamTypes.Result.OK) {
                Debug.LogError("Failed to download stats.");
            } else {
                m_Initialized = true;
            }
        }

        private void UserStatsStored(UserStatsStored value) {
            if (value.GameID != Steamworks.SteamInterface.AppID) {
                return;
            }

            if (value.Result == SteamTypes.Result.OK) {
                Debug.Log("Stats saved to the server successfully.");
            } else {
                Debug.LogWarning("Failed to save stats to the server.");
            }
        }

        public bool SetAchievement(string id) {
            if (!m_Initialized) {
                return false;
            }

            m_Stats.SetAchievement(id);
            // Returns StoreStats' result for the request; whether the server saved it is reported
            // later through UserStatsStored.
            return m_Stats.StoreStats();
        }

        /// <summary>
        /// Unlike the setters, this is not gated on m_Initialized.
        /// </summary>
        public bool HasAchievement(string id) {
            bool ret = false;
            m_Stats.GetAchievement(id, out ret);
            return ret;
        }

        /// <summary>
        /// Syncs all active achievements between END and Steam.
        /// Currently we only support local syncing to steam, which means
        /// that if you unlock an ach on another platform, it will not be synced
        /// the next time you open the game.
        /// </summary>
        public void SyncAchievements() {
            if (!m_Initialized) {
                return;
            }
            var achs = EndGamesAPIUtilities.GetOptionsByType("achievement");

            for (int i = 0, iLen = achs.Length; i < iLen; ++i) {
                if (achs[i].UserValues.Unlocked) {
                    string id = achs[i].OptionID.ToString();
                    // Only unlocks that Steam lacks are set, and the single StoreStats after the
                    // loop uploads them together.
                    if (!HasAchievement(id)) {
                        m_Stats.SetAchievement(id);
                    }
                }
            }

            m_Stats.StoreStats();
        }
    }
}
