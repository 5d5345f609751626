// Stand-in for GameAnalytics' GA_Submit (the old GA Unity SDK): the event categories and the queued item;
// nothing is submitted.
using System.Collections;
using System.Collections.Generic;

public class GA_Submit
{
	public enum CategoryType { GA_User, GA_Event, GA_Purchase }

	public static Dictionary<CategoryType, string> Categories = new Dictionary<CategoryType, string>
	{
		{ CategoryType.GA_User, "user" },
		{ CategoryType.GA_Event, "design" },
		{ CategoryType.GA_Purchase, "business" }
	};

	public struct Item
	{
		public CategoryType Type;
		public Hashtable Parameters;
		public float AddTime;
	}
}
