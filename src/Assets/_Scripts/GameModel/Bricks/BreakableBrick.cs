/*
 * Tracks whether a park entity has broken down and the durability bonus it gets from nearby
 * maintenance booths. CheckIfBroken breaks the entity once its level durability plus bonus has
 * elapsed since a sibling CollectableBrick's storage last became full. Breaking and Repair both go
 * through SetBrokenStatus, which refreshes visuals, updates the collectable brick's availability
 * and may dispatch a park-changed event. The bonus list is rebuilt from the park's booths and then
 * summed into the cached bonus.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;

public class BreakableBrick : Brick
{
	public ParkEntity entity;
	public BaseCardData data;

	/// <summary>
	/// Maintenance booths currently granting a bonus; AddDurabilityBonusSource keeps out duplicates
	/// and entities that are not booths.
	/// </summary>
	private List <ParkEntity> durabilityBonuses;

	protected bool broken;
	protected int durabilityBonusValue = 0;

	public BreakableBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
	{
		this.entity = entity;
		this.data = data;
		durabilityBonuses = new List<ParkEntity>();
		broken = false;
		durabilityBonusValue = 0;
	}

	public BreakableBrick(BreakableBrick brick) : base(brick.entity.construction)
	{
		this.entity = brick.entity;
		this.data = brick.data;
		// The list is assigned rather than copied, so both bricks share and change the same bonus
		// sources.
		this.durabilityBonuses = brick.durabilityBonuses;
		this.broken = brick.broken;
		this.durabilityBonusValue = brick.durabilityBonusValue;
	}

	public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{

	}

	public bool IsBroken
	{
		get {return broken;}
	}

	public void CheckIfBroken(bool shouldSendEvent)
	{
		if (!entity.IsOpen)
		{
			return;
		}

		if (broken)
		{
			return;
		}
		
		// Breakage needs a CollectableBrick; without one the method returns without changing
		// anything.
		CollectableBrick collectableBrick = GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			if (!collectableBrick.LastStorageFullDateTime.HasValue) // never tried to store anything, it's ok
			{
				return;
			}
			
			int timeToBreak = 0;
			GetDurabilityWithBonus(out timeToBreak);
			// TimeManager decides whether timeToBreak has passed since storage last became full;
			// only then does the entity break.
			if (Evrivik.RCTM.DeLorean.TimeManager.Instance.IsTimeOver(timeToBreak, collectableBrick.LastStorageFullDateTime) == true)
			{
				BreakRide(shouldSendEvent);
			}
		}

		return;
	}

	public void Repair()
	{
		if (!broken)
		{
			return;
		}

		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Repair, 1.0f);
		string eventName = AnalyticsConstants.BuildingRepairEventName;
		var eventParameters = new Dictionary<string, object>();
		eventParameters.Add("repairedBuildingId", entity.parkEntityData.identificationName);
		AnalyticsWrapper.SendEvent(eventName, eventParameters);

		// Cleared before saving so the saved park holds the repaired state; the mission event then
		// counts one fixed ride.
		SetBrokenStatus(false, true);
		ParkManager.currentPark.SavePark();	
		data.DispatchMissionEvent (MissionActionEnum.FixRide, 1);
	}
	
	private void SetBrokenStatus(bool currentBrokenStatus, bool shouldSendEvent)
	{
		// Assigned first so the collectable brick below receives the new availability, which is
		// available only when not broken.
		broken = currentBrokenStatus;
		entity.ApplyVisualState();
		entity.RefreshMarker();
		
		CollectableBrick collectableBrick = GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			collectableBrick.EntityAvailabilityStatusChanged(!broken, false); 
		}
		
		if (shouldSendEvent)
		{
			// When the entity breaks, it changes the park size, so we need to dispatch a park changed event to update the game state
			EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
		}
	}

	public void BreakRide(bool shouldSendEvent)
	{
		SetBrokenStatus(true, shouldSendEvent);
		EventSystem.Dispatch(TutorialEvent.Tutorial, "BrokenRide");
	}
	
	public int DurabilityBonusValue 
	{ 
		get 
		{ 
			return durabilityBonusValue; 
		} 
		set 
		{ 
			durabilityBonusValue = value; 
		} 
	}

	public bool GetDurabilityWithBonus(out int timeToBreak)
	{
		// Only a found durability gets the bonus: e.g. 3600 plus 600 gives timeToBreak 4200 and
		// true; otherwise the unboosted value Durability wrote out is returned with false.
		int durability = int.MaxValue;
		bool valueExists = false; // some entities don't need to break (decorations)
		if (entity.Durability(entity.Level, out durability))
		{
			durability += DurabilityBonusValue;
			valueExists = true;
		}
		timeToBreak = durability;
		return valueExists;
	}

	public void UpdateTotalDurabilityBonus()
	{
		int total = 0;
		// Example: two booths granting 10 and 5 give a total of 15; any entry that is not a
		// maintenance booth adds 0.
		for (int i = 0; i < durabilityBonuses.Count; ++i)
		{
			int bonus = 0;
			if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(durabilityBonuses[i]))
			{
				MaintenanceData maintenanceData = (MaintenanceData)durabilityBonuses[i].parkEntityData;
				maintenanceData.DurabilityBonus(durabilityBonuses[i].Level, out bonus);
			}	
			total += bonus;
		}
		DurabilityBonusValue = total;
	}

    public static bool CanBeAffectedByMechanicalBooths(ParkEntity parkEntity)
    {
        // Only attractions can be boosted by a nearby mechanical booth
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.Blueprint:
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                return true;
        }
        return false;
    }
    
	public void UpdateListOfDurabilityBonusSources()
	{
        // List of things that can be boosted needs to be checked first
        if (!CanBeAffectedByMechanicalBooths(entity))
        {
            return;
        }

		// Simple implementation, we remove old durabilityBonuses
		// and recompute every mechanical booth and discard the ones that dont apply
		durabilityBonuses.Clear();
		List<ParkEntity> mechanicalBooths = ParkManager.currentPark.GetAllMechanicalBooths();
		for (int i = 0; i < mechanicalBooths.Count; ++i)
		{
			ParkEntity current = mechanicalBooths[i];
			bool added = false;
			// A booth counts only when connected to the entrance and within influence range;
			// matching booths also record this entity on their InfluenceBrick, so the link exists
			// on both sides.
			if (current.ConnectedToEntrance && InfluenceBrick.IsWithinInfluenceRange(entity, current))
			{
				AddDurabilityBonusSource(current);
				mechanicalBooths[i].construction.GetBrick<InfluenceBrick>().AddToListOfMechanicallyEnhancingEntities(entity);
				added = true;
			}
			if (!added)
			{
				RemoveDurabilityBonusSource(current);
			}
		}
		// Recomputed after the rebuild so the cached bonus matches the new list.
		UpdateTotalDurabilityBonus();
	}

	/// <summary>
	/// Returns false without change for entities that are not booths or booths already listed; true
	/// only when added.
	/// </summary>
	public bool AddDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
	{
		if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity) || durabilityBonuses.Contains(mechanicalBoothEntity))
		{
			return false;
		}

		durabilityBonuses.Add(mechanicalBoothEntity);
		return true;
	}

	public bool RemoveDurabilityBonusSource(ParkEntity mechanicalBoothEntity)
	{
		if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBoothEntity) || !durabilityBonuses.Contains(mechanicalBoothEntity))
		{
			return false;
		}

		durabilityBonuses.Remove(mechanicalBoothEntity);
		return true;
	}
}
