/*
 * Holds a weapon's forge loadout as a dictionary that is parsed from and written back to strings
 * of the form "key:value|key:value". Values that start with "1/" carry a tick count.
 * FromStringServer turns that count from an offset relative to now into absolute UTC ticks.
 * ToStringClient turns the counts back into offsets only for the length of one serialization.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForgeLoadout
{
	protected Dictionary<string, string> m_Entries;
	public Dictionary<string, string> Entries { get { return m_Entries; } }
	
	public ForgeLoadout()
	{
		m_Entries = new Dictionary<string, string>(); 
	}
	
	public ForgeLoadout(string loadout)
	{
		FromString(loadout);
	}
	
	/// <summary>
	/// The dictionary is always replaced first, so null or empty input leaves an empty loadout.
	/// Text after a second colon is dropped, and a repeated key makes Add throw. For example,
	/// "sword:3|gem" gives sword→"3" and gem→"".
	/// </summary>
	public void FromString(string loadout)
	{
		m_Entries = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(loadout))
		{
			return;
		}

		var entries = loadout.Split('|');
		for (int i = 0; i < entries.Length; ++i)
		{
			if (string.IsNullOrEmpty(entries[i]))
			{
				continue;
			}
			
			var entryTokens = entries[i].Split(':');
			if (entryTokens.Length == 0 || entryTokens[0].Length <= 0)
			{
				continue;
			}
			
			m_Entries.Add(entryTokens[0], entryTokens.Length <= 1 ? string.Empty : entryTokens[1]);
		}
	}
	
	/// <summary>
	/// An empty value is written as the bare key, so "gem" round-trips as itself; entries follow
	/// dictionary enumeration order.
	/// </summary>
	public override string ToString()
	{
		var loadout = string.Empty;
		int curIndex = 0;
		foreach (var kvp in m_Entries)
		{
			loadout += kvp.Key;
			if (!string.IsNullOrEmpty(kvp.Value))
			{
				loadout += ':' + kvp.Value;
			}
			
			if ((++curIndex) < m_Entries.Count)
			{
				loadout += '|';
			}
		}

		return loadout;
	}
	
	public void FromStringServer(string loadout)
	{
		FromString(loadout);
		ConvertEntryTimestamps(false);
	}
	
	public string ToStringClient()
	{
		ConvertEntryTimestamps(true);
		var loadout = ToString();
		ConvertEntryTimestamps(false);
		
		return loadout;
	}
	
	protected void ConvertEntryTimestamps(bool ToDelta)
	{
		// Changes are gathered in a side dictionary because assigning into m_Entries while
		// enumerating it would throw.
		var convDict = new Dictionary<string, string>();
		foreach (var kvp in m_Entries)
		{
			//'1/' indicates a IFEIP timestamp
			if (kvp.Value.Length > 1 && kvp.Value[0] == '1' && kvp.Value[1] == '/')
			{
				if (ToDelta)
				{
					convDict.Add(kvp.Key, "1/" + (long.Parse(kvp.Value.Substring(2)) - System.DateTime.UtcNow.Ticks));
				}
				else
				{
					// For example, "1/600000000" (60 s of ticks) becomes "1/" followed by the
					// current UTC ticks plus 600000000.
					convDict.Add(kvp.Key, "1/" + (long.Parse(kvp.Value.Substring(2)) + System.DateTime.UtcNow.Ticks));
				}
			}
		}

		foreach (var kvp in convDict)
		{
			m_Entries[kvp.Key] = kvp.Value;
		}
	}
	
	//specialized wrappers around m_Entries dictionary
	public bool TryGetValue(string key, out string val)
	{
		return m_Entries.TryGetValue(key, out val);
	}
	
	public void SetValue(string key, string val)
	{
		m_Entries[key] = val;
	}
	
	public string[] GetEntries()
	{
		string[] entries = new string[m_Entries.Count];
		int iEntry = 0;
		foreach (var k in m_Entries.Keys)
		{
			entries[iEntry++] = k;
		}
		
		return entries;
	}
}
