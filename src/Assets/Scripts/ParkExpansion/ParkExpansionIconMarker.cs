/*
 * A screen-space marker for one park expansion area that picks a bubble from the area's lock
 * state, the player's level, adjacency to unlocked land and whether the area can be bought.
 * Initialize fills the level and price texts, picks the marker, hands itself to the expansion and
 * fixes a world point 30 units up over the area's middle. LateUpdate projects that point to the
 * screen while a marker is set. The exclamation button goes through ParkExpansionIconMarkerManager
 * to open the buy bubble; while it is open, the next single touch closes it a frame later. Buying
 * spends soft currency through Wallet and then notifies the expansion.
 */
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ParkExpansionIconMarker : MonoBehaviour
{
    public enum ParkExpansionMarker
    {
        None,
        TooLowLevel,
        NotAdjacentToUnlockedArea,
        ConfirmBuyBubble
    }

    private const int ICON_MARKER_HEIGHT = 30;

    private ParkExpansion parkExpansion;
    private Vector3 iconMarkerPosition;
    private ParkExpansionMarker currentMarker;

    [SerializeField]
    private Button exclamationMarkButton;

    [SerializeField]
    private RectTransform buyLandBubble;

    [SerializeField]
    private RectTransform requiredLevelBubbleContent;

    [SerializeField]
    private RectTransform requiredAdjacentLandContent;

    [SerializeField]
    private RectTransform confirmBuyBubbleContent;

    [SerializeField]
    private Button exclamationMarkBubbleButton;

    [SerializeField]
    private Text levelRequiredText;

    [SerializeField]
    private Text priceText;

    /// <summary>
    /// Non-null while a coroutine is pending; this keeps a second one from being started.
    /// </summary>
    private IEnumerator registerCoroutine;
    private IEnumerator closeCoroutine;

    public ParkExpansionIconMarker()
    {

    }

    public void Initialize(ParkExpansion parkExpansion)
    {
        this.parkExpansion = parkExpansion;

        // An unlocked area gets no texts and no marker.
        if (parkExpansion.IsLocked())
        {
            exclamationMarkBubbleButton.gameObject.SetActive(parkExpansion.IsPurchasable());
            levelRequiredText.text = parkExpansion.PlayerLevelRequirement.ToString();
            priceText.text = Localization.Instance.StringFormatGameCurrency(parkExpansion.CostToPurchase);

            UpdateIconMakerToUse();
        }
        else
        {
            SetMarker(ParkExpansionMarker.None);
        }
        parkExpansion.SetIconMarkerReference(this);
        SetIconMarkerPosition();
    }

    public void LateUpdate()
    {
        if (Camera.main != null &&
            (currentMarker != ParkExpansionMarker.None))
        {
            gameObject.transform.position = Camera.main.WorldToScreenPoint(iconMarkerPosition);
        }
    }

    /// <summary>
    /// Checks run in priority order: level, then adjacency, then purchasability. An area failing
    /// both the level and adjacency checks shows only TooLowLevel. Unlocked areas keep their
    /// current marker.
    /// </summary>
    public void UpdateIconMakerToUse()
    {
        if (parkExpansion.IsLocked())
        {
            if (!parkExpansion.IsRequiredLevelToBuy())
            {
                SetMarker(ParkExpansionMarker.TooLowLevel);
            }
            else if (!parkExpansion.HasAdjacentUnlockedArea())
            {
                SetMarker(ParkExpansionMarker.NotAdjacentToUnlockedArea);
            }
            else if (parkExpansion.IsPurchasable())
            {
                SetMarker(ParkExpansionMarker.ConfirmBuyBubble);
            }
            else
            {
                SetMarker(ParkExpansionMarker.None);
            }
        }
    }

    private void SetMarker(ParkExpansionMarker parkExpansionMarker)
    {
        currentMarker = parkExpansionMarker;
        UpdateBubbleVisitibilities();
    }

    /// <summary>
    /// Each visible state shows exactly one content panel, and only ConfirmBuyBubble also shows the
    /// exclamation button. None and unknown values also close the buy bubble, which the other cases
    /// leave as it is.
    /// </summary>
    public void UpdateBubbleVisitibilities()
    {
        switch (currentMarker)
        {
            case ParkExpansionMarker.None:
                DisableAllBubbles();
                break;

            case ParkExpansionMarker.NotAdjacentToUnlockedArea:
                requiredAdjacentLandContent.gameObject.SetActive(true);
                requiredLevelBubbleContent.gameObject.SetActive(false);
                confirmBuyBubbleContent.gameObject.SetActive(false);
                exclamationMarkBubbleButton.gameObject.SetActive(false);
                break;

            case ParkExpansionMarker.TooLowLevel:
                requiredAdjacentLandContent.gameObject.SetActive(false);
                requiredLevelBubbleContent.gameObject.SetActive(true);
                confirmBuyBubbleContent.gameObject.SetActive(false);
                exclamationMarkBubbleButton.gameObject.SetActive(false);
                break;

            case ParkExpansionMarker.ConfirmBuyBubble:
                requiredAdjacentLandContent.gameObject.SetActive(false);
                requiredLevelBubbleContent.gameObject.SetActive(false);
                confirmBuyBubbleContent.gameObject.SetActive(true);
                exclamationMarkBubbleButton.gameObject.SetActive(true);
                break;

            default:
                DisableAllBubbles();
                break;
        }
    }

    private IEnumerator RegisterInputEvents()
    {
        // Subscribing one frame later means the touch that opened the bubble is not delivered to
        // these handlers.
        yield return null;

        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;

        // Cleared so a later ShowBuyLandBubble can subscribe again.
        registerCoroutine = null;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    private void OnSingleTouchEndedHandler()
    {
        // Both input events can fire for one touch; the pending coroutine ensures only one close
        // is scheduled.
        if (closeCoroutine == null)
        {
            closeCoroutine = DelayClose();
            Copper.Utils.CoroutineRunner.RunCoroutine(closeCoroutine);
        }
    }

    private IEnumerator DelayClose()
    {
        yield return null;

        // Closes only if the bubble is still open after that frame; if something already closed
        // it, nothing more happens.
        if (buyLandBubble.gameObject.activeSelf)
        {
            ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
        }

        closeCoroutine = null;
    }

    public void ShowBuyLandBubble()
    {
        exclamationMarkBubbleButton.gameObject.SetActive(false);
        buyLandBubble.gameObject.SetActive(true);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1);

        if (registerCoroutine == null)
        {
            registerCoroutine = RegisterInputEvents();
            Copper.Utils.CoroutineRunner.RunCoroutine(registerCoroutine);
        }
    }

    /// <summary>
    /// Unsubscribing stops further touches from triggering a close. The exclamation button returns
    /// only if the area is still buyable.
    /// </summary>
    public void CloseBuyLandBubble()
    {
        UnregisterInputEvents();

        buyLandBubble.gameObject.SetActive(false);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1);

        if (currentMarker == ParkExpansionMarker.ConfirmBuyBubble)
        {
            exclamationMarkBubbleButton.gameObject.SetActive(true);
        }
    }

    private void SetIconMarkerPosition()
    {
        Vector3 fromSegmentVectorPosition = parkExpansion.GetMiddlePosition();
        // Uses the middle's x and z with a fixed height of 30, ignoring the middle's y.
        iconMarkerPosition = new Vector3(fromSegmentVectorPosition.x, ICON_MARKER_HEIGHT, fromSegmentVectorPosition.z);
    }

    private void DisableAllBubbles()
    {
        buyLandBubble.gameObject.SetActive(false);
        requiredLevelBubbleContent.gameObject.SetActive(false);
        confirmBuyBubbleContent.gameObject.SetActive(false);
        exclamationMarkBubbleButton.gameObject.SetActive(false);
        requiredAdjacentLandContent.gameObject.SetActive(false);
    }

    public void UI_ExlamationMarkButton()
    {
        ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(parkExpansion.ParkExpansionID);
    }

    public void UI_BuyButton()
    {
        // The buy event fires only when the currency was actually deducted.
        if (Wallet.Instance.ConsumeSoftCurrency(parkExpansion.CostToPurchase))
        {
            parkExpansion.CallBuyEventHandler();
        }
    }

    /// <summary>
    /// Unsubscribes before destroying, so the input events hold no handler of a destroyed object.
    /// </summary>
    public void Dispose()
    {
        UnregisterInputEvents();

        parkExpansion = null;
        Destroy(gameObject);
    }
}
