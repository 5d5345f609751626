/*
 * Analytics entry points with empty bodies, so starting a session or tagging an event does
 * nothing, whatever arguments are passed.
 */
using System.Collections.Generic;


public static class Localytics
{
    public static void startSession(string apiKey, string[] customDimensions = null)
    {
    }

    public static void tagEvent(string eventName, Dictionary<string, string> attributes = null)
    {
    }

    public static void tagEvent(string eventName, Dictionary<string, string> attributes, List<string> customDimensions, long valueIncrease)
    {
    }
}
