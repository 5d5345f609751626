/*
 * Runs a background thread that kills the process when the Unity main thread stops making
 * progress. The WatchDog coroutine waits 10 seconds of real time, starts the thread, then calls
 * SynchCounts every check interval. The thread increments its own counter every sleep period and
 * kills the process once that counter runs more than maxCount ahead of the last synced value.
 * While it is healthy, the thread refreshes the write time of a per-process watch file, and
 * SetActive writes into that file.
 */
using UnityEngine;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.IO;

public class Watchdog : MonoBehaviour
{
	private bool m_UseWatchdog = true;
	/// <summary>
	/// Seconds of real time between SynchCounts calls; it is reread on every pass of the coroutine.
	/// </summary>
	private float m_WatchdogCheckInterval = 1; 
	/// <summary>
	/// Milliseconds of missed syncs before the thread trips; debug builds use 600000 instead.
	/// </summary>
	private int m_WatchdogMaxTime = 10000;
	private string m_WatchFilePrefix = "Vorp-";
	private string m_WatchFileExtension = ".wtd";
	private WatchDogThread m_WatchDogThread = null;
	
	public class WatchDogThread
	{
		public bool stop = false;
		
		private int maxCount = 4;
		private int sleepTime = 2000;
		private int lastSynchCount = 0;
		
		private int internalCount = 0;
		
		private string watchFile;
		
		public WatchDogThread(string fileprefix, string fileext, int maxTime = 10000)
		{
			Init(fileprefix, fileext, maxTime);
		}
		
		public void SynchCounts()
		{
			lastSynchCount = internalCount;
		}
		
		private void Init(string fileprefix, string fileext, int maxTime)
		{
			// Integer division: the default 10000 ms over 2000 ms sleeps gives 5, and any maxTime
			// under 2000 gives 0, which trips as soon as one sleep passes without a sync.
			maxCount = maxTime/sleepTime;
			
			UnityEngine.Debug.Log("Starting watchdog:" + (maxCount * sleepTime / 1000).ToString() + " seconds");
			
			lastSynchCount = 0;
			internalCount = 0;
			// The name includes the process ID, so each running process gets its own watch file.
			watchFile = fileprefix + 
						Process.GetCurrentProcess().Id.ToString() + 
						fileext;
			
			if (File.Exists(watchFile))
			{
				UnityEngine.Debug.LogError("Found old process file:"+watchFile);
				File.SetLastWriteTimeUtc(watchFile, System.DateTime.UtcNow);
			}
			else
			{
				Stream s = File.Create(watchFile);
				if (s !=null)
					s.Close();
			}
		}
		
		public void run()
		{
			while (!stop)
			{
				// The counter advances once per sleep and the main thread copies it back on each
				// sync, so the difference counts sleeps since the last sync; with maxCount 5 the
				// sixth unsynced sleep, about 12 s, trips it.
				if (Mathf.Abs(internalCount - lastSynchCount) > maxCount)
				{
					LogData();
					
					// let thread write out
					Thread.Sleep(100);
					
					stop = true;
					Process.GetCurrentProcess().Kill();
				}
				else
				{
					try
					{
						File.SetLastWriteTimeUtc(watchFile, System.DateTime.UtcNow);
					}
					catch (System.Exception ex)
					{
						UnityEngine.Debug.Log("Watchdog Exception SetLastWriteTimeUtc: " + ex.ToString());
					}
					++internalCount;
					Thread.Sleep(sleepTime);
				}
			}
			
			UnityEngine.Debug.Log("Watchdog shutdown");
		}
		
		public void SetActive()
		{
			try
			{
				// Writing "1" also refreshes the file's write time; failures are logged, not
				// thrown.
				File.WriteAllText(watchFile, "1");
			}
			catch (System.Exception ex)
			{
				UnityEngine.Debug.Log("Watchdog Exception WriteAllText: " + ex.ToString());
			}
		}
		
		private void LogData()
		{
			UnityEngine.Debug.LogError("Server watchdog tripped!!!");
			
			string playerInfo = string.Empty;
			// Any exception while reading the player list is swallowed, so the trip is still
			// logged with whatever text was built.
			try
			{
				// In a NRE this could be triggered during a shutdown process when it basically has unhooked itself
				playerInfo += "Players:" + NetworkObject.sm_Self.m_PlayerList.Count.ToString() + ":";
				foreach (object pNode in NetworkObject.sm_Self.m_PlayerList)
				{
					PlayerNode player = pNode as PlayerNode;
					playerInfo += player.Metrics.EndAccountID.ToString() + ",";
				}
				
				playerInfo += "\n";
			}
			catch (System.Exception)
			{
			}
			
			UnityEngine.Debug.LogError("Extra Info:" + playerInfo);
		}
	}
	
	private void OnDestroy()
	{
		if (m_WatchDogThread != null)
		{
			// Only sets the flag; the thread sees it after its current sleep and exits without
			// killing the process.
			m_WatchDogThread.stop = true;
		}
	}
	
	IEnumerator WatchDog()
	{
		if (!m_UseWatchdog)
			yield break;
		
		m_WatchDogThread = new WatchDogThread(m_WatchFilePrefix, m_WatchFileExtension, 
			(UnityEngine.Debug.isDebugBuild ? 600000 : m_WatchdogMaxTime));
		Thread newThrd = new Thread(m_WatchDogThread.run);
		
		// Real time is used, so the 10 second delay before starting the thread ignores
		// Time.timeScale.
		float curTime = Time.realtimeSinceStartup;
		while ((Time.realtimeSinceStartup - curTime) < 10.0f)
			yield return null;
		
		newThrd.Start();
		
		while (true)
		{
			// Runs only while the main thread keeps updating coroutines, so a stall stops the
			// syncs and lets the thread's counter pull ahead.
			m_WatchDogThread.SynchCounts();
			
			curTime = Time.realtimeSinceStartup;
			while ((Time.realtimeSinceStartup - curTime) < m_WatchdogCheckInterval)
				yield return null;
		}
	}
	
	public void SetEnabled(bool enabled)
	{
		m_UseWatchdog = enabled;
	}
	
	public void SetCheckInterval(float interval)
	{
		m_WatchdogCheckInterval = interval;
	}
	
	public void SetMaxTime(int time)
	{
		m_WatchdogMaxTime = time;
	}
	
	public void SetFilePrefix(string prefix)
	{
		m_WatchFilePrefix = prefix;
	}
	
	/// <summary>
	/// The enable flag, max time and file prefix are read when this is called, because the
	/// coroutine builds the thread before its first yield.
	/// </summary>
	public void StartWatchdog()
	{
		StartCoroutine(WatchDog());
	}
	
	public void SetActive()
	{
		if (m_WatchDogThread != null)
		{
			m_WatchDogThread.SetActive();
		}
	}
}
