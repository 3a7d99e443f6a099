/*
 * Lists the gift items found in the player's inventory, one GiftFriendData element per gift,
 * showing the sender, the amount text and a type icon. After a click, all gift buttons are
 * disabled and the gift is opened both locally and on the server. Its completion comes back
 * through OnGiftCeremonyFinish, which goes through ViewManager into UpdateView. There the gift is
 * removed and the buttons are re-enabled, and when no gifts remain the view closes. Closing then
 * opens at most one follow-up popup, or else returns the game to its normal state.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialGiftView : BaseView
{
    /// <summary>
    /// Retry count passed to the server-side gift open.
    /// </summary>
    private const int NumberOfRetries = 3;

    /// <summary>
    /// UpdateView ignores NONE, because the switch has no case for it.
    /// </summary>
    public enum SocialGiftUpdateViewCommand
    {
        NONE,
        InitializeSocialGiftView,
        OnGiftReceivedCelebrationOver
    }

    /// <summary>
    /// The data field carries a List of ItemInstance for InitializeSocialGiftView and a
    /// GiftFriendData for OnGiftReceivedCelebrationOver.
    /// </summary>
    public struct SocialGiftUpdateViewData
    {
        public SocialGiftUpdateViewCommand command;
        public System.Object data;
    }

    [SerializeField]
    private Sprite ticketsGiftSprite;
    [SerializeField]
    private Sprite coinsGiftSprite;
    [SerializeField]
    private Sprite cardsGiftSprite;
    [SerializeField]
    private Sprite lanlevexProfilePicture;

    [SerializeField]
    private Transform containerViewport;

    private List<GiftFriendData> displayedGifts = new List<GiftFriendData>();
    private GameObject giftFriendPrefab;
    private static readonly string prefabFilePath = "UIElements/GiftFriendData";

    private static readonly string AdminGiftName = "Morgan";
    private static readonly string AdminGiftAnnotation = "Granted via Game Manager";

    #region Core
    /// <summary>
    /// Loads the element prefab from Resources once, unless it was already set.
    /// </summary>
    private void Awake()
    {
        if (giftFriendPrefab == null)
        {
            giftFriendPrefab = Resources.Load<GameObject>(prefabFilePath);
        }
    }
    #endregion

    #region Implementation of BaseView
    /// <summary>
    /// The OnFriendsRetrieved subscription added here is removed in TransitionOut. Each open must
    /// be paired with a close, or the handler would run more than once.
    /// </summary>
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);
        MemoryCleaner.CleanMemory();
        // Switches the main HUD, addressed by the hashed class name, to its info-only mode without
        // shop buttons while gifts are shown.
        ViewManager.Instance.UpdateView(Copper.Utils.StringHasher.AdHocHash(nameof(MainHUDView)), MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);

        SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.MenuOpen);
        SocialEventManager.OnFriendsRetrieved += OnFriendsRetrieved;
    }
    
    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.MenuClose);
        SocialEventManager.OnFriendsRetrieved -= OnFriendsRetrieved;
        AnnouncementManager.Instance.ReadyToShowAnnouncement();
        base.TransitionOut(onOutComplete);
        MemoryCleaner.CleanMemory();
    }
    
    public override void UpdateView(object data)
    {
        if (data == null)
        {
            return;
        }
        
        if (data is SocialGiftUpdateViewData)
        {
            SocialGiftUpdateViewData commandData = (SocialGiftUpdateViewData)data;
            SocialGiftUpdateViewCommand command = commandData.command;
            switch (command)
            {
                // The inventory list passed with the command is processed only after GetCatalog
                // succeeds. On failure, the view closes at once.
                case SocialGiftUpdateViewCommand.InitializeSocialGiftView:
                    Action onCatalogRetrievedSuccess = delegate {
                        UpdateViewOnCatalogRetrievedSuccess((List<ItemInstance>)commandData.data);
                    }; 
                    SocialInventoryManager.Instance.GetCatalog(onCatalogRetrievedSuccess, OnCatalogRetrievedFailed);
                    break;
                case SocialGiftUpdateViewCommand.OnGiftReceivedCelebrationOver:
                    GiftFriendData giftData = (GiftFriendData)commandData.data;
                    OnGiftReceived(giftData);
                    // Re-enables the buttons that OnGiftButtonClicked disabled, now that one gift
                    // has finished.
                    EnableAllGiftButtons(true);
                    if (displayedGifts.Count == 0)
                    {
                        CloseGiftView();
                    }
                    break;
            }
        }
    }
    #endregion

    #region View Managment
    /// <summary>
    /// Static so that it can be called without a view reference. Only the first applicable
    /// follow-up opens: an announcement, then the new-rank popup, then title news; when none
    /// applies, the normal game state is dispatched.
    /// </summary>
    public static void CloseGiftView()
    {
        ViewManager.Instance.RemoveView(ViewID.SocialGiftView, null, false);
        if (AnnouncementManager.Instance.HasAnnouncementToShow())
        {
            ViewManager.Instance.AddView(ViewID.AnnouncementView);
        }
        else if (LeaderboardsManager.Instance.ShouldShowNewRankPopup())
        {
            ViewManager.Instance.AddView(ViewID.NewRankPopupView, LeaderboardsManager.Instance.NewRankData);
        }
        else if (SocialPlatformsManager.Instance.ShouldShowTitleNews())
        {
            ViewManager.Instance.AddView(ViewID.PlayfabNewsPopupView, SocialPlatformsManager.Instance.TitleNews);
        }
        else
        {
            EventSystem.Dispatch(GameStateEvent.NormalGameState, null);
        }
    }
    #endregion

    #region Gift Display
    /// <summary>
    /// The match on "Gift" is case-sensitive, and other inventory items are skipped.
    /// </summary>
    private void UpdateViewOnCatalogRetrievedSuccess(List<ItemInstance> itemsInInventory)
    {
        for (int i = 0, count = itemsInInventory.Count; i < count; ++i)
        {
            ItemInstance itemInstance = itemsInInventory[i];

            // Add only gift items
            if (itemInstance.ItemId.Contains("Gift"))
            {
                    GiftFriendData giftFriendObject = UnityEngine.Object.Instantiate(giftFriendPrefab).GetComponent<GiftFriendData>();

					int AmountReward = 0;
					int TypeOfGift = SocialInventoryManager.Instance.GetItemContent(itemInstance.ItemId, out AmountReward);

					giftFriendObject.Initialize(TypeOfGift, AmountReward, itemInstance);
					
					AddGiftButtonListener(giftFriendObject);

					// The localization key is the display name in lower case with spaces replaced
					// by underscores; for example, "Gold Coins" becomes "gold_coins".
					giftFriendObject.SetGiftAmountText ( Localization.Instance.GetLocalizedString(itemInstance.DisplayName.ToLower().Replace(" ", "_")));
					// For card or pack items, the pack's locId replaces that text, but only when a
					// card pack whose id equals the display name exists.
					if (itemInstance.ItemId.ToLower().Contains ("card") || itemInstance.ItemId.ToLower().Contains ("pack")) {
						CardPack pack = CardPack.GetCardPackOfPackId (itemInstance.DisplayName.ToString ());
						if (pack != null) {
							giftFriendObject.SetGiftAmountText (Localization.Instance.GetLocalizedString (pack.locId));
						}
					}

					// Type 0 shows the cards icon and 1 the tickets icon; any other value falls
					// back to the coins icon.
					switch (TypeOfGift)
                    {
                        case 0:
                            giftFriendObject.SetGiftTypeImage(cardsGiftSprite);
                            break;
                        case 1:
                            giftFriendObject.SetGiftTypeImage(ticketsGiftSprite);
                            break;
                        default:
                            giftFriendObject.SetGiftTypeImage(coinsGiftSprite);
                            break;
                    }

					// Admin gift check
                    if (itemInstance.Annotation.Contains(AdminGiftAnnotation))
                    {
                        giftFriendObject.SetPlayerName(AdminGiftName);
                        giftFriendObject.SetPlayerProfileImage(lanlevexProfilePicture);
                    }
                    else
                    {
                        SetFriendInformation(giftFriendObject, itemInstance);
                    }

                    displayedGifts.Add(giftFriendObject);

                    giftFriendObject.transform.SetParent(containerViewport, false);
            }
        }
    }

    private void OnCatalogRetrievedFailed()
    {
        CloseGiftView();
    }

    /// <summary>
    /// Sets the friend name and profile picture of the sender
    /// </summary>
    private void SetFriendInformation(GiftFriendData giftFriendObject, ItemInstance itemInstance)
    {
        List<Evrivik.RCTM.Social.FriendInfo> friendsList = SocialPlatformsManager.Instance.GetFriendsList();

        for (int i = 0, count = friendsList.Count; i < count; ++i)
        {
            Evrivik.RCTM.Social.FriendInfo friend = friendsList[i];
            if (friend.PlayfabInfo != null && friend.PlayfabInfo.FriendPlayFabId == itemInstance.Annotation)
            {
                // friend found
                giftFriendObject.SetPlayerName(friend.Name);

                Texture2D photo = friend.GetProfilePicture();
                if (photo != null)
                {
                    // Uses the whole texture with a centred pivot.
                    Rect spriteRect = new Rect(0, 0, photo.width, photo.height);
                    giftFriendObject.SetPlayerProfileImage(
                        Sprite.Create(photo, spriteRect, new Vector2(0.5f, 0.5f)));
                }
            }
        }
    }

    /// <summary>
    /// The friends list came after the gifts were shown (Facebook connected meanwhile): sets their senders
    /// </summary>
    private void OnFriendsRetrieved()
    {
        // Re-runs the sender lookup for every gift still shown.
        for (int i = 0, count = displayedGifts.Count; i < count; ++i)
        {
            SetFriendInformation(displayedGifts[i], displayedGifts[i].ItemInstance);
        }
    }
    #endregion

    private void AddGiftButtonListener(GiftFriendData giftFriendData)
    {
        
        // The delegate captures this call's parameter, so each button opens its own gift.
        giftFriendData.AddButtonListener(delegate {
            OnGiftButtonClicked(giftFriendData);
        });   
    }

    private void OnGiftButtonClicked(GiftFriendData giftData)
    {
        // Disabling every button first blocks a second gift from being opened before this one's
        // ceremony ends.
        EnableAllGiftButtons(false);
        OpenGift(giftData);
        SocialInventoryManager.Instance.OpenGift(giftData.ItemInstance.ItemInstanceId, NumberOfRetries, null);
    }

    /// <summary>
    /// The "Gift_01" item always yields a freshly generated "Pack_Friend" pack. Other card or pack
    /// ids use the pack named by the display name. Both pack paths finish the ceremony at once.
    /// Everything else, including a pack id with no matching pack, starts the claimed ceremony and
    /// requests the item content. The gift then stays listed with the buttons disabled until
    /// OnGiftCeremonyFinish is called for it.
    /// </summary>
    private void OpenGift(GiftFriendData giftData)
    {
        if (giftData.ItemInstance.ItemId == "Gift_01"){
            CardPack cardPack = CardPack.GetCardPackOfPackId ("Pack_Friend");
            CardPack givenCardPack = new CardPack ();
            givenCardPack.Generate (cardPack);
            EventSystem.Dispatch (UIEvent.OpenPackPressed, givenCardPack, false);
            OnGiftCeremonyFinish(giftData);
        }else if (giftData.ItemInstance.ItemId.ToLower().Contains ("card") || giftData.ItemInstance.ItemId.ToLower().Contains ("pack")){ 
			CardPack cardPack = CardPack.GetCardPackOfPackId (giftData.ItemInstance.DisplayName.ToString ());
			if (cardPack != null) {
				CardPack givenCardPack = new CardPack ();
				givenCardPack.Generate (cardPack);
				// Only this admin colors pack is also recorded as a purchased pack in the shop.
				if (giftData.ItemInstance.ItemId == "Gift_Admin_Colors_Pack") {
					Shop.Instance.AddPurchasedPack (giftData.ItemInstance.ItemId);
				}

				EventSystem.Dispatch (UIEvent.OpenPackPressed, givenCardPack, false);
				OnGiftCeremonyFinish(giftData);
			}else{
				giftData.StartClaimedCeremony();
				SocialInventoryManager.Instance.RetrieveItemContent(giftData.ItemInstance.ItemId);
			}
        }else{
            
			giftData.StartClaimedCeremony();
			SocialInventoryManager.Instance.RetrieveItemContent(giftData.ItemInstance.ItemId);
		}
    }

    private void OnGiftReceived(GiftFriendData giftData)
    {
        // The item id is sent as empty when the gift has no ItemInstance.
        AnalyticsWrapper.SendEvent(AnalyticsConstants.GiftReceivedEventName, new Dictionary<string, object>(){
            { "giftedPlayerLevel", Account.Instance.PlayerLevel },
            { "giftSender", giftData.GetPlayerName() },
            { "giftReceivedId", giftData.ItemInstance == null ? string.Empty : giftData.ItemInstance.ItemId }
        });

        displayedGifts.Remove(giftData);
        Destroy(giftData.gameObject);
    }

    private void EnableAllGiftButtons(bool enable)
    {
        for (int i = 0, count = displayedGifts.Count; i < count; ++i)
        {
            displayedGifts[i].EnableButton(enable);
        }
    }

    /// <summary>
    /// Static, so it routes through ViewManager to whichever SocialGiftView instance is registered
    /// instead of needing a reference to it.
    /// </summary>
    public static void OnGiftCeremonyFinish(GiftFriendData giftData)
    {
        SocialGiftUpdateViewData commandData;
        commandData.command = SocialGiftUpdateViewCommand.OnGiftReceivedCelebrationOver;
        commandData.data = giftData;
        ViewManager.Instance.UpdateView(ViewID.SocialGiftView, commandData);
    }
}
