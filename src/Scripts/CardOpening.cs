/*
 * Plays a card-pack opening ceremony, then shows the pack's cards either in a final grid or by
 * closing straight back to the park. StartOpenPackCeremony hands the OpenPackCeremony coroutine to
 * CoroutineRunner. That coroutine builds one card object per pack card and stacks them in a fan.
 * It reveals them from the last index down to index 0, pausing for a tap or card click before each
 * one. The coroutine and the input handlers share the waitForClickCallback flag: the coroutine
 * sets it to true and spins, and any touch or card click clears it. When the ceremony ends, or the
 * skip button is used, UI_Skip lays every card out in a scrollable grid through DelaySkip, while
 * single-card packs go to UI_Close instead. UI_Close destroys the ceremony objects, returns to the
 * park and runs the tutorial checks.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives on the object that OpenPackCeremony activates and UI_Close deactivates, so its input
/// subscriptions in OnEnable/OnDisable last exactly as long as the ceremony is visible.
/// </summary>
public class CardOpening : MonoBehaviour
{
    /// <summary>
    /// Instantiated once per pack card. The code expects a CardParent and an Animator on the root,
    /// and a ParkEntityDataButton somewhere below it.
    /// </summary>
    public GameObject cardPrefab;
    public GameObject canvas;
    public GameObject textParent;
    /// <summary>
    /// Parent of the card objects while the fan is shown. DelaySkip moves them under listContent
    /// for the final grid.
    /// </summary>
    public Transform cardGroup;
    public GridLayoutGroup listContent;
    public ScrollRect scroll;
    public Button skipButton;
    public Button okButton;
    /// <summary>
    /// Must contain states named by anim_CameraShake_Small and anim_CameraShake_Big, which are
    /// played by name.
    /// </summary>
    public Animator CameraAnimator;

    public Text description;
    public Text title;
    public Text tapToReveal;
    

    public Image titleBanner;


    /// <summary>
    /// Folder under Resources from which the ceremony prefab is loaded, combined with the pack's
    /// ceremonyPack name or with default_card_opening.
    /// </summary>
    private static readonly string card_opening_path = "CardOpening/";

    private static readonly string default_card_opening = "01_Folder";

    /// <summary>
    /// Localization key for the description line. It is passed to string.Format with the pack's
    /// total card count as argument 0.
    /// </summary>
    private static readonly string shop_button__confirm_purchase__card_pack__main = "shop_button__confirm_purchase__card_pack__main";

    private static readonly string anim_CameraShake_Small = "anim_CameraShake_Small";
    private static readonly string anim_CameraShake_Big = "anim_CameraShake_Big";
    /// <summary>
    /// Singular/plural pair for the "cards left" label on the top card's back. The plural key is
    /// used for any total other than 1, including 0.
    /// </summary>
    private static readonly string view__card_pack__text__left = "view__card_pack__text__left";
    private static readonly string view__card_pack__text__left_plural = "view__card_pack__text__left_plural";
    private static readonly string anim_cardReveal_Rare = "anim_cardReveal_Rare";
    private static readonly string anim_cardReveal_Epic = "anim_cardReveal_Epic";
    private static readonly string anim_cardReveal_Common = "anim_cardReveal_Common";
    /// <summary>
    /// Singular/plural pair for the "received" label, chosen the same way from card.amount.
    /// </summary>
    private static readonly string view__card_pack__text__received_singular = "view__card_pack__text__received_singular";
    private static readonly string view__card_pack__text__received_plural = "view__card_pack__text__received_plural";

    private static readonly string PACK_COLORS = "Pack_Colors";
    private Evrivik.RCTM.Cardulum.CardPack pack;
    /// <summary>
    /// Parallel to pack.cards: cardButtons[i] is the object for pack.cards[i]. Reveal order, fan
    /// indices and the grid loop all rely on this.
    /// </summary>
    private List<GameObject> cardButtons;
    /// <summary>
    /// Instance of the ceremony prefab, parented under this object and destroyed in UI_Close.
    /// </summary>
    private GameObject cardOpening;

    /// <summary>
    /// Handle kept so UI_Skip can stop the ceremony through CoroutineRunner. StopAllCoroutines on
    /// this component only covers coroutines started with its own StartCoroutine.
    /// </summary>
    private IEnumerator openPackCeremonyCoroutine;
    /// <summary>
    /// Handshake flag: the ceremony sets it to true and waits until a touch or card click sets it
    /// to false. One tap releases only the wait that is current at that moment.
    /// </summary>
    private bool waitForClickCallback;

    /// <summary>
    /// Both touch streams (world and UI) end waits, so a tap anywhere advances the ceremony.
    /// </summary>
    void OnEnable()
    {
        RegisterInputEvents();
    }

    void OnDisable()
    {
        UnregisterInputEvents();
    }


    public void StartOpenPackCeremony(Evrivik.RCTM.Cardulum.CardPack pack)
    {
        // Prepares the park for leaving before the ceremony starts. UI_Close later calls GoToPark
        // to return.
        ParkManager.currentPark.PrepareToGoAwayFromPark();
        // The enumerator is stored before it is run so that UI_Skip can stop this exact instance.
        this.openPackCeremonyCoroutine = OpenPackCeremony(pack);
        Copper.Utils.CoroutineRunner.RunCoroutine(this.openPackCeremonyCoroutine);
    }

    private void RegisterInputEvents()
    {
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    IEnumerator OpenPackCeremony(Evrivik.RCTM.Cardulum.CardPack pack)
    {
        // Resets every piece of per-ceremony UI, because the same component is reused for each
        // pack and UI_Close does not clear title or description.
        this.pack = pack;
        cardButtons = new List<GameObject>();

        textParent.SetActive(true);
        skipButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        title.text = string.Empty;
        title.gameObject.SetActive(false);
        description.text = string.Empty;
        description.gameObject.SetActive(false);
        titleBanner.gameObject.SetActive(false);
        tapToReveal.enabled = false;

        Localization loc = Localization.Instance;

        // Looks up the pack's shop entry for a display title. If several entries match, the last
        // one's name wins; if none match, the title and banner stay hidden.
        for (int i = 0, n = Shop.shopPackDatabase.Count; i < n; i++)
        {
            if (Shop.shopPackDatabase[i].articlePack == pack.identificationName)
            {
                title.text = loc.GetLocalizedString(Shop.shopPackDatabase[i].displayName);
                title.gameObject.SetActive(true);
                titleBanner.gameObject.SetActive(true);
            }
        }

        // Formatted with the total card count. The result is used only if no '{' remains in it,
        // and surrounding spaces and line breaks are trimmed. Since description.text was just
        // emptied, the += acts as a plain assignment.
        var message = string.Format(loc.GetLocalizedString(shop_button__confirm_purchase__card_pack__main), pack.GetTotalCards());
        if (!message.Contains("{"))
        {
            description.text += message.TrimStart('\r', '\n', ' ').TrimEnd('\r', '\n', ' ');
        }

        // The banner shows if either the title or the description has text.
        if (description.text != string.Empty)
        {
            description.gameObject.SetActive(true);
            titleBanner.gameObject.SetActive(true);
        }

        RenderSettings.ambientLight = Color.black;

        this.gameObject.SetActive(true);

        // Initial spread across the whole pack. For 6 cards, each card turns 5° more than the
        // previous one (30/6) and shifts -1.667 in x (-10/6); translationOffset is always 0. For
        // stacks of five or more, RefreshFan later replaces this with a fixed 5° step.
        float rotationDelta = 30f / pack.cards.Count;
        float translationOffset = 0f / pack.cards.Count;
        float translationDelta = -10f / pack.cards.Count;
        for (int i = 0, n = pack.cards.Count; i < n; i++)
        {
            var card = pack.cards[i];
            // The next several steps set up a face-down card; it stays inactive until the fan or
            // reveal loop turns it on.
            GameObject cardButton = GameObject.Instantiate(cardPrefab);

            

            ParkEntityDataButton cardButtonInfo = cardButton.GetComponentInChildren<ParkEntityDataButton>();
            cardButtonInfo.InitializeCardOpeningReward(card, new ParkEntityDataButton.ParkEntityDataButtonCallbackDirectly(OpenPackCeremonyClickCallback));


            cardButton.transform.SetParent(cardGroup.transform);
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            float startAmountValue = 0;
            float endAmountValue = 0;

            // Counters show the amount owned before this pack. For example, if 7 are owned and the
            // pack gave 3, the card starts at 4, and DelayRevealCard counts it up to 7. A card not
            // yet in the inventory starts at 0.
            Evrivik.RCTM.Cardulum.Card ownedCard = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById(card.entityData.identificationName);
            if (ownedCard != null)
            {
                endAmountValue = ownedCard.amount;
                startAmountValue = endAmountValue - card.amount;
            }
            else
            {
                startAmountValue = 0;
                endAmountValue = card.amount;
            }


            // The cast truncates toward zero; the start value here is always a whole count anyway.
            int cardAmountvalue = (int)startAmountValue;
            ParkEntityDataButton cardParentInfo = cardParent.Card.GetComponent<ParkEntityDataButton>();
            cardParentInfo.RefreshCardAmount(cardAmountvalue, false);

            // All six parts get the same rotation and shift, so the face, back, counter and
            // particle emitters stay aligned as one card.
            float rot = -0 + (i * rotationDelta);
            cardParent.Card.Rotate(Vector3.forward, rot);
            cardParent.CardBackSide.Rotate(Vector3.forward, rot);
            cardParent.CardBackCounter.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesParent.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesFlyOut.transform.Rotate(Vector3.forward, rot);
            cardParent.EdgeParticlesFlyOutRare.transform.Rotate(Vector3.forward, rot);

            float transx = i * translationDelta;
            float transy = i * translationOffset;
            cardParent.Card.Translate(transx, transy, 0);
            cardParent.CardBackSide.Translate(transx, transy, 0);
            cardParent.CardBackCounter.Translate(transx, transy, 0);
            cardParent.EdgeParticlesParent.Translate(transx, transy, 0);
            cardParent.EdgeParticlesFlyOut.transform.Translate(transx, transy, 0);
            cardParent.EdgeParticlesFlyOutRare.transform.Translate(transx, transy, 0);

            // Effects are stopped and the face is hidden; the reveal loop turns them on per card
            // according to rarity.
            cardParent.EdgeParticlesParentEdgeParticles.Stop();
            cardParent.EdgeParticlesFlyOut.Stop();
            cardParent.EdgeParticlesFlyOutRare.Stop();
            cardParent.GodRays.Stop();
            cardParent.CardHighlight.enabled = false;
            cardParent.CardConfettiCanvas.SetActive(false);
            CelebrationManager.celebrationFXManager.StopConfetti();
            CelebrationManager.celebrationFXManager.ClearConfetti();

            cardParent.CardBadgeBadgeIcon.gameObject.SetActive(false);
            cardParent.CardBadgeBadgeText.gameObject.SetActive(false);
            cardParent.Card.gameObject.SetActive(false);

            cardButtons.Add(cardButton);
            // Disable for later
            cardButton.SetActive(false);
        }

        // The ceremony prefab comes from Resources at "CardOpening/<ceremonyPack>", or from the
        // default folder prefab when the pack names none.
        GameObject loadedCardOpening = null;

        if (pack != null && pack.cardPackData != null && !string.IsNullOrEmpty(pack.cardPackData.ceremonyPack))
        {
            loadedCardOpening = Resources.Load<GameObject>(Path.Combine(card_opening_path, pack.cardPackData.ceremonyPack));
        } else
        {
            loadedCardOpening = Resources.Load<GameObject>(Path.Combine(card_opening_path, default_card_opening));
        }

        cardOpening = GameObject.Instantiate(loadedCardOpening);

        cardOpening.transform.SetParent(this.transform);
        cardOpening.transform.localPosition = Vector3.zero;
        cardOpening.SetActive(true);

        // Armed before the intro waits, so a tap during the intro shortens it.
        waitForClickCallback = true;

        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(.02f);

        SoundManager.Instance.StopLoopingSoundFX();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PackOpening, 1.0f);

        int wait = 0;

        // Intro pause of up to 19 ticks of 0.02 s (about 0.38 s, longer at low frame rates), ended
        // early by a tap. A tap here also skips the second pause, because the flag stays false.
        while (waitForClickCallback && wait < 19)
        {
            yield return waitForSecondsInstance;
            wait++;
        }

        CameraAnimator.Rebind();
        CameraAnimator.Play(anim_CameraShake_Big);

        wait = 0;


        // Up to 5 more ticks (about 0.1 s) after the big camera shake.
        while (waitForClickCallback && wait < 5)
        {
            yield return waitForSecondsInstance;
            wait++;
        }

        // Fan
        int ishow = pack.cards.Count - 1;

        // Lays out the top five indices. For 8 cards this is RefreshFan(2), which places cards
        // 3..7 at 0°..20°. With fewer than five cards the start index is negative, so RefreshFan
        // changes nothing and the creation spread stays.
        RefreshFan(ishow - 5);

        {
            int ii = 0;
            int lowestIndexToShow = ishow - 4;


            // Activates at most the top five cards (ishow down to ishow-4, stopping at 0). After
            // this loop, ishow points at the next card that will join the fan.
            while (ishow >= 0 && ishow >= lowestIndexToShow)
            {
                GameObject cardButton = cardButtons[ishow];
                cardButton.SetActive(true);

                CardParent cardParent = cardButton.GetComponent<CardParent>();

                cardParent.EdgeParticlesParentEdgeParticles.Stop();
                cardParent.EdgeParticlesFlyOut.Stop();
                cardParent.EdgeParticlesFlyOutRare.Stop();
                cardParent.GodRays.Stop();
                cardParent.CardHighlight.enabled = false;
                cardParent.CardConfettiCanvas.SetActive(false);
                CelebrationManager.celebrationFXManager.StopConfetti();
                CelebrationManager.celebrationFXManager.ClearConfetti();

                ishow--;
                ii++;
            }
        }

        yield return new WaitForSeconds(0.4f);

        // End Fan

        skipButton.gameObject.SetActive(pack.cards.Count > 1);
        tapToReveal.enabled = true;

        if (pack.cards.Count >= 1)
        {
            int i = pack.cards.Count - 1;

            int cardsTotal = 0;
            // The condition i + 1 > j means j ≤ i, so this sums the amounts of every card. For
            // amounts 2, 1, 3 the top card's back shows 6 with the plural label.
            for (int j = 0; i + 1 > j; j++)
            {
                cardsTotal += pack.cards[j].amount;
            }

            GameObject cardButton = cardButtons[i];
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            cardParent.CardBackCounterCardCounterPackCounter.text = cardsTotal.ToString();

            cardParent.CardBackCounterCardCounterPackCounterLabel.text = Localization.Instance.GetLocalizedString(cardsTotal != 1 ? view__card_pack__text__left_plural : view__card_pack__text__left);
        }


        // Reveals from the top of the stack (last index) down to index 0, each step gated by a
        // tap.
        for (int i = pack.cards.Count - 1; i >= 0; i--)
        {
            Evrivik.RCTM.Cardulum.Card card = pack.cards[i];
            GameObject cardButton = cardButtons[i];
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            // Before revealing card i, the card beneath it (i-1) gets the count still to come,
            // summed over indices 0..i-1. For amounts 2, 1, 3 at i = 2, card 1 shows 3 left.
            if (i > 0)
            {
                int cardsTotal = 0;
                for (int j = 0; i > j; j++)
                {
                    cardsTotal += pack.cards[j].amount;
                }
                GameObject nextCardButton = cardButtons[i - 1];
                CardParent cardParentInner = nextCardButton.GetComponent<CardParent>();
                cardParentInner.CardBackCounterCardCounterPackCounter.text = cardsTotal.ToString();

                cardParentInner.CardBackCounterCardCounterPackCounterLabel.text = Localization.Instance.GetLocalizedString(cardsTotal != 1 ? view__card_pack__text__left_plural : view__card_pack__text__left);
            }

            waitForClickCallback = true;
            // Unbounded wait, checked once per frame. Only a touch or a card click moves the
            // ceremony on; the skip button instead stops this coroutine through UI_Skip.
            while (waitForClickCallback)
            {
                yield return null;
            }

            // Re-lays the five cards from ishow up, then brings card ishow into view at the bottom
            // of the fan, so the fan keeps about five face-down cards while any remain.
            RefreshFan(ishow - 1);

            if (ishow >= 0)
            {
                GameObject fanCardButton = cardButtons[ishow];
                fanCardButton.SetActive(true);
                CardParent cardParentInner = fanCardButton.GetComponent<CardParent>();
                cardParentInner.EdgeParticlesParentEdgeParticles.Stop();
                cardParentInner.EdgeParticlesFlyOut.Stop();
                cardParentInner.EdgeParticlesFlyOutRare.Stop();
                cardParentInner.GodRays.Stop();
                cardParentInner.CardHighlight.enabled = false;
                cardParentInner.CardConfettiCanvas.SetActive(false);
                CelebrationManager.celebrationFXManager.StopConfetti();
                CelebrationManager.celebrationFXManager.ClearConfetti();
                ishow--;
            }

            tapToReveal.enabled = false;

            // The previously revealed card (i+1) loses its effects and counter, so only the
            // current card glows.
            if (i + 1 <= pack.cards.Count - 1)
            {
                CardParent cardParentInner = cardButtons[i + 1].GetComponent<CardParent>();
                
                cardParentInner.EdgeParticlesParentEdgeParticles.Stop();
                cardParentInner.EdgeParticlesFlyOut.Stop();
                cardParentInner.EdgeParticlesFlyOutRare.Stop();
                cardParentInner.GodRays.Stop();
                cardParentInner.CardHighlight.enabled = false;
                cardParentInner.CardConfettiCanvas.SetActive(false);
                CelebrationManager.celebrationFXManager.StopConfetti();
                CelebrationManager.celebrationFXManager.ClearConfetti();
                cardParentInner.CardBackCounterCardCounter.SetActive(false);
            }

            // Moving to last sibling draws this card above every other card under cardGroup.
            cardButton.transform.SetAsLastSibling();
            cardParent.Card.gameObject.SetActive(true);
            // Deactivates the card revealed five steps earlier, leaving only the four most recent
            // revealed cards (i+1..i+4) visible behind the current one.
            if (i + 5 <= pack.cards.Count - 1)
            {
                cardButtons[i + 5].SetActive(false);
            }

            // RefreshFan(i - 1) starts at index i, so the card being revealed is reset to 0° and
            // zero offset, straightening it out of the fan.
            RefreshFan(i - 1);

            AudioClip sfx = null;

            // Rebind resets the Animator so the reveal state plays from its start.
            cardButton.GetComponent<Animator>().Rebind();

            // Rarity chooses the animation, the sound and the effects. Each sound has a separate
            // variant when the card is newly received. Legendary and Special reuse the Epic
            // animation with their own sounds, and any unlisted rarity falls to the Common case.
            switch (card.entityData.cardRarity)
            {
                case CardRarityEnum.Rare:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Rare);
                    sfx = (!card.IsJustReceived()) ? SoundManager.Instance.SoundBank.FlippedCardRare : SoundManager.Instance.SoundBank.FlippedCardRareNew;
                    cardParent.EdgeParticlesFlyOutRare.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    break;

                case CardRarityEnum.Epic:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Epic);
                    sfx = (!card.IsJustReceived()) ? SoundManager.Instance.SoundBank.FlippedCardEpic : SoundManager.Instance.SoundBank.FlippedCardEpicNew;
                    cardParent.EdgeParticlesParentEdgeParticles.Play();
                    cardParent.EdgeParticlesFlyOut.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;

                case CardRarityEnum.Legendary:
                case CardRarityEnum.Special:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Epic);
                    sfx = (!card.IsJustReceived()) ? SoundManager.Instance.SoundBank.FlippedCardLegendary : SoundManager.Instance.SoundBank.FlippedCardLegendaryNew;
                    cardParent.EdgeParticlesParentEdgeParticles.Play();
                    cardParent.EdgeParticlesFlyOut.Play();
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    cardParent.CardConfettiCanvas.SetActive(true);
                    CelebrationManager.celebrationFXManager.PlayConfetti();
                    break;

                case CardRarityEnum.Common:
                default:
                    cardButton.GetComponent<Animator>().Play(anim_cardReveal_Common);
                    sfx = (!card.IsJustReceived()) ? SoundManager.Instance.SoundBank.FlippedCardCommon : SoundManager.Instance.SoundBank.FlippedCardCommonNew;
                    cardParent.GodRays.Play();
                    cardParent.CardHighlight.enabled = true;
                    break;
            }


            SoundManager.Instance.PlaySoundFX(sfx, 1.0f);

            // Started on this component, not on CoroutineRunner, so UI_Skip's StopAllCoroutines
            // cancels any count-up still running.
            base.StartCoroutine(DelayRevealCard(card, cardButton));
        }

        skipButton.gameObject.SetActive(false);

        // After the last reveal, one more tap is required before leaving.
        waitForClickCallback = true;
        while (waitForClickCallback)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // A pack with one card (or none) goes straight back to the park; larger packs go to the
        // grid summary.
        if (pack.cards.Count <= 1)
        {
            UI_Close();
        } else
        {
            UI_Skip();
        }

        openPackCeremonyCoroutine = null;

        yield return null;
    }


    /// <summary>
    /// Absolute layout for up to five cards, from index ishow+1 to ishow+5, clamped to the list.
    /// Each card's rotation and position is first reset and then set from ii, so calling this again
    /// never adds to a previous call. Example: RefreshFan(2) on 8 cards gives card 3 at 0° and x 0,
    /// up to card 7 at 20° and x -6.67.
    /// </summary>
    private void RefreshFan(int ishow)
    {
        int a = ishow + 1;

        int ii = 0;

        // The a >= 0 test comes first, so a negative start (for example, RefreshFan(-3) for a
        // 3-card pack) exits at once without touching anything.
        while (a >= 0 && a < cardButtons.Count && a < ishow + 6)
        {
            GameObject cardButton = cardButtons[a];
            CardParent cardParentInner = cardButton.GetComponent<CardParent>();

            cardParentInner.Card.localRotation = Quaternion.identity;
            cardParentInner.CardBackSide.localRotation = Quaternion.identity;
            cardParentInner.CardBackCounter.localRotation = Quaternion.identity;
            cardParentInner.EdgeParticlesParent.localRotation = Quaternion.identity;
            cardParentInner.EdgeParticlesFlyOut.transform.localRotation = Quaternion.identity;
            cardParentInner.EdgeParticlesFlyOutRare.transform.localRotation = Quaternion.identity;

            float rot = -0 + (ii * 5f);

            cardParentInner.Card.Rotate(Vector3.forward, rot);
            cardParentInner.CardBackSide.Rotate(Vector3.forward, rot);
            cardParentInner.CardBackCounter.Rotate(Vector3.forward, rot);
            cardParentInner.EdgeParticlesParent.Rotate(Vector3.forward, rot);
            cardParentInner.EdgeParticlesFlyOut.transform.Rotate(Vector3.forward, rot);
            cardParentInner.EdgeParticlesFlyOutRare.transform.Rotate(Vector3.forward, rot);

            cardParentInner. Card.localPosition = Vector3.zero;
            cardParentInner.CardBackSide.localPosition = Vector3.zero;
            cardParentInner.CardBackCounter.localPosition = Vector3.zero;
            cardParentInner.EdgeParticlesParent.localPosition = Vector3.zero;
            cardParentInner.EdgeParticlesFlyOut.transform.localPosition = Vector3.zero;
            cardParentInner.EdgeParticlesFlyOutRare.transform.localPosition = Vector3.zero;

            // Translate works on the part's own axes by default, so this shift follows the
            // rotation applied just above.
            float transx = ii * -1.66666666f;
            float transy = ii * 0;

            cardParentInner.Card.Translate(transx, transy, 0);
            cardParentInner.CardBackSide.Translate(transx, transy, 0);
            cardParentInner.CardBackCounter.Translate(transx, transy, 0);
            cardParentInner.EdgeParticlesParent.Translate(transx, transy, 0);
            cardParentInner.EdgeParticlesFlyOut.transform.Translate(transx, transy, 0);
            cardParentInner.EdgeParticlesFlyOutRare.transform.Translate(transx, transy, 0);

            a++;
            ii++;
        }
    }

    /// <summary>
    /// Finishes one revealed card. After 0.3 s the badge shows and the pack counter is swapped for
    /// the received count. After a small shake and another 0.25 s, the mask is removed and the
    /// owned amount counts up over 0.9 s.
    /// </summary>
    IEnumerator DelayRevealCard(Evrivik.RCTM.Cardulum.Card card, GameObject cardButton)
    {
        yield return new WaitForSeconds(0.3f);

        CardParent cardParent = cardButton.GetComponent<CardParent>();
        cardParent.CardBadgeBadgeIcon.gameObject.SetActive(true);
        cardParent.CardBadgeBadgeText.gameObject.SetActive(true);

        cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(false);
        cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(false);

        // A positive amount shows as, for example, "x3" with the plural label. A zero or negative
        // amount hides the counter entirely.
        if (card.amount > 0)
        {
            cardParent.CardBackCounterCardCounterCardCounter.text = "x" + card.amount;
            cardParent.CardBackCounterCardCounterCardCounterLabel.text = Localization.Instance.GetLocalizedString(card.amount != 1 ? view__card_pack__text__received_plural : view__card_pack__text__received_singular);
        } else
        {
            cardParent.CardBackCounterCardCounter.SetActive(false);
        }

        cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(false);
        
        CameraAnimator.Rebind();
        CameraAnimator.Play(anim_CameraShake_Small);
        yield return new WaitForSeconds(0.25f);
        cardParent.CardMask.gameObject.SetActive(false);

        float totalTime = 0.9f;
        float timeElapsed = 0;
        float startAmountValue = 0;
        float endAmountValue = 0;

        // The same before/after rule as at setup, recomputed here so the count-up starts from the
        // value the card was showing.
        Evrivik.RCTM.Cardulum.Card ownedCard = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById(card.entityData.identificationName);
        if (ownedCard != null)
        {
            endAmountValue = ownedCard.amount;
            startAmountValue = endAmountValue - card.amount;
        }
        else
        {
            startAmountValue = 0;
            endAmountValue = card.amount;
        }

        // The count-up advances by real frame time. Mathf.Lerp clamps its factor to 1, so an
        // overshoot on the last frame still lands exactly on the end value. Example: 4 to 7 over
        // 0.9 s shows about 5.5 at 0.45 s.
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            float cardAmountvalue = Mathf.Lerp(startAmountValue, endAmountValue, timeElapsed / totalTime);
            ParkEntityDataButton cardParentInfo = cardParent.Card.GetComponent<ParkEntityDataButton>();
            cardParentInfo.RefreshCardAmount(cardAmountvalue, true);
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Passed to each card's ParkEntityDataButton, so clicking a card releases the current wait
    /// just as a touch does.
    /// </summary>
    public void OpenPackCeremonyClickCallback()
    {
        this.waitForClickCallback = false;
    }

    void OnSingleTouchEndedHandler()
    {
        waitForClickCallback = false;
    }

    public void UI_Skip()
    {
        // Stops the DelayRevealCard count-ups on this component. The ceremony itself runs on
        // CoroutineRunner, so it is stopped there as well.
        StopAllCoroutines();
        if (openPackCeremonyCoroutine != null)
        {
            Copper.Utils.CoroutineRunner.StopCoroutine(openPackCeremonyCoroutine);
            openPackCeremonyCoroutine = null;
        }

        // Started after StopAllCoroutines, so the grid setup is not cancelled by the same call.
        StartCoroutine(DelaySkip());
    }

    /// <summary>
    /// Builds the final summary grid. After one frame, every card is moved under listContent, its
    /// animation and effects are turned off, and its full owned count is shown. Packs of 10 or
    /// fewer are arranged without scrolling; larger packs get hand-placed positions in a
    /// horizontally scrolling area.
    /// </summary>
    IEnumerator DelaySkip()
    {
        yield return null;
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardUpgrade, 1);

        textParent.SetActive(false);
        skipButton.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
        // Default grid constraint and scrolling. The n <= 10 and n <= 3 branches below override
        // them.
        listContent.constraintCount = 2;
        scroll.horizontal = true;

        var customPos = false;
        var pos = 32 * Vector3.right - 140 * Vector3.up;
        var scrollRect = listContent.GetComponentInParent<ScrollRect>();
        if (scrollRect)
        {
            scrollRect.horizontalNormalizedPosition = 0;
            var gridLayoutGroup = listContent.GetComponent<GridLayoutGroup>();
            if (gridLayoutGroup)
            {
                gridLayoutGroup.enabled = true;
                var contentSizeFitter = listContent.GetComponent<ContentSizeFitter>();
                if (contentSizeFitter)
                {
                    contentSizeFitter.enabled = true;
                    // Beyond 10 cards, the grid and size fitter are turned off and the content
                    // width is set by hand: -206.8 + 40 × ceil(count/2). For 15 cards that is
                    // -206.8 + 320 = 113.2. customPos is set only if every component in this chain
                    // is found.
                    if (pack.cards.Count > 10)
                    {
                        var rectTransform = listContent.GetComponent<RectTransform>();
                        if (rectTransform)
                        {
                            scrollRect.horizontalNormalizedPosition = 0;
                            var count = pack.cards.Count;
                            gridLayoutGroup.enabled = false;
                            contentSizeFitter.enabled = false;
                            rectTransform.offsetMax = -206.8f * Vector2.right;
                            rectTransform.offsetMax += 40 * Mathf.CeilToInt(.5f * count) * Vector2.right;
                            customPos = true;
                        }
                    }
                }
            }
        }

        for (int i = 0, n = pack.cards.Count; i < n; i++)
        {
            Evrivik.RCTM.Cardulum.Card card = pack.cards[i];
            GameObject cardButton = cardButtons[i];
            CardParent cardParent = cardButton.GetComponent<CardParent>();

            cardButton.SetActive(true);
            cardParent.Card.gameObject.SetActive(true);

            // Reparenting the back counter and back side under the card face makes them move and
            // scale with it inside the grid cell.
            cardParent.CardBackCounter.SetParent(cardParent.Card);
            cardParent.CardBackCounter.SetAsFirstSibling();

            cardParent.CardBackSide.SetParent(cardParent.Card);
            cardParent.CardBackSide.SetAsLastSibling();

            Animator animator = cardButton.GetComponent<Animator>();
            if (animator)
            {
                // With the Animator off, the reveal clips can no longer overwrite the grid
                // positions set below.
                animator.enabled = false;
            }

            cardButton.AddComponent<LayoutElement>();
            cardButton.transform.SetParent(listContent.transform);
            cardButton.transform.localScale = Vector3.one * 0.8f;
            cardButton.transform.localRotation = Quaternion.identity;
            cardButton.transform.localPosition = Vector3.zero;
            cardButton.transform.GetComponent<RectTransform>().localPosition = Vector3.zero;
            cardButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            Transform partTransform;
            partTransform = cardParent.Trail;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.EdgeParticlesParent;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.EdgeParticlesFlyOut.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.GodRays.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.EdgeParticlesFlyOutRare.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.CardHighlight.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }
           
            partTransform = cardParent.CardGlowReveal;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.CardConfettiCanvas.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            partTransform = cardParent.CardConfettiCanvas.transform;
            if (partTransform)
            {
                partTransform.gameObject.SetActive(false);
            }

            // Clears any fan rotation or offset left on the face before the grid positions it.
            partTransform = cardParent.Card;
            if (partTransform)
            {
                partTransform.localRotation = Quaternion.identity;
                partTransform.localPosition = Vector3.zero;
                partTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
                partTransform.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }

            cardParent.CardBadgeBadgeIcon.gameObject.SetActive(true);
            cardParent.CardBadgeBadgeText.gameObject.SetActive(true);

            cardParent.CardBackCounterCardCounter.gameObject.SetActive(true);
            cardParent.CardBackCounterCardCounterPackCounter.gameObject.SetActive(false);
            cardParent.CardBackCounterCardCounterPackCounterLabel.gameObject.SetActive(false);

            if (card.amount > 0)
            {
                cardParent.CardBackCounterCardCounterCardCounter.text = "x" + card.amount;
                cardParent.CardBackCounterCardCounterCardCounterLabel.text = Localization.Instance.GetLocalizedString(card.amount != 1 ? view__card_pack__text__received_plural : view__card_pack__text__received_singular);
            }
            else
            {
                cardParent.CardBackCounterCardCounter.gameObject.SetActive(false);
            }

            cardParent.CardBackCounterCardCounterBackImage.gameObject.SetActive(false);
            cardParent.CardMask.gameObject.SetActive(false);

            // The grid shows the total now owned, with no count-up. This falls back to the pack
            // amount when the card is not in the inventory.
            float cardAmountvalue = 0;

            Evrivik.RCTM.Cardulum.Card ownedCard = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById(card.entityData.identificationName);
            if (ownedCard != null)
            {
                cardAmountvalue = ownedCard.amount;
            }
            else
            {
                cardAmountvalue = card.amount;
            }
             
            ParkEntityDataButton cardParentInfo = cardParent.Card.GetComponent<ParkEntityDataButton>();
            cardParentInfo.RefreshCardAmount(cardAmountvalue, true);

            // Packs of 10 or fewer shift each face inside its cell by multiples of its scaled
            // width. With n ≤ 3 it sits 0.5 × (5.4 - n) widths right and half a height down; for n
            // = 2 that is 1.7 widths. Otherwise the shift is 0.5 × (5.4 - ceil(n/2)) widths, and
            // odd indices in an odd-sized pack get an extra half width. For n = 7 that gives 0.7
            // and 1.2 widths.
            if (n <= 10)
            {
                scroll.horizontal = false;
                var offset = 5.4f;
                var cardRect = cardParent.Card.GetComponent<RectTransform>();
                if (n <= 3)
                {
                    listContent.constraintCount = 1;
                    cardRect.anchoredPosition = 0.5f * (offset - n) * Vector3.right * cardRect.rect.width * cardRect.localScale.x - Vector3.up * 0.5f * cardRect.rect.height * cardRect.localScale.y;
                }
                else if (n % 2 == 1 && i % 2 == 1)
                {
                    cardRect.anchoredPosition = 0.5f * (offset - Mathf.Ceil(n / 2f)) * Vector3.right * cardRect.rect.width * cardRect.localScale.x + Vector3.right * 0.5f * cardRect.rect.width * cardRect.localScale.x;
                }
                else
                {
                    cardRect.anchoredPosition = 0.5f * (offset - Mathf.Ceil(n / 2f)) * Vector3.right * cardRect.rect.width * cardRect.localScale.x;
                }
            }
            else if (customPos)
            {
                // Hand placement in two rows starting from (32, -140). Even indices move 40 right
                // and 62 up; odd indices move 62 down. Cards 0 to 3 land at (72,-78), (72,-140),
                // (112,-78) and (112,-140).
                pos += ((i % 2 != 0 ? 0 : 1) * 40) * Vector3.right + ((i % 2 != 0 ? -1 : 1) * 62) * Vector3.up;
                cardParent.transform.localPosition = pos;
            }
        }

        CameraAnimator.Rebind();
        CameraAnimator.Play(anim_CameraShake_Small);
    }

    /// <summary>
    /// Ends the ceremony. It restores the default button and text state, destroys the card objects
    /// and the ceremony prefab, and deactivates this object, which also unsubscribes the input
    /// handlers. It then returns to the park and runs the tutorial and view updates that depend on
    /// the opened pack.
    /// </summary>
    public void UI_Close()
    {
        textParent.SetActive(true);
        skipButton.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);
        for (int a = cardButtons.Count - 1; a >= 0; a--)
        {
            // Destroy is deferred to the end of the frame; the list is cleared right away so no
            // later code touches the destroyed objects through it.
            Destroy(cardButtons[a]);
        }

        cardButtons.Clear();

        DestroyImmediate(this.cardOpening);
        cardOpening = null;

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1);
        this.gameObject.SetActive(false);

        // Cleanup runs after the ceremony objects are released and before the park is shown again.
        MemoryCleaner.CleanMemory();
        ParkManager.currentPark.GoToPark();

        EventSystem.Dispatch(UIEvent.OpenPackEnded);

        EventSystem.Dispatch(TutorialEvent.Tutorial, "FinishOpenPack");

        TutorialView.CheckCanUpgradeMerryGoRound();
        // Tutorial steps tied to specific cards run only when this pack contains them. This is why
        // pack is cleared only at the end of the method.
        if (pack.GetCardById("Utilities_Maintenance") != null)
        {
            TutorialView.CheckReceiveMechaBooth();
        }
        if (pack.GetCardById("Utilities_Information") != null)
        {
            TutorialView.CheckReceiveInfoBooth();
        }

        if (pack.GetCardById("Utilities_Janitor") != null)
        {
            TutorialView.CheckReceiveJanitorBooth();
        }

        // The trophy and ticket checks run only when the card reward view is active.
        if (ViewManager.Instance.IsActiveView(ViewID.CARD_REWARD))
        {
            EventSystem.Dispatch(TutorialEvent.Tutorial, "ClaimTrophy");
            TutorialView.CheckOnEnoughTicket();
        }
        TutorialView.CheckReceiveColor(pack);

        // An open selection view is refreshed so it lists the newly received cards.
        if (ViewManager.Instance.IsActiveView(ViewID.ParkEntitySelectionView))
        {
            ViewManager.Instance.UpdateView(ViewID.ParkEntitySelectionView, ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);
        }

        // Resets the HUD's pending ceremony trigger and its lock.
        MainHUDView.triggerOpenPackCeremony = null;
        MainHUDView.triggerOpenPackCeremonyLock = false;
        TutorialView.CheckLevelUpForCoaster();

        pack = null;
        // A fresh empty list replaces the cleared one, ready for the next pack.
        cardButtons = new List<GameObject>();
    }
}
