// Stand-in for GameAnalytics' GA_Queue: events are recorded in memory and never sent.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GA_Queue
{
	private static readonly List<GA_Submit.Item> s_Queue = new List<GA_Submit.Item>();

	public static void AddItem(Hashtable parameters, GA_Submit.CategoryType type, bool stack)
	{
		s_Queue.Add(new GA_Submit.Item { Type = type, Parameters = parameters, AddTime = Time.time });
	}
}
