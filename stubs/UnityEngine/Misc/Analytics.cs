// Stand-in for the Unity engine: Unity Analytics, logging each call and sending nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// These methods return nothing here; in Unity they return an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName) { Debug.Log("Analytics.CustomEvent " + customEventName); }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics.CustomEvent " + customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}");
        }

        public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            Debug.Log("Analytics.Transaction " + productId + " " + amount + " " + currency);
        }
    }
}
