using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Analytic;
using TapjoyUnity;

public class RewardVideosBehaviour : MonoBehaviour, IEventObserver 
{
    private static readonly string TapjoyPrefabName = "TapjoyUnity";
    private static readonly string SdkKeyIOS = "YOUR_TAPJOY_SDK_KEY_IOS";
    private static readonly string SdkKeyAndroid = "YOUR_TAPJOY_SDK_KEY_ANDROID";

    private static readonly string RewardVideoPlacementName = "RewardVideo";
    private static readonly string OfferwallPlacementName = "OfferWall";
    private static readonly string MarketingVideoPlacementName = "MarketingVideo";
    private static readonly string InAppPurchaseCancelPlacementName = "InAppPurchaseCancel";
    private static readonly string ExitStorePlacementName = "ExitStore";
    private TJPlacement placementRewardVideo;
    private TJPlacement placementOfferwall;
    private TJPlacement placementMarketingVideo;
    private TJPlacement placementInAppPurchaseCancel;
    private TJPlacement placementExitStore;

    private bool rewardVideoInitialized = false;
    private bool offerwallInitialized = false;
    private bool marketingVideoInitialized = false;
    private bool inAppPurchaseCancelInitialized = false;
    private bool exitStoreInitialized = false;
    private bool isTestMode = false;
    /// <summary>
    /// The default empty delegates let completions be raised with no subscribers. Assigning null
    /// would make raising them throw.
    /// </summary>
    public Action<bool> OnDailyVideoCompleted = delegate(bool a) { };
    public Action OnMarketingVideoCompleted = delegate() { };

    private static RewardVideosBehaviour instance;

    /// <summary>
    /// The one reward videos behaviour, made on first use when no scene holds it.
    /// </summary>
    public static RewardVideosBehaviour Instance
    {
        get
        {
            // A GameObject made here is not kept across scenes until Initialize is called on it.
            if (instance == null)
            {
                instance = FindObjectOfType<RewardVideosBehaviour>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(RewardVideosBehaviour).Name).AddComponent<RewardVideosBehaviour>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Kept alive across parks; when Tapjoy is already connected (a park reopened), the placements are requested again.
    /// </summary>
    public void Initialize()
    {
        DontDestroyOnLoad(gameObject);
        // OnConnectSuccess does not fire again for a connection that already exists. The handler
        // is run directly instead, to resend the user ID and create any placements still missing.
        if (Tapjoy.IsConnected)
        {
            HandleConnectSuccess();
        }
    }

    private string UserId()
    {
        // The player's PlayfabId is the ID Tapjoy attributes offers and currency to.
        return SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
    }

    #region Monobehaviour Methods
    private void Start()
    {
        // Skipped when a session already exists, so a newly made instance reuses it.
        if (!Tapjoy.IsConnected)
        {
            // Every platform other than iPhone, the editor included, uses the Android key.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Tapjoy.Connect(SdkKeyIOS);
            }
            else
            {
                Tapjoy.Connect(SdkKeyAndroid);
            }
        }

        // isTestMode is private and never set in this class, so SDK debug output stays off.
        Tapjoy.SetDebugEnabled(isTestMode);
    }

    public bool CanPlayVideos()
    {
        // The flag is tested before IsContentReady. It only turns true after a request on that
        // placement succeeded, so a placement field that is still null is never dereferenced.
        return Tapjoy.IsConnected
            && rewardVideoInitialized
            && placementRewardVideo.IsContentReady()
            && FPSGuard.Instance.ShouldAllowVideoAds;
    }

    public void ShowRewardVideo()
    {
        // Unlike CanPlayVideos, this skips the FPS guard, so callers that must respect it check
        // CanPlayVideos first.
        if (Tapjoy.IsConnected && rewardVideoInitialized && placementRewardVideo.IsContentReady())
        {
            // Paired with TapjoyPlacementExited, which is sent when this placement is dismissed.
            EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementEntered, null);
            placementRewardVideo.ShowContent();
        }
    }

