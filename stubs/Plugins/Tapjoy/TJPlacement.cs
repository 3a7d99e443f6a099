// Stand-in for the Tapjoy Unity SDK's TapjoyUnity.TJPlacement: every placement has content (a reward video) once
// requested; showing it plays to the end and is dismissed, over the next frames.
using System;
using StandIn;
using UnityEngine;

namespace TapjoyUnity
{
    public class TJPlacement
    {
        readonly string name;
        bool contentReady;

        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
        public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;
        public static event Action<TJPlacement> OnVideoStart;
        public static event Action<TJPlacement, string> OnVideoError;
        public static event Action<TJPlacement> OnVideoComplete;

        TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        public string GetName()
        {
            return name;
        }

        public bool IsContentAvailable()
        {
            return contentReady;
        }

        public bool IsContentReady()
        {
            return contentReady;
        }

        public void RequestContent()
        {
            // Every request succeeds one frame later and fires request success, then content
            // ready. The Tapjoy SDK asks its server for content and can report a request failure
            // instead.
            PluginRunner.NextFrame(() =>
            {
                contentReady = true;
                OnRequestSuccess?.Invoke(this);
                OnContentReady?.Invoke(this);
            });
        }

        public void ShowContent()
        {
            if (!contentReady) return;
            contentReady = false;
            Debug.Log("[Tapjoy stand-in] ShowContent " + name);
            PluginRunner.NextFrame(() =>
            {
                OnContentShow?.Invoke(this);
                OnVideoStart?.Invoke(this);
                PluginRunner.NextFrame(() =>
                {
                    OnVideoComplete?.Invoke(this);
                    OnContentDismiss?.Invoke(this);
                });
            });
        }
    }
}
