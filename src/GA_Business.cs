/*
 * Turns a business event into a parameter table, queues it under the GA_Purchase category, then
 * passes the event name to the ad support hook as a custom business event.
 */
using UnityEngine;
using System.Collections;

public class GA_Business
{

    public void NewEvent(string eventName, string currency, int amount)
    {
        CreateNewEvent(eventName, currency, amount);
    }

    private void CreateNewEvent(string eventName, string currency, int amount)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.EventID], eventName);
        parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Currency], currency);
        // The amount is stored as text, so 250 is sent as "250".
        parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Amount], amount.ToString());
        // The area is the configured CustomArea when it is not empty, otherwise the name of the
        // loaded level.
        parameters.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Level], (!GA.SettingsGA.CustomArea.Equals(string.Empty) ? GA.SettingsGA.CustomArea : Application.loadedLevelName));

        GA_Queue.AddItem(parameters, GA_Submit.CategoryType.GA_Purchase, false);

        GA_AdSupport.ShowAdStatic(GA_AdSupport.GAEventType.Custom, GA_AdSupport.GAEventCat.Business, eventName);
    }
}
