/*
 * Keeps a process-wide cache of API results, stored as either text or bytes under a string id,
 * each with an absolute UTC expiry. Lookups check the in-memory dictionary first and, when disk
 * use is allowed, fall back to an "<id>.cache" file in the "api" folder, loading it into memory.
 * Expired entries are dropped from both memory and disk when a lookup meets them or a flush runs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public static class QuavaVoAPICache
{
	[Serializable]
	public class CacheItem
	{
		public DateTime Expires;
		public string Data;
		public byte[] DataBytes;

		public bool IsExpired()
		{
			return Expires < DateTime.UtcNow;
		}
	}

	private static Dictionary<string, CacheItem> _cache = new Dictionary<string, CacheItem>();

	public static bool DiskCacheEnabled = true;

	public static bool CanSaveToDisk()
	{
		// Disk persistence is off when DiskCacheEnabled is false and inside the editor or web
		// player, while memory caching still works.
		return DiskCacheEnabled && !Application.isWebPlayer && !Application.isEditor;
	}
	
	public static void Reset()
	{
		// Only the in-memory map is replaced, so files on disk stay and a later lookup can load
		// them back while they are unexpired.
		_cache = new Dictionary<string, CacheItem>();
	}
	public static bool IsCached(string id)
	{
		CacheItem item;
		if (TryGetCacheItem(id, out item))
		{
			if (!item.IsExpired())
			{
				return true;
			}
			else
			{
				UnCache(id);
			}
		}
		
		return false;
	}

	public static void Cache(string id, string data, float timespan)
	{
		Cache(id, data, null, timespan);
	}

	public static void Cache(string id, byte[] data, float timespan)
	{
		Cache(id, null, data, timespan);
	}

	/// <summary>
	/// Each store sets both fields and leaves the unused one null, so reading a string entry
	/// through the byte[] overload of TryGetFromCache returns true with null data.
	/// </summary>
	private static void Cache(string id, string data, byte[] dataBytes, float timespan)
	{
		CacheItem item;
		if (_cache.ContainsKey(id))
		{
			item = _cache[id];
		}
		else
		{
			item = new CacheItem();
			_cache.Add(id, item);
		}
		
		// A timespan of 30 stored at 12:00:00 UTC expires after 12:00:30, and zero or a negative
		// value makes the entry stale at once.
		item.Expires = DateTime.UtcNow.AddSeconds(timespan);
		item.Data = data;
		item.DataBytes = dataBytes;

		if (CanSaveToDisk())
			Utilities.SavePersistent<CacheItem>(id + ".cache", item, "api");
	}

	private static void UnCache(string id)
	{
		_cache.Remove(id);
		if (CanSaveToDisk())
			Utilities.DeletePersistent(id + ".cache", "api");
	}

	private static bool TryGetCacheItem(string id, out CacheItem item)
	{
		item = null;
		if (_cache.ContainsKey(id))
		{
			item = _cache[id];
		}
		else if (CanSaveToDisk() && Utilities.TryLoadPersistent<CacheItem>(id + ".cache", out item, "api"))
		{
			_cache.Add(id, item);
		}

		// This also catches entries just loaded from disk, which are added and then removed again.
		if (item != null && item.IsExpired() == true)
		{
			item = null;
			UnCache(id);
		}

		return item != null;
	}

	public static bool TryGetFromCache(string id, out byte[] data)
	{
		CacheItem item = null;
		if (TryGetCacheItem(id, out item))
		{
			data = item.DataBytes;
			return true;
		}
		
		data = null;
		return false;
	}

	public static bool TryGetFromCache(string id, out string data)
	{
		CacheItem item = null;
		if (TryGetCacheItem(id, out item))
		{
			data = item.Data;
			return true;
		}

		data = null;
		return false;
	}

	public static void FlushExpired()
	{
		List<string> removekeys = null;
		// Keys are gathered first because UnCache removes from _cache, and changing a Dictionary
		// while enumerating it throws.
		foreach (string key in _cache.Keys)
		{
			if (_cache[key].IsExpired())
			{
				if (removekeys == null)
				{
					removekeys = new List<string>();
				}
				removekeys.Add(key);
			}
		}
		if (removekeys == null)
		{
			//nothing to flush
			return;
		}
		foreach (string key in removekeys)
		{
			UnCache(key);
		}
	}

	public static void FlushAll()
	{
		// Only keys held in memory are walked, so cache files never loaded in this session stay on
		// disk.
		List<string> removekeys = new List<string>();
		foreach (string key in _cache.Keys)
		{
			removekeys.Add(key);
		}
		foreach (string key in removekeys)
		{
			UnCache(key);
		}
	}
}
