// Stand-in for the DeltaDNA SDK's DeltaDNA.DDNA: the SDK start and recorded events are logged; nothing is uploaded.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA : Singleton<DDNA>
    {
        public string ClientVersion { get; set; }

        /// <summary>
        /// envKey, collectURL and engageURL are ignored here; the DeltaDNA SDK uses them to reach
        /// its services.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            Debug.Log("[DeltaDNA stand-in] StartSDK user " + userID + ", client version " + ClientVersion);
        }

        public void RecordEvent(string eventName)
        {
            Debug.Log("[DeltaDNA stand-in] RecordEvent " + eventName);
        }

        public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
        {
            Debug.Log("[DeltaDNA stand-in] RecordEvent " + eventName + " (" + eventParams.Count + " parameters)");
        }

        public void RecordEvent(Transaction transaction)
        {
            Debug.Log("[DeltaDNA stand-in] RecordEvent " + transaction);
        }

        public void Upload()
        {
        }
    }
}
