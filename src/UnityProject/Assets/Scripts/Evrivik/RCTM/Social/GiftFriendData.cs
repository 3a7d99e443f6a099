/*
 * Drives one gift row in the UI. It shows the sender's name, picture, gift icon and amount, and on
 * claim plays the matching effect while the HUD animates the currency counter. Initialize must be
 * called before a ceremony will run; it takes the currency ID, amount and PlayFab item instance.
 * The same caller-supplied action is attached to both buttons, and EnableButton toggles them
 * together.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using PlayFab.ClientModels;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;

public class GiftFriendData : MonoBehaviour
{
    [SerializeField]
    private Button claimButton;
    [SerializeField]
    private Button cardButton;
    [SerializeField]
    GameObject coinsVFX;
    [SerializeField]
    GameObject ticketsVFX;

    [SerializeField]
    Image giftTypeImage;
    [SerializeField]
    Text giftAmountText;
    [SerializeField]
    Image profileImage;
    [SerializeField]
    Text playerNameText;

    private bool initialized;

    /// <summary>
    /// Compared against the PlayFab virtual currency IDs to choose the ticket or coin ceremony; any
    /// other value does nothing.
    /// </summary>
    private int itemID;
    private int giftAmount;

    private PlayFab.ClientModels.ItemInstance itemInstance;
    public ItemInstance ItemInstance { get {return itemInstance; } }

    public void Awake()
    {
        initialized = false;
    }

    /// <summary>
    /// Only the first call takes effect. Awake clears the flag once, so later calls on the same
    /// instance are ignored.
    /// </summary>
    public void Initialize (int itemID, int giftAmount, PlayFab.ClientModels.ItemInstance itemInstance)
    {
        if (initialized == true)
            return;

        this.itemID = itemID;
        this.giftAmount = giftAmount;
        this.itemInstance = itemInstance;

        initialized = true;
    }

    public void SetGiftTypeImage (Sprite sprite)
    {
        giftTypeImage.sprite = sprite;
    }

    public void SetGiftAmountText (string amount)
    {
        giftAmountText.text = amount;
    }

    public void SetPlayerName(string name)
    {
        playerNameText.text = name;
    }

    public void SetPlayerProfileImage (Sprite sprite)
    {
        profileImage.sprite = sprite;
    }

    public string GetPlayerName()
    {
        return playerNameText.text;
    }

    public void UI_OnClaimButtonPressed ()
    {
        switch (itemID)
        {
            case (int)RuntimeDataConstants.PlayfabVirtualCurrencyID.TICKET:
                StartTicketCeremony ();
                break;
            case (int)RuntimeDataConstants.PlayfabVirtualCurrencyID.COIN:
                StartCoinCeremony ();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same dispatch as the claim button, callable from code rather than a click.
    /// </summary>
    public void StartClaimedCeremony ()
    {
        switch (itemID)
        {
            case (int)RuntimeDataConstants.PlayfabVirtualCurrencyID.TICKET:
                StartTicketCeremony ();
                break;
            case (int)RuntimeDataConstants.PlayfabVirtualCurrencyID.COIN:
                StartCoinCeremony ();
                break;
            default:
                break;
        }
    }

    private void StartCoinCeremony ()
    {
        if (!initialized)
            return;

        CelebrationManager.celebrationFXManager.PlayGiftVFX (itemID, this, coinsVFX);

        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView> (ViewID.MainHUDView);

        if (mainHUDView)
        {
            // Animates from the current soft-currency balance to that balance plus the gift; for
            // example, 500 with a gift of 50 lerps to 550. The wallet itself is not changed here.
            float fromValue = Wallet.Instance.SoftCurrency;
            float toValue = fromValue + giftAmount;

            mainHUDView.StartRefreshLerpSoftCurrency (fromValue, toValue);
        }
    }

    private void StartTicketCeremony ()
    {
        if (!initialized)
            return;

        CelebrationManager.celebrationFXManager.PlayGiftVFX (itemID, this, ticketsVFX);

        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView> (ViewID.MainHUDView);

        if (mainHUDView)
        {
            // Tickets use the integer hard-currency balance, so both ends of the animation are
            // whole numbers.
            int fromValue = Wallet.Instance.HardCurrency;
            int toValue = fromValue + giftAmount;

            mainHUDView.StartRefreshLerpHardCurrency (fromValue, toValue);
        }
    }

    public void EnableButton(bool enable)
    {
        claimButton.interactable = enable;
        cardButton.interactable = enable;
    }

    /// <summary>
    /// Listeners accumulate, so calling this twice makes each click run the action twice.
    /// </summary>
    public void AddButtonListener (UnityAction action)
    {
        claimButton.onClick.AddListener (action);
        cardButton.onClick.AddListener (action);
    }
}
