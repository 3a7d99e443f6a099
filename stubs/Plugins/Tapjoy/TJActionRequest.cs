// Stand-in for the Tapjoy Unity SDK's TapjoyUnity.TJActionRequest: completing it is logged.
using UnityEngine;

namespace TapjoyUnity
{
    public class TJActionRequest
    {
        public void Completed()
        {
            Debug.Log("[Tapjoy stand-in] TJActionRequest.Completed");
        }
    }
}
