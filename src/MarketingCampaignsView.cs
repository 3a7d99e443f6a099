/*
 * Popup offering a free marketing campaign, unlocked by watching a reward video, and a paid one
 * bought with hard currency. It shows each campaign's peep boost, duration and ticket price.
 * Opening it takes focus from the main HUD, removes an active silver sale view and notifies the
 * thoughts display manager if the thought bubbles view is active. It then fills the texts from the
 * marketing bonus data and plays the open sound. Closing it restores HUD focus, and every button
 * except the ticket store path ends by removing this view.
 */
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Evrivik.RCTM;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Views
{
    public class MarketingCampaignsView : BaseView
    {
        [SerializeField] private GameObject silverCampaign;
        [SerializeField] private GameObject shopBanner;
        [SerializeField] private Text[] campaignPeepBoost;
        [SerializeField] private Text[] campaignTimer;
        [SerializeField] private Text ticketsCount;
        private MarketingBonusData marketingData;

        /// <summary>
        /// Exactly one of the silver campaign and the shop banner is shown, chosen by whether the
        /// frame-rate guard allows video ads. Either object may be left unassigned.
        /// </summary>
        public void Awake()
        {
            if (silverCampaign != null)
                silverCampaign.gameObject.SetActive(FPSGuard.Instance.ShouldAllowVideoAds);
            if (shopBanner != null)
                shopBanner.gameObject.SetActive(!FPSGuard.Instance.ShouldAllowVideoAds);
        }

        #region INHERITANCE

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewLostFocus();
            // Subscribed with +=, so each TransitionIn adds another CloseView handler to the
            // back-button delegate.
            OnBackButtonPressed += CloseView;
            if (ViewManager.Instance.IsActiveView(ViewID.SilverSale))
                ViewManager.Instance.RemoveView(ViewID.SilverSale);

            if (ViewManager.Instance.IsActiveView(ViewID.ThoughtBubblesView))
                PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

            // Kept in a field because UI_PaidCampaign reads the price later. When it is null, all
            // texts keep their previous values, but the open sound still plays.
            marketingData = SimulationParameters.GetMarketingBonusValue();
            if (marketingData != null)
            {
                // Index 0 is the free campaign and index 1 the paid one in both text arrays. The
                // boost fraction is scaled to a percentage, so 0.25 is passed as 25.
                campaignPeepBoost[0].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingPeepsBonusToken),(marketingData.freePeepBoost *100f));
                campaignPeepBoost[1].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingPeepsBonusToken),(marketingData.paidPeepBoost * 100f));

                // If the converter returns a span of that many minutes, 150 minutes gives
                // TotalHours 2.5, cast to 2, and Minutes 30, passed as format arguments 0 and 1.
                campaignTimer[0].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingTimerToken), (int)MarketingCampaignsManager.Instance.ConvertMinutesToTimeSpan(marketingData.freeTimer).TotalHours ,MarketingCampaignsManager.Instance.ConvertMinutesToTimeSpan(marketingData.freeTimer).Minutes);
                campaignTimer[1].text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingTimerToken), (int)MarketingCampaignsManager.Instance.ConvertMinutesToTimeSpan(marketingData.paidTimer).TotalHours, MarketingCampaignsManager.Instance.ConvertMinutesToTimeSpan(marketingData.paidTimer).Minutes);

                ticketsCount.text = marketingData.paidPrice.ToString();
            }
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Gives HUD focus back, matching the ViewLostFocus call in TransitionIn, before the
            // base transition runs.
            MemoryCleaner.CleanMemory();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewGainedFocus();
            base.TransitionOut(onOutComplete);
        }

        #endregion

        #region BUTTON CALLBACKS

        public void UI_FreeCampaign()
        {
            MemoryCleaner.CleanMemory();
            // No campaign is started here for the free option, unlike UI_PaidCampaign. The view
            // closes straight after the video is requested.
            RewardVideosBehaviour.Instance.ShowMarketingVideo();
            CloseView();
        }

        public void UI_OpenTicketStore()
        {
            // Opens the ticket shop through the main HUD and then removes this popup.
            ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).UI_OpenShopTicket();
            CloseView();
        }

        public void UI_PaidCampaign()
        {
            // The price is rounded to an int before charging. The campaign starts and the view
            // closes only when the wallet reports a successful charge; otherwise the popup stays
            // open. This relies on marketingData having been set in TransitionIn.
            if (Wallet.Instance.ConsumeHardCurrency(Mathf.RoundToInt(marketingData.paidPrice)))
            {
                MarketingCampaignsManager.Instance.StartMarketingCampaign(MarketingCampaignState.Paid);
                CloseView();
            }
        }

        public void UI_CloseView()
        {
            CloseView();
        }

        #endregion

        private void CloseView()
        {
            ViewManager.Instance.RemoveView(ViewID.MarketingCampaignsView);
        }
    }
}
