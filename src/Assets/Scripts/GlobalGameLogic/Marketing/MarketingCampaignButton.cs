/*
 * Drives a HUD button that reflects the marketing campaign state. Start reads the bonus settings
 * and syncs the display to the manager's current state, and campaign events received while the
 * component is enabled keep it in sync after that. A state change shows one of three images,
 * writes the localized peep boost, resets the timer colour and warning flag, and shows the
 * campaignOn panel whenever a campaign runs. Update refreshes the remaining-time text about once
 * per second and turns it red once, reopening the panel, when the minutes left reach
 * marketingData.redWarning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;

public class MarketingCampaignButton : MonoBehaviour, IEventObserver 
{
    [SerializeField]
    private Button marketingButton = null;
    [SerializeField]
    private GameObject campaignOn = null;
    [SerializeField]
    private Image[] campaignImages = null;
    [SerializeField]
    private Text peepBoost = null;
    [SerializeField]
    private Text timer = null;

    private MarketingBonusData marketingData;

    /// <summary>
    /// Set when the red warning fires, so Update applies the colour and panel only once per
    /// campaign. It is cleared on every state change.
    /// </summary>
    private bool isWarningOn;

    /// <summary>
    /// The Time.time at which Update next refreshes the timer. It starts at 0, so the first
    /// qualifying frame refreshes at once.
    /// </summary>
    private float nextTime;

    private readonly Color RedWarningColor = new Color(1.0f, 0.27f, 0.27f, 1f);

    private void Start()
    {
        // Must run before the state sync and before Update's warning check, which reads
        // marketingData.redWarning.
        marketingData = SimulationParameters.GetMarketingBonusValue();

        OnMarketingCampaignStateChanged(MarketingCampaignsManager.Instance.CurrentMarketingState);
    }

    private void OnEnable()
    {
        // Registration follows the enabled state, so events sent while the button is disabled are
        // not received.
        EventSystem.Register(this, typeof(CampaignBoostEvents));
    }

    private void OnDisable()
    {
        EventSystem.Unregister(this, typeof(CampaignBoostEvents));
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if(gameEvent is CampaignBoostEvents)
        {
            switch((CampaignBoostEvents)gameEvent)
            {
                case CampaignBoostEvents.OnMarketingCampaignStateChanged:
                    {
                        // The payload is unboxed as an int and then converted to the state, so a
                        // null payload throws here.
                        MarketingCampaignState newState = (MarketingCampaignState)(int)data;
                        OnMarketingCampaignStateChanged(newState);
                        break;
                    }
                case CampaignBoostEvents.OnCloseMarketingCampaignFeedBack:
                    {
                        OnCloseMarketingCampaignFeedBack();
                        break;
                    }
            }
        }
    }

    private void Update()
    {
        // Nothing happens when no campaign is running. The time gate limits refreshes to about one
        // per second.
        if(MarketingCampaignsManager.Instance.CurrentMarketingState != MarketingCampaignState.None && Time.time >= nextTime && timer != null)
        {
            var time = MarketingCampaignsManager.Instance.GetNextMarketingCampaignTime();

            // When the manager returns null or no minutes remain, the existing text is left
            // unchanged.
            if(time != null && time.Value.TotalMinutes > 0)
            {
                // Hours come from the truncated TotalHours, so durations over a day keep counting
                // in hours, while Minutes is the 0–59 remainder. For 1 day 2 h 5 min the arguments
                // are 26 and 5.
                timer.text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingTimerToken), 
                    (int)time.Value.TotalHours, 
                    time.Value.Minutes);

                // With redWarning set to 30, the first refresh at 30 minutes or less turns the
                // text red and reopens the panel if the player had closed it.
                if(!isWarningOn && (time.Value.TotalMinutes <= marketingData.redWarning))
                {
                    isWarningOn = true;
                    timer.color = RedWarningColor;

                    if(!campaignOn.activeSelf)
                    {
                        campaignOn.SetActive(true);
                    }
                }
            }

            // Reset even when no text was written, so the manager is queried at most about once
            // per second.
            nextTime = Time.time + 1.0f;
        }
    }

    public void UI_OpenMarketingCampaigns()
    {
        EventSystem.Dispatch(Evrivik.RCTM.UI.UIEvent.MainHUDUIButtonPressed);

        if(MarketingCampaignsManager.Instance.CurrentMarketingState == MarketingCampaignState.None)
        {
            ViewManager.Instance.AddView(ViewID.MarketingCampaignsView);
        }
        else
        {
            // While a campaign runs, the button only shows or hides the details panel and does not
            // open the view.
            campaignOn.SetActive(!campaignOn.activeSelf);
        }
    }

    private void OnMarketingCampaignStateChanged(MarketingCampaignState state)
    {
        if(state != MarketingCampaignState.None)
        {
            // The bonus is multiplied by 100 before formatting, so 0.25 is passed as 25.
            float bonus = MarketingCampaignsManager.Instance.GetCurrentMarketingCampaignPeepBonus();

            peepBoost.text = string.Format(Localization.Instance.GetLocalizedString(MarketingCampaignsManager.MarketingPeepsBonusToken), bonus * 100);
            // Clears a red warning left over from the previous campaign.
            timer.color = Color.white;
        }

        campaignImages[0].gameObject.SetActive(state == MarketingCampaignState.None);
        campaignImages[1].gameObject.SetActive(state == MarketingCampaignState.Free);
        campaignImages[2].gameObject.SetActive(state == MarketingCampaignState.Paid);
        // Cleared so that Update can fire the warning again for the new campaign.
        isWarningOn = false;
        campaignOn.SetActive(state != MarketingCampaignState.None);
    }

    private void OnCloseMarketingCampaignFeedBack()
    {
        if(campaignOn.activeSelf)
        {
            campaignOn.SetActive(false);
        }
    }
}
