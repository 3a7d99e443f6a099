using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Social;
using UnityEngine.UI;
using System;
using Evrivik.RCTM.Player;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Views;

/// <summary>
/// Dialog for sending a gift to the FriendInfo passed to UpdateView. The cost and currency come
/// from giftingData, and the button state and countdown refresh once per second.
/// </summary>
public class SendaGiftDialogView : BaseView
{
    /// <summary>
    /// The view button that will allow the player to send a gift
    /// </summary>
    [SerializeField]
    private Button sendGiftButtonOn;

    /// <summary>
    /// The darkened inactive button when not allowed to send a gfit
    /// </summary>
    [SerializeField]
    private Button sendGiftButtonOff;

    /// <summary>
    /// The cost Text for the active button to make sure the player knows how much this gift cost
    /// </summary>
    [SerializeField]
    private Text costOnText;

    /// <summary>
    /// The cost Text for the inactive button to make sure the player knows how much this gift cost
    /// </summary>
    [SerializeField]
    private Text costOffText;

    /// <summary>
    /// The cost ticket iconholder to make sure the player knows this gift cost the premium currency
    /// </summary>
    [SerializeField]
    private GameObject ticketIconOn;

    /// <summary>
    /// The cost ticket iconholder (inactive) to make sure the player knows this gift cost the premium currency
    /// </summary>
    [SerializeField]
    private GameObject ticketIconOff;

    /// <summary>
    /// The cost coins iconholder to make sure the player knows this gift cost the soft currency
    /// </summary>
    [SerializeField]
    private GameObject coinsIconOn;

    /// <summary>
    /// The cost coins iconholder (inactive) to make sure the player knows this gift cost the soft currency
    /// </summary>
    [SerializeField]
    private GameObject coinsIconOff;

    /// <summary>
    /// The text message to display. 
    /// ActiveMessage when it is possible to send gift, inactive message with timer when not possible to send a gift.
    /// </summary>
    [SerializeField]
    private Text messageSendGift;
    
    /// <summary>
    /// The text level of the player.
    /// </summary>
    [SerializeField]
    private Text playerLevel;

    /// <summary>
    /// The text parkValue of the player.
    /// </summary>
    [SerializeField]
    private Text playerParkValue;

    /// <summary>
    /// The text name of the player.
    /// </summary>
    [SerializeField]
    private Text playerName;

    /// <summary>
    /// The image profile picture of the player.
    /// </summary>
    [SerializeField]
    private Image playerProfilePicture;

    /// <summary>
    /// The image containing the gift model and all the informations about him.
    /// </summary>
    [SerializeField]
    private Image gift;

    private FriendInfo giftedFriendInfo = null;

    /// <summary>
    /// Time.time at which Update next refreshes. It starts at 0, so the first Update refreshes at
    /// once.
    /// </summary>
    private float nextTime = 0f;

    /// <summary>
    /// Defaults used until UpdateView reads giftingData and overwrites them.
    /// </summary>
    private int giftPrice = 10000;
    private bool giftIsSoftCurrency = true;

    private static readonly string PushNoteGiftTimer           = "pushnotes__gift_available";
    /// <summary>
    /// The same id is used to cancel and to schedule in OnGiftSuccess, so a new gift's notification
    /// replaces the pending one.
    /// </summary>
    private static readonly int PushNoteGiftTimerHash = PushNoteGiftTimer.GetHashCode();

    private static readonly string SendAGiftActiveMessage      = "view__send_a_gift__active_message";
    private static readonly string SendAGiftInactiveMessage    = "view__send_a_gift__inactive_message";

    private static readonly string GiftLimitMessage            = "view__social__gift_limit__message";
    private static readonly string GiftLimitError              = "view__social__gift_limit__error";

    private static readonly string TimeHourMinuteMessage       = "view__main_hud__free_pack__counter_message";
    private static readonly string TimeMinuteSecondMessage     = "view__main_hud__video_pack__counter_message";

    #region Initialization
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        OnBackButtonPressed = UI_CloseView;

        base.TransitionIn(onInComplete);

