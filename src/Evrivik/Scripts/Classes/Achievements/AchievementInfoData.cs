/*
 * Drives one achievement entry in the UI. SetAchievementInfo stores the row and forwards it to
 * either the trophy or the medal child views, and SetProgressState shows the child that matches
 * the state. OnClaimAchievement opens the reward card pack and dispatches the claim event. A
 * coroutine then waits for the pack ceremony lock to clear before it grants tickets, plays effects
 * and animates the HUD counter. Two static locks on MainHUDView are shared with other ceremonies,
 * and SetAchievementInfo must be called before the other methods because they read data and
 * tierNumber.
 */
using System;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class AchievementInfoData : MonoBehaviour
{
    #region IntefaceData

    public string AssetName
    {
        get { return assetName; }
    }

    public string Filter
    {
        get { return filter; }
    }

    public bool IsMedalAchievement
    {
        get { return isMedalAchievement; }
    }

    #endregion
    
	/// <summary>
	/// Both arrays are indexed by the integer value of AchievementState, with one child view per
	/// state.
	/// </summary>
	[SerializeField] private AchievementInfoTrophy[] achievementsTrophy;
	[SerializeField] private AchievementInfoMedal[] achievementsMedal;
    [SerializeField] private GameObject ticketsVFX;
    [SerializeField] private GameObject trophyVFX;
    [SerializeField] private GameObject[] medalsVFX;

    private AchievementData data;
    private string assetName;
    private string filter;

	private bool isMedalAchievement;
	private int tierNumber;
	
    /// <summary>
    /// The row's isTier flag alone decides whether the medal or the trophy children receive the
    /// data.
    /// </summary>
    public void SetAchievementInfo(AchievementData data)
	{
	    this.data = data;
		assetName = data.assetName;
		filter = data.filter;
        isMedalAchievement = data.isTier;
		tierNumber = data.tierNumber;
		
		var count = 0;
		if(!IsMedalAchievement)
		{
		    count = achievementsTrophy.Length;
			for (var i = 0; i < count; i++)
			{
                achievementsTrophy[i].SetAchievementInfo(data);
			}
		}
		else
		{
            count = achievementsMedal.Length;
            for (var i = 0; i < count; i++)
			{
                achievementsMedal[i].SetAchievementInfo(data);
			}
		}
	}

    public void SetProgress(AchievementProgress progress)
	{
		SetProgressState(progress.State, Mathf.FloorToInt(progress.Value));
	}

	public void SetProgressState(AchievementState state, int amount)
	{
		// The state's integer value is used as an array index, so each array needs more elements
		// than the largest state value shown.
		var stateType = (int) state;
		var count = 0;
		if(IsMedalAchievement)
		{
			count = achievementsMedal.Length;
			for (var i = 0; i < count; i++)
				achievementsMedal[i].gameObject.SetActive(i==stateType);

			// Progress fills the bar with the amount, and every other state shows a full bar.
			if(state == AchievementState.Progress)
				achievementsMedal[stateType].UpdateProgress(amount);
			else 
				achievementsMedal[stateType].SetCompleted();
			
			// The medals show tiers already passed: tier 1 shows none, tier 2 shows bronze, and
			// tier 3 shows bronze and silver. Any other tier number leaves the medals as they are.
			if(state != AchievementState.Closed)
			{
				if(tierNumber == 1)
					achievementsMedal[stateType].ResetMedals();
				else if (tierNumber == 2)
					achievementsMedal[stateType].SetActiveMedal(AchievementMedalType.Bronze);
				else if(tierNumber == 3)
					achievementsMedal[stateType].SetActiveMedal(AchievementMedalType.Silver);
			}
			
			count = achievementsTrophy.Length;
			for (var i = 0; i < count; i++)
				achievementsTrophy[i].gameObject.SetActive(false);
		}
		else
		{
			count = achievementsTrophy.Length;
			for (var i = 0; i < count; i++)
				achievementsTrophy[i].gameObject.SetActive(i==stateType);
			if(state == AchievementState.Progress)
				achievementsTrophy[stateType].UpdateProgress(amount);
			else 
				achievementsTrophy[stateType].SetCompleted();
			
			count = achievementsMedal.Length;
			for (var i = 0; i < count; i++)
				achievementsMedal[i].gameObject.SetActive(false);
		}
	}

    public void OnClaimAchievement()
    {
        // The claim goes ahead only if neither lock is held. Otherwise no pack, event or tickets
        // are produced.
        var triggerOpenPackCeremony = true;
        if (MainHUDView.triggerOpenPackCeremonyLock || MainHUDView.ceremonyLock)
        {
            triggerOpenPackCeremony = false;
        }
        else
        {
            // Both locks are taken here and released in StartTicketCeremony.
            MainHUDView.triggerOpenPackCeremonyLock = true;
            MainHUDView.ceremonyLock = true;
        }
        
        if (triggerOpenPackCeremony)
        {
            // The balance is captured before the reward so the HUD can animate from the old value
            // to the new one.
            var lastHardCurrency = Wallet.Instance.HardCurrency;
            
            var ticketReward = data.ticketReward;

            OpenPack(AssetName, tierNumber);
            EventSystem.Dispatch(AchievementEvents.ClaimAchievement, AssetName);

            if (IsMedalAchievement)
            {
                // Medal effects are indexed by tierNumber - 1, so tier 2 uses medalsVFX[1]. When
                // the tier is out of range, only ceremonyLock is released and this method adds no
                // tickets.
                if (medalsVFX != null && medalsVFX.Length >= tierNumber && tierNumber > 0)
                {
                    CoroutineRunner.RunCoroutine(DelayedStartTicketCeremony(medalsVFX[tierNumber - 1], lastHardCurrency, ticketReward));
                }
                else
                {
                    MainHUDView.ceremonyLock = false;
                }
            }
            else
            {
                CoroutineRunner.RunCoroutine(DelayedStartTicketCeremony(trophyVFX, lastHardCurrency, ticketReward));
            }
        }
    }
    
    /// <summary>
    /// Builds a one-card pack from the achievement's unlock card. Above tier 1 the pack opens at
    /// once in AchievementsView, and otherwise OpenPackPressed is dispatched with the pack.
    /// </summary>
    private void OpenPack(string assetName, int tierNumber)
    {
        var startingPack = new CardPack {identificationName = "achievement"};
        var cardData = CardInventory.Instance.GetCardOfAchievementUnlock(assetName);
        if (cardData != null)
        {
            startingPack.AddCard(cardData);	
            AchievementManager.Instance.RefreshStatue(cardData);
        }

        if (startingPack != null)
        {
            if (tierNumber > 1)
            {
                startingPack.OpenPack();
                ViewManager.Instance.AddView(ViewID.AchievementsView, startingPack);
            }
            else
            {
                EventSystem.Dispatch(UIEvent.OpenPackPressed, startingPack, false);
            }
        }
    }

    /// <summary>
    /// Checks the lock once per frame and starts the ceremony on the first frame it is found clear.
    /// </summary>
    public IEnumerator DelayedStartTicketCeremony(GameObject additionalCanvasVFX, int lastHardCurrency, int ticketReward)
    {
        while(MainHUDView.triggerOpenPackCeremonyLock)
            yield return null;
            
        StartTicketCeremony(additionalCanvasVFX, lastHardCurrency, ticketReward);
    }
    
    /// <summary>
    /// Adds the tickets and animates the HUD from the captured balance to balance plus reward (for
    /// example, 100 to 120 for a reward of 20), then frees both locks so another claim can run.
    /// </summary>
    public void StartTicketCeremony(GameObject additionalCanvasVFX, int lastHardCurrency, int ticketReward)
    {
        CelebrationManager.celebrationFXManager.PlayAchievementVFX(new GameObject[] { ticketsVFX, additionalCanvasVFX });
        Wallet.Instance.AddHardCurrency(ticketReward);
        var mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView);
        if (mainHudView)
            mainHudView.StartRefreshLerpHardCurrency(lastHardCurrency, lastHardCurrency + ticketReward);
        
        MainHUDView.triggerOpenPackCeremonyLock = false;
        MainHUDView.ceremonyLock = false;
    }
}
