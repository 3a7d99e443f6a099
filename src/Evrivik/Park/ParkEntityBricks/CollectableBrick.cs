using UnityEngine;
using Evrivik.RCTM.Player;
using Copper.Module;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// 	CollectableBrick Brick. It allows the brick who holds it to hold cash/money that can be collected and send to the Player Wallet.
/// </summary>
public class CollectableBrick : Brick
{

	public ParkEntity entity;
	public CollectiblePEData data;           //CollectiblePEData to be used as data holder;

    private float cash;                      //How much cash is contained in this class;
    protected int currentPrice;            //Variable controlling the current price of this CollectableBrick;

    //Control values;

    /// <summary>
    /// 	The time when cash was last collected by the player.
    /// </summary>
    /// <value>The last cash collection date time.</value>
    private System.DateTime? lastCashCollectDateTime;

    /// <summary>
    /// 	The time that the building storage had last been filled.
    /// </summary>
    /// <value>The last storage full date time.</value>
    private System.DateTime? lastStorageFullDateTime;

    /// <summary>
    /// 	The time when cash was last added to the storage.
    /// </summary>
    /// <value>The last cash add date time.</value>
    private System.DateTime? lastCashAddDateTime;

    private bool isRunningTutorial = false;

    /// <summary>
    /// Enum with possible status for the brick collect meter.
    /// </summary>
    public enum CollectStatus
    {
        NotCollectable,
        Collectable,
        Full
    }

    public CollectableBrick(ParkEntityConstruction construction, ParkEntity entity, CollectiblePEData data) : base(construction)
	{
		this.entity = entity;
		this.data = data;
        CurrentPrice = GetDefaultPrice();
        lastCashCollectDateTime = null;
        lastStorageFullDateTime = null;
        lastCashAddDateTime = null;
    }

