// Stand-in for the Helpshift Unity SDK's Helpshift.HelpshiftSdk: calls are logged; no FAQ is shown.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk instance;

        public static HelpshiftSdk getInstance()
        {
            if (instance == null) instance = new HelpshiftSdk();
            return instance;
        }

        public void install()
        {
            Debug.Log("[Helpshift stand-in] install");
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
            Debug.Log("[Helpshift stand-in] showFAQs");
        }
    }
}