        // Runs after base.TransitionIn and switches the main HUD to its info-only mode.
        ViewManager.Instance.UpdateView((int)ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen, 1.0f);
    }

    private void RefreshGiftButton()
    {
        // Available only when this friend can be gifted and the overall gifting limit isn't
        // reached.
        bool hasSendGiftAvailable = SocialInventoryManager.Instance.PlayerGiftingInfo.CanGiftPlayer(giftedFriendInfo) &&
            !SocialInventoryManager.Instance.PlayerGiftingInfo.HasReachedGiftingLimit();

        // Exactly one of the On/Off buttons is active at any time.
        sendGiftButtonOn.interactable = hasSendGiftAvailable;
        sendGiftButtonOn.gameObject.SetActive(hasSendGiftAvailable);

        sendGiftButtonOff.interactable = !hasSendGiftAvailable;
        sendGiftButtonOff.gameObject.SetActive(!hasSendGiftAvailable);

        string activeMessage = string.Empty;
        if(hasSendGiftAvailable)
        {
            activeMessage = Localization.Instance.GetLocalizedString(SendAGiftActiveMessage);
        }
        else if( giftedFriendInfo != null )
        {
            TimeSpan? diff = SocialInventoryManager.Instance.PlayerGiftingInfo.GetDelta(giftedFriendInfo);

            if( diff.HasValue )
            {
                // Over an hour shows hours and minutes, otherwise minutes and seconds. Example:
                // 1h05m30s gives (1, 5), and 0h42m10s gives (42, 10). The int casts truncate, so
                // 59m59s still uses the minute format.
                activeMessage = string.Format(Localization.Instance.GetLocalizedString(SendAGiftInactiveMessage),
                    ((int)diff.Value.TotalHours > 0)?
                        string.Format(Localization.Instance.GetLocalizedString(TimeHourMinuteMessage), (int)diff.Value.TotalHours, diff.Value.Minutes)
                            :
                        string.Format(Localization.Instance.GetLocalizedString(TimeMinuteSecondMessage), (int)diff.Value.TotalMinutes, diff.Value.Seconds)
                    );  
            }
            else if( SocialInventoryManager.Instance.PlayerGiftingInfo.HasReachedGiftingLimit() )
            {
                // This friend has no wait left but the limit is reached, so the soonest-expiring
                // delta is shown under the limit message.
                diff = SocialInventoryManager.Instance.PlayerGiftingInfo.GetSmallestDelta();

                if (diff.HasValue)
                {
                    activeMessage = Localization.Instance.GetLocalizedString(GiftLimitMessage) + "\n" +
                        (((int)diff.Value.TotalHours > 0) ?
                            string.Format(Localization.Instance.GetLocalizedString(TimeHourMinuteMessage), (int)diff.Value.TotalHours, diff.Value.Minutes)
                                :
                            string.Format(Localization.Instance.GetLocalizedString(TimeMinuteSecondMessage), (int)diff.Value.TotalMinutes, diff.Value.Seconds));
                }
            }
            
        }
        else if( SocialInventoryManager.Instance.PlayerGiftingInfo.HasReachedGiftingLimit() )
        {
            // With no friend set, only the limit error can show. Otherwise the message stays
            // empty.
            activeMessage = Localization.Instance.GetLocalizedString(GiftLimitError);
        }

        messageSendGift.text = activeMessage;

        // GetComponentsInChildren includes gift's own Image, so the whole gift visual is hidden
        // when gifting is unavailable.
        Image[] giftImages = gift.GetComponentsInChildren<Image>();
        for(int i = 0, iMax = giftImages.Length; i < iMax; ++i )
        {
            giftImages[i].enabled = hasSendGiftAvailable;
        }
    }

    public void Update()
    {
        // Refreshes at most once a second, enough for a seconds countdown without rebuilding text
        // every frame.
        if( Time.time >= nextTime )
        {
            RefreshGiftButton();

            nextTime = Time.time + 1.0f;
        }
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        // Removes the handler added in UpdateView.
        SocialEventManager.OnUserDataRetrieved  -= OnUserDataRetrieved;
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1.0f);

        base.TransitionOut(onOutComplete);
    }
    #endregion

    #region Button Events
    public void UI_ConfirmSendGift()
    {
        if (giftedFriendInfo == null || giftedFriendInfo.PlayfabInfo == null)
        {
            return;
        }

        // Check if sufficient currency
        bool hasEnoughCurrency = giftIsSoftCurrency ? Wallet.Instance.HasEnoughSoftCurrency(giftPrice, true) : Wallet.Instance.HasEnoughHardCurrency(giftPrice, true);
        if( hasEnoughCurrency )
        {
            string eventName = AnalyticsConstants.GiftSentEventName;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("giftingPlayerLevel", Account.Instance.PlayerLevel);
            parameters.Add("giftingNbFriends", SocialPlatformsManager.Instance.GetFriendsList().Count);

            AnalyticsWrapper.SendEvent(eventName, parameters);

            // Disabled while the gift request runs. The next RefreshGiftButton pass resets it from
            // availability.
            sendGiftButtonOn.interactable = false;

            SocialInventoryManager.Instance.GiftCardPack(giftedFriendInfo.PlayfabInfo.FriendPlayFabId, () => OnGiftSuccess());
        }
    }

    /// <summary>
    /// Currency is consumed only in this success callback, so no charge is made unless the gift
    /// request reports success.
    /// </summary>
    private void OnGiftSuccess()
    {
        //Consume proper currency
        if (giftIsSoftCurrency)
        {
            Wallet.Instance.ConsumeSoftCurrency(giftPrice);
        }
        else
        {
            Wallet.Instance.ConsumeHardCurrency(giftPrice);
        }
        sendGiftButtonOn.interactable = true;
            
        DateTime? giftDateTime = TimeManager.Instance.GetDateTime();
        // Falls back to the last known time when the current time is null.
        giftDateTime = giftDateTime == null ? TimeManager.Instance.GetLastKnownDateTime() : giftDateTime;

        SocialInventoryManager.Instance.PlayerGiftingInfo.AddPlayerGifted(giftedFriendInfo.PlayfabInfo.FriendPlayFabId, giftDateTime);
            
        // Counts one friend-send toward missions.
        EventSystem.Dispatch(MissionEnum.Mission,
            new MissionActionGoal(MissionActionEnum.Send, MissionGoalEnum.Friend, 1, string.Empty, CardTypeEnum.None, string.Empty, string.Empty, CardRarityEnum.None, FoodTypeEnum.None, UtilityTypeEnum.None, CoasterTypeEnum.None ));

        NotificationsManager.Instance.CancelNotification(PushNoteGiftTimerHash);
        // Schedules the reminder at now plus the full gifting timer, in minutes. Both nullable
        // results must have values, because .Value on null throws.
        DateTime? giftResetTime = TimeManager.Instance.GetDateTimeForWaitTime( (float)SocialInventoryManager.Instance.PlayerGiftingInfo.GetTimerTotalTime().Value.TotalMinutes, null );
        NotificationsManager.Instance.ScheduleNotification(giftResetTime.Value, Localization.Instance.GetLocalizedString(PushNoteGiftTimer), PushNoteGiftTimerHash);
            
        UI_CloseView();
    }
    #endregion

    #region Update View
    public override void UpdateView(object data)
    {
        if (data is FriendInfo)
        {
            // Only FriendInfo data is handled. Other data is ignored.
            giftedFriendInfo = data as FriendInfo;
            playerName.text = giftedFriendInfo.Name;
            playerLevel.text = giftedFriendInfo.Level.ToString();
            playerParkValue.text = Localization.Instance.StringFormatParkValue(giftedFriendInfo.ParkValue, false);
            Texture2D texProfile = giftedFriendInfo.GetProfilePicture();
            if (texProfile != null)
            {
                Rect rec = new Rect(0, 0, texProfile.width, texProfile.height);
                // The sprite covers the whole texture with a centred pivot.
                playerProfilePicture.sprite = Sprite.Create(texProfile, rec, new Vector2(0.5f, 0.5f));
            }
            RefreshGiftButton();

            // Subscribed on each FriendInfo update and removed in TransitionOut.
            SocialEventManager.OnUserDataRetrieved += OnUserDataRetrieved;

            giftIsSoftCurrency = SocialInventoryManager.Instance.giftingData.giftCostType == CurrencyTypeEnum.Coin;
            giftPrice = SocialInventoryManager.Instance.giftingData.giftCostValue;

            // Ticket icons show for a non-coin cost and coin icons for a Coin cost, on both
            // buttons so the hidden variant matches.
            ticketIconOn.SetActive( !giftIsSoftCurrency );
            ticketIconOff.SetActive( !giftIsSoftCurrency );
            coinsIconOn.SetActive( giftIsSoftCurrency );
            coinsIconOff.SetActive( giftIsSoftCurrency );

            costOnText.text = giftPrice.ToString();
            costOffText.text = giftPrice.ToString();
        }
    }
    #endregion

    public void UI_CloseView()
    {
        ViewManager.Instance.RemoveView((int)ViewID.SendaGiftDialogView, null);
        // Closing goes back to the FriendFinder view.
        ViewManager.Instance.AddView((int)ViewID.FriendFinder, null);
    }

    private void OnUserDataRetrieved(FriendInfo friendInfo)
    {
        // The picture is refreshed only when the retrieved info is the gifted friend, compared
        // with ==.
        if (friendInfo == giftedFriendInfo)
        {
            Texture2D texProfile = giftedFriendInfo.GetProfilePicture();
            if (texProfile != null)
            {
                Rect rec = new Rect(0, 0, texProfile.width, texProfile.height);
                playerProfilePicture.sprite = Sprite.Create(texProfile, rec, new Vector2(0.5f, 0.5f)); 
            }
        }
    }
}
