/*
 * Builds the key/value dictionary sent as ad targeting parameters. Each InformationService query
 * adds its entry only when its key returns a value of the expected type. A segment derived from
 * the application GUID is always added. A comma list of installed app codes, read from an XML
 * cache file under persistentDataPath, is added when not empty; s_cacheLock guards that read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Trinity.Core;
using Trinity.Core.Types;
using System.IO;
using Trinity.Core.Information;
using Trinity.Serialization;
using System.Xml.Serialization;
using System.Text;
using System.Threading;

namespace Trinity.Ads {
    public class AdsTargetingParams {

        /// <summary>
        /// Relative to Application.persistentDataPath; see GetInstalledAppCachePath.
        /// </summary>
        private const string s_installedAppsCachePath = "information/installed_apps";
        private static object s_cacheLock = new object();

        /// <summary>
        /// Segments fall in 0 to numberOfUserSegments - 1, here 0 to 9.
        /// </summary>
        static int numberOfUserSegments = 10;

        private static void CacheInstalledApps(object state) {

        }

        private static string GetInstalledAppCachePath() {
            return Path.Combine(Application.persistentDataPath, s_installedAppsCachePath);
        }

        /// <summary>
        /// Returns null when the file is missing; a malformed file makes Deserialize throw, and the
        /// exception propagates to GenerateTargetingParams.
        /// </summary>
        private static List<InstalledApp> LoadCacheOfInstalledApps() {
            List<InstalledApp> appsList = null;
            var path = GetInstalledAppCachePath();
            if (File.Exists(path)) {
                XmlSerializer cachedAppsSerializer = new XmlSerializer(typeof(List<InstalledApp>));
                lock (s_cacheLock) {
                    using (TextReader reader = new StreamReader(path)) {
                        appsList = cachedAppsSerializer.Deserialize(reader) as List<InstalledApp>;
                    }
                }
            }
            return appsList;
        }

        /// <summary>
        /// Sums the GUID's character codes and takes the remainder by the segment count: "ab" gives
        /// 97 + 98 = 195, so segment 5. A failed query returns 0, which is also a valid segment.
        /// </summary>
        private static int GenerateUserSegment() {
            Int32 val = 0;
            string guid;
            if (Trinity.Core.Information.InformationService.Instance.Query("application.guid", out guid)) {
                char[] chars = guid.ToCharArray();
                for(int i = 0; i < guid.Length; i++) {
                    val += chars[i];
                }
                val = val % numberOfUserSegments;
            }

            return val;
        }

        public static Dictionary<string, string> GenerateTargetingParams() {

            // Queued on the thread pool with the cache path as state. The cache read further down
            // does not wait for it and uses whatever file exists at that moment.
            System.Threading.ThreadPool.QueueUserWorkItem(CacheInstalledApps, GetInstalledAppCachePath());

            InformationService service = InformationService.Instance;
            Dictionary<string, string> targetingParams = new Dictionary<string, string>();

            // sessions
            long sessions;
            if (service.Query<long>("application.launch_count", out sessions)) {
                targetingParams.Add("sessions", sessions.ToString());
            }

            // lastplay
            long lastplay;
            if (service.Query<long>("application.time_elapsed_since_last_launch", out lastplay)) {
                // Converts milliseconds to whole days: 90,000,000 / 86,400,000 is 1, because
                // integer division drops the remainder.
                targetingParams.Add("lastplay", (lastplay / 86400000L).ToString());
            }

            // version
            string version;
            if (service.Query("application.version", out version)) {
                targetingParams.Add("version", version);
            }

            // store
            string store;
            if (service.Query("application.storefront", out store)) {
                targetingParams.Add("store", store);
            }

            // language code
            string language;
            if (service.Query("locale.language_code", out language)) {
                targetingParams.Add("lang", language);
            }

            // screen width
            Int32 displayWidth;
            // The display queries hold a boxed int, so Query<Int32> matches them.
            if (service.Query<Int32>("hw.display.width", out displayWidth)) {
                targetingParams.Add("screen_w", (displayWidth).ToString());
            }

            // screen height
            Int32 displayHeight;
            if (service.Query<Int32>("hw.display.height", out displayHeight)) {
                targetingParams.Add("screen_h", (displayHeight).ToString());
            }

            // segment
            targetingParams.Add(
                "segment",
                GenerateUserSegment().ToString());

            // installed apps
            List<InstalledApp> installedApps = LoadCacheOfInstalledApps();
            if (null != installedApps) {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (InstalledApp app in installedApps) {
                    if (app.isInstalled) {
                        stringBuilder.Append(app.appCode);
                        stringBuilder.Append(',');
                    }
                }
                // Codes of installed entries are joined with commas: with a and c installed and b
                // not, the result is "a,c". TrimEnd drops the last comma, and an empty result
                // leaves out the "install" key.
                string result = stringBuilder.ToString().TrimEnd(',');
                if (result.Length > 0) {
                    targetingParams.Add("install", result);
                }
            }

            return targetingParams;
        }
    }
}