    public void ShowOfferWall()
    {
        if (Tapjoy.IsConnected && offerwallInitialized && placementOfferwall.IsContentReady())
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementEntered, null);
            placementOfferwall.ShowContent();
        }
    }

    public void ShowMarketingVideo()
    {
        if (Tapjoy.IsConnected && marketingVideoInitialized && placementMarketingVideo.IsContentReady())
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementEntered, null);
            placementMarketingVideo.ShowContent();
        }
    }

    public void ShowInAppPurchaseCancelHook()
    {
        if (Tapjoy.IsConnected
            && inAppPurchaseCancelInitialized
            && placementInAppPurchaseCancel.IsContentReady()
             && FPSGuard.Instance.ShouldAllowVideoAds)
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementEntered, null);
            placementInAppPurchaseCancel.ShowContent();
        }
    }

    public void ShowStoreExitHook()
    {
        if (Tapjoy.IsConnected
            && exitStoreInitialized
            && placementExitStore.IsContentReady()
            && FPSGuard.Instance.ShouldAllowVideoAds)
        {
            EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementEntered, null);
            placementExitStore.ShowContent();
        }
    }

    private void DailyVideoCompleted(bool wasUnityAd)
    {
        OnDailyVideoCompleted(wasUnityAd);
    }

    private void MarketingVideoCompleted()
    {
        OnMarketingVideoCompleted();
    }

    /// <summary>
    /// OnConnectSuccess is attached here and removed only in OnDestroy, so a connection made while
    /// the component is disabled still creates the placements. Awake runs before Start, so the
    /// handler is in place before Start calls Connect. The other SDK handlers are attached and
    /// removed with OnEnable and OnDisable.
    /// </summary>
    void Awake()
    {
        EventSystem.Register(this,
                typeof(ApplicationStateEvent));

        // A missing prefab is skipped without error, and the rest of Awake still runs.
        GameObject tapjoyPrefab = Resources.Load(TapjoyPrefabName) as GameObject;
        if (tapjoyPrefab != null)
        {
            GameObject go = Instantiate(tapjoyPrefab);
            go.name = TapjoyPrefabName;

            // Keep alive across scenes
            DontDestroyOnLoad(go);
        }

        // Called when the Tapjoy connection is established
        Tapjoy.OnConnectSuccess += HandleConnectSuccess;
    }

    void OnEnable()
    {
        // Called after the user ID is set on Tapjoy servers
        Tapjoy.OnSetUserIDSuccess += HandleSetUserIDSuccess;
        Tapjoy.OnSetUserIDFailure += HandleSetUserIDFailure;

        // Called when TJPlacement successfully receives content data, 
        // regardless of whether there is any content to show.
        TJPlacement.OnRequestSuccess += HandlePlacementRequestSuccess;

        // Called when the TJPlacement request fails.
        TJPlacement.OnRequestFailure += HandlePlacementRequestFailure;

        // Called when the content for this TJPlacement is available.
        TJPlacement.OnContentReady += HandlePlacementContentReady;

        // Called when the content for this TJPlacement has been shown.
        TJPlacement.OnContentShow += HandlePlacementContentShow;

        // Called when the content for this TJPlacement has been dismissed.
        TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;

        // Called if a TJActionRequest should be sent to handle an in-app purchase. 
        // The app should initiate the purchase flow for the provided product ID. 
        // When the purchase succeeds (or fails), the completed() (or failed()) method must be called on the TJActionRequest object.
        TJPlacement.OnPurchaseRequest += HandleOnPurchaseRequest;

        // Called if a TJActionRequest should be sent to handle an in-app reward. 
        // The app should reward the user with the provided item name and quantity. 
        // When the reward is delivered (or the reward fails), the completed() (or failed()) method must be called on the TJActionRequest object.
        TJPlacement.OnRewardRequest += HandleOnRewardRequest;

        // Called when the video for this TJPlacement begins playback.
        TJPlacement.OnVideoStart += HandleVideoStart;

        // Called when there was an error in the video for this TJPlacement.
        TJPlacement.OnVideoError += HandleVideoError;

        // Called when the video for this TJPlacement completes playback.
        TJPlacement.OnVideoComplete += HandleVideoComplete;

        // Called when the balance is successfully received from the server.
        Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
        Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;

        // Called when the currency is successfully awarded from an offer or video. 
        // It is NOT called when spending currency.
        Tapjoy.OnEarnedCurrency += HandleEarnedCurrency;

    }

    void OnDisable()
    {
        // Called after the user ID is set on Tapjoy servers
        Tapjoy.OnSetUserIDSuccess -= HandleSetUserIDSuccess;
        Tapjoy.OnSetUserIDFailure -= HandleSetUserIDFailure;

        // Called when TJPlacement successfully receives content data, 
        // regardless of whether there is any content to show.
        TJPlacement.OnRequestSuccess -= HandlePlacementRequestSuccess;

        // Called when the TJPlacement request fails.
        TJPlacement.OnRequestFailure -= HandlePlacementRequestFailure;

        // Called when the content for this TJPlacement is available.
        TJPlacement.OnContentReady -= HandlePlacementContentReady;

        // Called when the content for this TJPlacement has been shown.
        TJPlacement.OnContentShow -= HandlePlacementContentShow;

        // Called when the content for this TJPlacement has been dismissed.
        TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;

        // Called if a TJActionRequest should be sent to handle an in-app purchase. 
        // The app should initiate the purchase flow for the provided product ID. 
        // When the purchase succeeds (or fails), the completed() (or failed()) method must be called on the TJActionRequest object.
        TJPlacement.OnPurchaseRequest -= HandleOnPurchaseRequest;

        // Called if a TJActionRequest should be sent to handle an in-app reward. 
        // The app should reward the user with the provided item name and quantity. 
        // When the reward is delivered (or the reward fails), the completed() (or failed()) method must be called on the TJActionRequest object.
        TJPlacement.OnRewardRequest -= HandleOnRewardRequest;

        // Called when the video for this TJPlacement begins playback.
        TJPlacement.OnVideoStart -= HandleVideoStart;

        // Called when there was an error in the video for this TJPlacement.
        TJPlacement.OnVideoError -= HandleVideoError;

        // Called when the video for this TJPlacement completes playback.
        TJPlacement.OnVideoComplete -= HandleVideoComplete;

        // Called when the balance is successfully received from the server.
        Tapjoy.OnGetCurrencyBalanceResponse -= HandleGetCurrencyBalanceResponse;
        Tapjoy.OnGetCurrencyBalanceResponseFailure -= HandleGetCurrencyBalanceResponseFailure;

        // Called when the currency is successfully awarded from an offer or video. 
        // It is NOT called when spending currency.
        Tapjoy.OnEarnedCurrency -= HandleEarnedCurrency;

    }

    /// <summary>
    /// Removed only here, matching its subscription in Awake.
    /// </summary>
    void OnDestroy()
    {
        // Called when the Tapjoy connection is established
        Tapjoy.OnConnectSuccess -= HandleConnectSuccess;

    }
    #endregion Monobehaviour Methods

    #region IEventObserver methods
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is ApplicationStateEvent)
        {
            // Regaining focus refreshes the balance so earnings made outside the app are picked
            // up. This is skipped while disconnected.
            if ((ApplicationStateEvent)gameEvent == ApplicationStateEvent.OnApplicationFocus)
            {
                if (Tapjoy.IsConnected)
                {
                    Tapjoy.GetCurrencyBalance();
                }
            }
        }
    }
    #endregion IEventObserver methods

    #region Tapjoy Event Handling
    /// <summary>
    /// The user ID is set before any placement is requested. Its success callback then fetches the
    /// currency balance.
    /// </summary>
    public void HandleConnectSuccess()
    {
        // HANDLE USER ID SET
        // you need to set a unique user_id value for your game or app. this will identify the user who views an offer, takes an action and gets currency

        Tapjoy.SetUserID(UserId());

        // Only null placements are created, so repeated calls only resend the user ID. A null from
        // CreatePlacement leaves the field null, and the next connect success tries again.
        if (placementRewardVideo == null)
        {
            placementRewardVideo = TJPlacement.CreatePlacement(RewardVideoPlacementName);
            if (placementRewardVideo != null)
            {
                placementRewardVideo.RequestContent();
            }
        }
        if (placementOfferwall == null)
        {
            placementOfferwall = TJPlacement.CreatePlacement(OfferwallPlacementName);
            if (placementOfferwall != null)
            {
                placementOfferwall.RequestContent();
            }
        }
        if (placementMarketingVideo == null)
        {
            placementMarketingVideo = TJPlacement.CreatePlacement(MarketingVideoPlacementName);
            if (placementMarketingVideo != null)
            {
                placementMarketingVideo.RequestContent();
            }
        }
        if (placementInAppPurchaseCancel == null)
        {
            placementInAppPurchaseCancel = TJPlacement.CreatePlacement(InAppPurchaseCancelPlacementName);
            if (placementInAppPurchaseCancel != null)
            {
                placementInAppPurchaseCancel.RequestContent();
            }
        }
        if (placementExitStore == null)
        {
            placementExitStore = TJPlacement.CreatePlacement(ExitStorePlacementName);
            if (placementExitStore != null)
            {
                placementExitStore.RequestContent();
            }
        }

    }

    void HandleSetUserIDSuccess()
    {
        Tapjoy.GetCurrencyBalance();
    }

    void HandleSetUserIDFailure(string error)
    {
    }

    void HandlePlacementRequestFailure(TJPlacement placement, string error)
    {
        // A failure clears the flag so nothing is shown from this placement. Only reward video
        // failures are reported to analytics, and unknown names are ignored.
        if (placement.GetName() == RewardVideoPlacementName)
        {
            rewardVideoInitialized = false;

            AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdErrorEventName,
                                       new Dictionary<string, object>
                                           {
                                               { "videoAdNetworkError", "Tapjoy" }
                                           });
        }
        else if (placement.GetName() == OfferwallPlacementName)
        {
            offerwallInitialized = false;
        }
        else if (placement.GetName() == MarketingVideoPlacementName)
        {
            marketingVideoInitialized = false;
        }
        else if (placement.GetName() == InAppPurchaseCancelPlacementName)
        {
            inAppPurchaseCancelInitialized = false;
        }
        else if (placement.GetName() == ExitStorePlacementName)
        {
            exitStoreInitialized = false;
        }
    }

    private void HandlePlacementRequestSuccess(TJPlacement placement)
    {
        // A flag is set only when content came back. A success with nothing to show leaves the
        // flag as it was, so after a dismissal the placement stays unusable until a later request
        // brings content.
        if (placement.IsContentAvailable())
        {
            if (placement.GetName() == RewardVideoPlacementName)
            {
                rewardVideoInitialized = true;
            }
            else if (placement.GetName() == OfferwallPlacementName)
            {
                offerwallInitialized = true;
            }
            else if (placement.GetName() == MarketingVideoPlacementName)
            {
                marketingVideoInitialized = true;
            }
            else if (placement.GetName() == InAppPurchaseCancelPlacementName)
            {
                inAppPurchaseCancelInitialized = true;
            }
            else if (placement.GetName() == ExitStorePlacementName)
            {
                exitStoreInitialized = true;
            }
        }
        else
        {
            // A reward video request that returns no content is reported as the same analytics
            // error as a failed request.
            if (placement.GetName() == RewardVideoPlacementName)
            {
                AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdErrorEventName,
                        new Dictionary<string, object>
                            {
                                { "videoAdNetworkError", "Tapjoy" }
                            });
            }
        }
    }

    public void HandlePlacementContentReady(TJPlacement placement)
    {
        if (placement.IsContentAvailable())
        {
            return;
        }
        else
        {
            return;
        }
    }

    public void HandlePlacementContentShow(TJPlacement placement)
    {
    }

    /// <summary>
    /// Shown content is used up: the flag is cleared and new content is requested, so the Show
    /// methods refuse until the next request success.
    /// </summary>
    public void HandlePlacementContentDismiss(TJPlacement placement)
    {
        if (placement.GetName() == RewardVideoPlacementName)
        {
            rewardVideoInitialized = false;

            if (placementRewardVideo != null)
            {
                placementRewardVideo.RequestContent();
            }
        }
        else if (placement.GetName() == OfferwallPlacementName)
        {
            offerwallInitialized = false;

            if (placementOfferwall != null)
            {
                placementOfferwall.RequestContent();
            }

            // The offerwall can pay out currency, so the balance is refreshed to pick up what was
            // earned.
            Tapjoy.GetCurrencyBalance();
        }
        else if (placement.GetName() == MarketingVideoPlacementName)
        {
            marketingVideoInitialized = false;

            if (placementMarketingVideo != null)
            {
                placementMarketingVideo.RequestContent();
            }
        }
        else if (placement.GetName() == InAppPurchaseCancelPlacementName)
        {
            inAppPurchaseCancelInitialized = false;

            if (placementInAppPurchaseCancel != null)
            {
                placementInAppPurchaseCancel.RequestContent();
            }

            // Refreshed for the same reason as the offerwall.
            Tapjoy.GetCurrencyBalance();
        }
        else if (placement.GetName() == ExitStorePlacementName)
        {
            exitStoreInitialized = false;

            if (placementExitStore != null)
            {
                placementExitStore.RequestContent();
            }

            Tapjoy.GetCurrencyBalance();
        }

        // Sent for every dismissal, unknown placement names included, to pair with the
        // TapjoyPlacementEntered sent by the Show methods.
        EventSystem.Dispatch<UIEvent>(UIEvent.TapjoyPlacementExited, null);
    }

    void HandleOnPurchaseRequest(TJPlacement placement, TJActionRequest request, string productId)
    {
        // The request is marked completed at once, and productId is not used.
        request.Completed();
    }

    void HandleOnRewardRequest(TJPlacement placement, TJActionRequest request, string itemId, int quantity)
    {
        request.Completed();
    }

    public void HandleVideoStart(TJPlacement placement)
    {
    }

    public void HandleVideoError(TJPlacement placement, string message)
    {
    }

    public void HandleVideoComplete(TJPlacement placement)
    {
        if (placement.GetName() == RewardVideoPlacementName)
        {
            // Tapjoy completions pass false, marking the video as not a Unity ad.
            DailyVideoCompleted(false);
        }
        else if (placement.GetName() == OfferwallPlacementName)
        {
            // You'll want to get the currency balance if the user watched a video in an offerwall
            Tapjoy.GetCurrencyBalance();
        }
        else if (placement.GetName() == MarketingVideoPlacementName)
        {
            // The completion callback runs before the analytics event, so subscribers react even
            // if sending the event throws.
            MarketingVideoCompleted();

            AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdSeenEventName,
                                       new Dictionary<string, object> {
                                           { "videoAdNetwork", "Tapjoy" },
                                           { "videoAdFeature", "Marketing" }
                                       });
        }
    }

    public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
    {
    }

    public void HandleGetCurrencyBalanceResponseFailure(string error)
    {
    }

    /// <summary>
    /// The amount is added as hard currency and also logged as a purchase whose price is that same
    /// amount, for example 50 earned is logged as price 50.0.
    /// </summary>
    public void HandleEarnedCurrency(string currencyName, int amount)
    {
        Wallet.Instance.AddHardCurrency(amount, true);

        Tapjoy.ShowDefaultEarnedCurrencyAlert();

        AnalyticsWrapper.SendEvent(AnalyticsConstants.PurchaseEventName,
                                   new Dictionary<string, object> {
                                       { "purchaseProductID", "Tapjoy" },
                                       { "purchaseCurrency", currencyName },
                                       { "purchasePrice", (float)amount }
                                   });
    }
    #endregion Tapjoy Event Handling

}
