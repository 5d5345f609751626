/*
 * A MonoBehaviour that survives scene loads and records launch statistics in PlayerPrefs when it
 * wakes. Each Awake adds one to the stored launch count, works out the milliseconds since the
 * previously stored launch time, and saves the current time. It also marks
 * TrinityPlatformBootStrap so that no second platform object is created. LaunchCount and
 * ElapsedTimeSinceLastLaunch expose these values, and listeners are kept in a list without
 * duplicates.
 */
using UnityEngine;
using Trinity.Core.Types;
using Trinity;
using System;
using System.Collections.Generic;
using Trinity.Core;
using Trinity.Extensions;

using System.Text;

using Trinity.Core.Information;

namespace Trinity {
 public class TrinityPlatform : MonoBehaviour {

  static TrinityPlatform instance;
  /// <summary>
  /// PlayerPrefs keys; changing them restarts the count and the elapsed time from zero.
  /// </summary>
  const string launchCountKey = "TrinityLaunchCount";
  const string lastLaunchTimeKey = "TrinityLastLaunchTimeKey";
  const long elapsedTimeInBackgroundConsidedLaunch = 5 * 60 * 1000; // 5 Minutes

  public static TrinityPlatform Instance {
   get {
    return instance;
   }

   private set {
    instance = value;
   }
  }

  List<ILifeCycleListner> lifeCycleListeners = new List<ILifeCycleListner>();

  long launchCount;
  long elapsedTimeSinceLastLaunch;

  public long LaunchCount {
   get {
    return launchCount;
   }
  }

  public long ElapsedTimeSinceLastLaunch {
   get {
    return elapsedTimeSinceLastLaunch;
   }
  }

  public long ElapsedTimeInBackground {
   get {
    return 0;
   }
  }

#region Data related
  void UpdateLaunchPersistentData() {
   // increament launch count
   launchCount = PlayerPrefs.GetInt(launchCountKey, 0);
   launchCount += 1;
   // PlayerPrefs stores 32-bit ints, so the count is narrowed when saved.
   PlayerPrefs.SetInt(launchCountKey, (int)launchCount);
   // store the time of app launch

   // calculate elapsed time since last launch
   long currentTime = DateTime.UtcNow.Milliseconds();
   long lastLaunchTime = 0;
   // Stays zero on the first launch, when no previous time is stored.
   elapsedTimeSinceLastLaunch = 0;

   if (PlayerPrefs.HasKey(lastLaunchTimeKey)) {
    string lastLaunchTimeString = PlayerPrefs.GetString(lastLaunchTimeKey);
    // The time is stored as a string because millisecond timestamps exceed PlayerPrefs' int range;
    // Convert.ToInt64 throws if the stored text is not a number.
    lastLaunchTime = Convert.ToInt64(lastLaunchTimeString);
    // For example, a stored 1,000 and a current 61,000 give 60,000 ms, one minute.
    elapsedTimeSinceLastLaunch = currentTime - lastLaunchTime;
   }

   PlayerPrefs.SetString(lastLaunchTimeKey, currentTime.ToString());
   PlayerPrefs.Save();
  }

  void Awake() {
   // Each Awake overwrites Instance, so the latest platform object wins.
   Instance = this;

   // Set before the data update, so a TrinityPlatformBootStrap that wakes later skips creating
   // another.
   TrinityPlatformBootStrap.TrinityPlatformCreated = true;
   DontDestroyOnLoad(this.gameObject);
   UpdateLaunchPersistentData();
  }

  public void AddLifeCycleListener(ILifeCycleListner listener) {
   // Adding a listener twice keeps one entry, and removing a missing one does nothing.
   if (!lifeCycleListeners.Contains(listener)) {
    lifeCycleListeners.Add(listener);
   }
  }

  public void RemoveLifeCycleListener(ILifeCycleListner listener) {
   lifeCycleListeners.Remove(listener);
  }

  public void OnApplicationBecomeActive(string input) {

  }

  public void OnApplicationResignActive(string input) {

  }

  public void OnApplicationEnterForground(string input) {

  }

  public void OnApplicaitonExitForground(string input) {

  }
#endregion
 }
}
