// Stand-in for GameAnalytics' GA_Design: design events, queued as GA_Business queues purchases.
using UnityEngine;
using System.Collections;

public class GA_Design
{
	public void NewEvent(string eventName)
	{
		CreateNewEvent(eventName, null);
	}

	public void NewEvent(string eventName, float eventValue)
	{
		CreateNewEvent(eventName, eventValue);
	}

	private void CreateNewEvent(string eventName, float? eventValue)
	{
		Hashtable parameters = new Hashtable();
		parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], eventName);
		if (eventValue.HasValue)
			parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Value], eventValue.Value.ToString());
		// The level field uses the custom area only when it is not empty; otherwise it uses the
		// scene that is currently loaded.
		parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Level], (!GA.SettingsGA.CustomArea.Equals(string.Empty) ? GA.SettingsGA.CustomArea : Application.loadedLevelName));

		GA_Queue.AddItem(parameters, GA_Submit.CategoryType.GA_Event, false);
	}
}