    public CollectableBrick(CollectableBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        cash = brick.cash;
        CurrentPrice = brick.CurrentPrice;
        lastCashCollectDateTime = brick.lastCashCollectDateTime;
        lastStorageFullDateTime = brick.lastStorageFullDateTime;
        lastCashAddDateTime = brick.lastCashAddDateTime;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        CurrentPrice = peSaveData.currentPrice;
        lastCashCollectDateTime = JsonUtilityX.String2DateTime(peSaveData.lastCashCollectDateTimeString);

        if(Evrivik.RCTM.DeLorean.TimeManager.Instance.IsDateTimeInTheFuture(lastCashCollectDateTime))
        {
            lastCashCollectDateTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime();
        }

        if(lastCashCollectDateTime != null)
        {
            int storage;

            if(entity.Storage(entity.Level, out storage))
            {
                float actualCashFlow = peSaveData.cashFlowPresimulation;

                float regularTimePercentage;
                float boostedCashFlow;
                float boostedTimePercentage;
                System.TimeSpan? timeSpan;

                MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashCollectDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timeSpan);

                float cashFlowPerMinute = (regularTimePercentage * actualCashFlow) + (boostedTimePercentage * boostedCashFlow);

                if(cashFlowPerMinute == 0)
                {
                    return;
                }

                float waitTimeToFillStorage = ((float)storage) / cashFlowPerMinute * 60f;
                lastStorageFullDateTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTimeForWaitTime(waitTimeToFillStorage, lastCashCollectDateTime);

                if (Evrivik.RCTM.DeLorean.TimeManager.Instance.IsDateTimeInTheFuture(lastStorageFullDateTime))
                {
                    lastStorageFullDateTime = null;
                    AddCashWithCalculatedParameters(storage, actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timeSpan);
                }
                else
                {
                    cash = (float)storage;
                    BreakableBrick breakableBrick = this.GetBrick<BreakableBrick>();

                    if (breakableBrick != null)
                    {
                        breakableBrick.CheckIfBroken(shouldSendEvent: false);
                    }
                }
            }
        }
        else
        {
            if (entity.ConnectedToEntrance)
            {
                BreakableBrick breakableBrick = this.GetBrick<BreakableBrick>();

                if (breakableBrick != null)
                {
                    breakableBrick.CheckIfBroken(shouldSendEvent: false);
                }
            }
        }
    }

	/// <summary>
	/// Returns the price that should be used as the 100% sales price
	/// </summary>
	/// <returns></returns>
	public int GetDefaultPrice()
	{
        CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();

        if (coasterBrick != null)
        {
            return coasterBrick.baseCoasterData.defaultPrice;
        }

		return data.defaultPrice;
	}

    public void ResetPriceToDefault()
    {
        CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();

        if (coasterBrick != null)
        {
            currentPrice = coasterBrick.baseCoasterData.defaultPrice;
        }
        else
        {
            currentPrice = data.defaultPrice;
        }
    }

    /// <summary>
    /// 	Gets or sets the cash.
    /// </summary>
    /// <value>The cash.</value>
    public float Cash
    {
        get
        {
            return cash;
        }
        set
        {
            cash = value;
            entity.RefreshMarker();
        }
    }

    /// <summary>
    /// 	Gets the last cash collect date time.
    /// </summary>
    /// <value>The last cash collect date time.</value>
    public System.DateTime? LastCashCollectDateTime
    {
        get
        {
            return lastCashCollectDateTime;
        }
    }

    /// <summary>
    /// 	Gets the last storage full date time.
    /// </summary>
    /// <value>The last storage full date time.</value>
    public System.DateTime? LastStorageFullDateTime
    {
        get
        {
            return lastStorageFullDateTime;
        }
    }

	public int CurrentPrice
	{
		get
		{
			return currentPrice;
		}
		set
		{
			currentPrice = value;
		}
	}

	/// <summary>
	/// Gets the difference between the default price and the current one as a ratio (example: +0.10, -0.25)
	/// </summary>
	/// <returns></returns>
	public int GetPriceDifference()
	{
		return CurrentPrice - GetDefaultPrice();
	}

	/// <summary>
	/// Gets the difference between the default price and a passed one as a ratio (example: +0.10, -0.25)
	/// </summary>
	/// <returns></returns>
	public int GetPriceDifference(int price)
	{
		return price - GetDefaultPrice();
	}

	/// <summary>
	/// Gets the current hourly sales
	/// </summary>
	/// <returns></returns>
	public int GetHourlyRevenue()
	{
		BasicBrick basicBrick = this.GetBrick<BasicBrick>();

		if(basicBrick != null)
		{
			float cashFlow = basicBrick.PeepsPerHourPresimulation * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();

			return (int)((basicBrick.PeepsPerHourPresimulation + cashFlow) * currentPrice);
		}

		return 0;
	}

	/// <summary>
	/// 	Calculates how full theis building is to be collected.
	/// </summary>
	/// <returns>A value that represents whether this can be collected or not and how much yes/no/max</returns>
	public CollectStatus IsFilledToCollect()
	{
        int storage = 0;
        entity.Storage(entity.Level, out storage);

        if (cash >= storage)
		{
			return CollectStatus.Full;
		}
		if (cash > System.Math.Floor(SimulationParameters.GetFillToCollectValue(entity.Level) * storage))
		{
			return CollectStatus.Collectable;
		}
		return CollectStatus.NotCollectable;
	}

    /// <summary>
	/// 	Collects cash with the amount specified into the player's wallet.
	/// </summary>
	/// <param name="amount">Amount.</param>
	public void CollectCash(int amount)
    {
        BreakableBrick breakableBrick = this.GetBrick<BreakableBrick>();
        if (breakableBrick != null && breakableBrick.IsBroken)
        {
            return;
        }

        if (amount < 1)
        {
            return;
        }

        float oldCurrency = Wallet.Instance.SoftCurrency;
        Wallet.Instance.AddSoftCurrency(amount);
        MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView);

        if (mainHUDView != null)
        {
            mainHUDView.StartRefreshLerpSoftCurrency(oldCurrency, Wallet.Instance.SoftCurrency);
        }

        data.DispatchMissionEvent(MissionActionEnum.CollectBuilding);
        cash -= amount;
        entity.RefreshMarker();

        if (entity.gameObject != null && entity.gameObject.transform != null)
        {
            UIFeedbackView.AddCoinsCollectedUIElement(entity.gameObject.transform.position, amount);
        }

        ResetControlTimeMembers();
        entity.PlayCollectVFX();
        ParkManager.currentPark.SavePark();
    }

    /// <summary>
    /// 	Collects the total amount of cash available from this brick into the player's wallet.
    /// </summary>
    public void CollectCash()
    {
        isRunningTutorial = false;
        CollectCash(Mathf.FloorToInt(cash));
    }

    /// <summary>
    /// 	Processes the state change for a class that has already been subscribed to the events
    /// 	CollectableBuildingEvent.ON_LEAVE_ENTRANCE & CollectableBuildingEvent.ON_CONNECT_ENTRANCE
    /// </summary>
    /// <param name="entityAvaibleToCollectCash">If set to <c>true</c> entity avaible to collect cash.</param>
    /// <param name="shouldCollectCurrentCash">If set to <c>true</c> should collect current cash.</param>
    public void EntityAvailabilityStatusChanged(bool entityAvaibleToCollectCash, bool shouldCollectCurrentCash)
    {
        if (!entityAvaibleToCollectCash)
        {
            if (shouldCollectCurrentCash)
            {
                CollectCash();
            }

            lastCashCollectDateTime = null;
            lastCashAddDateTime = null;
            cash = 0;
        }
        else
        {
            if (lastCashCollectDateTime == null)
            {
                ResetControlTimeMembers();
            }
        }
    }

    /// <summary>
    /// 	Resets the control time members variables where the lastCashCollectDateTime is the actual time to now.
    /// </summary>
    public void ResetControlTimeMembers()
    {
        lastCashCollectDateTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime();
        lastCashAddDateTime = lastCashCollectDateTime;
        lastStorageFullDateTime = null;
    }

    /// <summary>
	/// Adds the cash to the building storage.
	/// </summary>
	public void AddCash()
    {
        if (isRunningTutorial)
        {
            return;
        }

        if (lastCashCollectDateTime == null || lastCashAddDateTime == null)
        {
            return;
        }

        BasicBrick basicBrick = this.GetBrick<BasicBrick>();

        if (basicBrick != null)
        {
            BreakableBrick breakableBrick = this.GetBrick<BreakableBrick>();

            if (breakableBrick != null)
            {
                if (lastStorageFullDateTime != null)
                {
                    breakableBrick.CheckIfBroken(shouldSendEvent: true);
                }

                if (breakableBrick.IsBroken)
                {
                    return;
                }
            }

            if (lastStorageFullDateTime == null)
            {
                int storage;

                if (entity.Storage(entity.Level, out storage))
                {
                    float actualCashFlow = basicBrick.CashFlowPresimulation;

                    float regularTimePercentage;
                    float boostedCashFlow;
                    float boostedTimePercentage;
                    TimeSpan? timeSpan;

                    MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timeSpan);
                    AddCashWithCalculatedParameters(storage, actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timeSpan);
                }
            }
        }
    }

    private void AddCashWithCalculatedParameters(int storage, float actualCashFlow, float regularTimePercentage, float boostedCashFlow, float boostedTimePercentage, System.TimeSpan? timePassed)
    {
        if(lastStorageFullDateTime != null)
        {
            return;
        }

        if (timePassed != null)
        {
            float amountEarned = ((regularTimePercentage * actualCashFlow) + (boostedTimePercentage * boostedCashFlow)) / 60f * (float)timePassed.Value.TotalMinutes;

            //Check to only add valid amounts
            if (amountEarned > 0)
            {
                cash += amountEarned;

                if (cash >= storage)
                {
                    cash = (float)storage;

                    if (lastStorageFullDateTime == null)
                    {
                        lastStorageFullDateTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime();
                    }
                }

                lastCashAddDateTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime();
                entity.RefreshMarker();
            }
        }
    }

    /// <summary>
    /// Fills the Cash up to the minimum amount to show the Ready to Collect animation.
    /// </summary>
    public void FillCash()
    {
        int storageValue;
        if (entity.Storage(entity.Level, out storageValue))
        {
            float fillValue = SimulationParameters.GetFillToCollectValue(entity.Level) * storageValue + 1;
            Cash = Math.Min(fillValue, storageValue);
            isRunningTutorial = true;
        }
    }
}
