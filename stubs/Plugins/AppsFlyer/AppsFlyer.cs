// Stand-in for the AppsFlyer Unity SDK's AppsFlyer: calls are logged; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("[AppsFlyer stand-in] setAppsFlyerKey");
    }

    public static void setAppID(string appId)
    {
        Debug.Log("[AppsFlyer stand-in] setAppID " + appId);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("[AppsFlyer stand-in] trackRichEvent " + eventName + " " + string.Join(", ", eventValues));
    }
}
