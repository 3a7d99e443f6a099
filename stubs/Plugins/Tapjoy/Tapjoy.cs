// Stand-in for the Tapjoy Unity SDK's TapjoyUnity.Tapjoy: Connect succeeds on the next frame; the currency balance
// is zero; tracking calls are logged.
using System;
using StandIn;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnSetUserIDSuccess;
        public static event Action<string> OnSetUserIDFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
        public static event Action<string, int> OnEarnedCurrency;

        public static bool IsConnected { get; private set; }

        public static void Connect(string sdkKey)
        {
            Debug.Log("[Tapjoy stand-in] Connect");
            PluginRunner.NextFrame(() =>
            {
                IsConnected = true;
                OnConnectSuccess?.Invoke();
            });
        }

        public static void SetDebugEnabled(bool enabled)
        {
            Debug.Log("[Tapjoy stand-in] SetDebugEnabled " + enabled);
        }

        public static void SetUserID(string userId)
        {
            Debug.Log("[Tapjoy stand-in] SetUserID " + userId);
            PluginRunner.NextFrame(() => OnSetUserIDSuccess?.Invoke());
        }

        public static void GetCurrencyBalance()
        {
            PluginRunner.NextFrame(() => OnGetCurrencyBalanceResponse?.Invoke("Currency", 0));
        }

        public static void ShowDefaultEarnedCurrencyAlert()
        {
            Debug.Log("[Tapjoy stand-in] ShowDefaultEarnedCurrencyAlert");
        }

        public static void TrackEvent(string name, long value)
        {
            Debug.Log("[Tapjoy stand-in] TrackEvent " + name + " " + value);
        }

        public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
        {
            Debug.Log("[Tapjoy stand-in] TrackEvent " + category + " " + name + " " + parameter1 + " " + parameter2 + " " + value);
        }

        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
        {
            Debug.Log("[Tapjoy stand-in] TrackPurchase " + productId + " " + productPrice + " " + currencyCode);
        }
    }
}
