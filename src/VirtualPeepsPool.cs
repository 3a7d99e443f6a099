/*
 * Keeps a fixed-capacity array of simulated actors, which ResizeVirtualPeepsPool creates in
 * batches, and lends them out through an available list and an in-use list. GetNewActor moves the
 * first available actor to the in-use list, and ReleaseActor resets an actor and moves it back.
 * ResetPeeps resets every actor in the array and makes them all available again. Dispose clears
 * both lists and disposes each actor. The indexer reads the in-use list, while Length counts the
 * array slots generated so far.
 */
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VirtualPeepsPool : IDisposable
{
	/// <summary>
	/// Sized to the pool capacity on the first resize. A slot stays null when its peep could not be
	/// generated.
	/// </summary>
	protected Actor[] virtualPeepsForProcessing;

	/// <summary>
	/// The number of array slots generated so far, including any left null. Length reports this
	/// value.
	/// </summary>
	protected int currentAmountOfPeeps;

	protected int numOfPeepsToSimulation;

	protected List<Actor> virtualPeepsInUse;

	protected List<Actor> virtualPeepsAvailable;

	/// <summary>
	/// Indexes the in-use list, not the backing array.
	/// </summary>
	public Actor this[int i]
	{
		get
		{
			return this.virtualPeepsInUse[i];
		}
	}

	public VirtualPeepsPool(int size)
	{
		this.numOfPeepsToSimulation = size;
		this.virtualPeepsInUse = new List<Actor>();
		this.virtualPeepsAvailable = new List<Actor>();
	}

	/// <summary>
	/// Returns null when no actor is available. Otherwise it takes from the front of the list.
	/// </summary>
	public Actor GetNewActor()
	{
		if (this.virtualPeepsAvailable.Count == 0)
		{
			return null;
		}
		Actor result = this.virtualPeepsAvailable[0];
		this.virtualPeepsInUse.Add(result);
		this.virtualPeepsAvailable.RemoveAt(0);
		return result;
	}

	/// <summary>
	/// Finds the actor by reference. An actor that is not in use is ignored. The caller's variable
	/// is left unchanged.
	/// </summary>
	public void ReleaseActor(ref Actor peep)
	{
		int count = this.virtualPeepsInUse.Count;
		int i;
		for (i = 0; i < count; i++)
		{
			if ((object)this.virtualPeepsInUse[i] == (object)peep)
			{
				break;
			}
		}
		if (i != count)
		{
			this.virtualPeepsInUse[i].ResetActor();
			this.virtualPeepsAvailable.Add(this.virtualPeepsInUse[i]);
			this.virtualPeepsInUse.RemoveAt(i);
		}
	}

	public int Length
	{
		get
		{
			return this.currentAmountOfPeeps;
		}
	}

	public void Dispose()
	{
		this.virtualPeepsInUse.Clear();
		this.virtualPeepsAvailable.Clear();
		if (this.virtualPeepsForProcessing != null)
		{
			int peepCount = this.virtualPeepsForProcessing.Length;
			for (int i = 0; this.virtualPeepsForProcessing != null && i < peepCount; i++)
			{
				if (this.virtualPeepsForProcessing[i] != null)
				{
					this.virtualPeepsForProcessing[i].Dispose();
				}
			}
			this.virtualPeepsForProcessing = null;
		}
	}

	/// <summary>
	/// Rebuilds the available list from the array, resetting each actor to the entrance point and
	/// the given entity set. Null slots are skipped.
	/// </summary>
	public void ResetPeeps(ref Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesForPresimulation, ref Vector3 EntrancePoint)
	{
		this.virtualPeepsInUse.Clear();
		this.virtualPeepsAvailable.Clear();
		if (this.virtualPeepsForProcessing != null)
		{
			int peepCount = this.virtualPeepsForProcessing.Length;
			for (int i = 0; this.virtualPeepsForProcessing != null && i < peepCount; i++)
			{
				if (this.virtualPeepsForProcessing[i] != null)
				{
					this.virtualPeepsForProcessing[i].ResetActor((Evrivik.RCTM.Core.AI.Math.Vector3)EntrancePoint, EntitiesForPresimulation);
					this.virtualPeepsAvailable.Add(this.virtualPeepsForProcessing[i]);
				}
			}
		}
	}

	public void ResetPeeps()
	{
		this.virtualPeepsInUse.Clear();
		this.virtualPeepsAvailable.Clear();
		if (this.virtualPeepsForProcessing != null)
		{
			int peepCount = this.virtualPeepsForProcessing.Length;
			for (int i = 0; this.virtualPeepsForProcessing != null && i < peepCount; i++)
			{
				if (this.virtualPeepsForProcessing[i] != null)
				{
					this.virtualPeepsForProcessing[i].ResetActor();
					this.virtualPeepsAvailable.Add(this.virtualPeepsForProcessing[i]);
				}
			}
		}
	}

	/// <summary>
	/// Only grows, and only up to capacity. With a capacity of 100 and 40 current peeps, an amount
	/// of 70 generates slots 40 to 69, and an amount of 150 stops at 100. A smaller amount adds
	/// nothing and never shrinks the pool.
	/// </summary>
	public Actor[] ResizeVirtualPeepsPool(int amount, ref Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesForPresimulation, ref Vector3 EntrancePoint)
	{
		if (this.virtualPeepsForProcessing == null)
		{
			this.virtualPeepsForProcessing = new Actor[this.numOfPeepsToSimulation];
		}
		int peepsToAdd = Mathf.Max(0, amount - this.currentAmountOfPeeps);
		int newAmountOfPeeps = Mathf.Min(this.numOfPeepsToSimulation, this.currentAmountOfPeeps + peepsToAdd);
		for (int i = this.currentAmountOfPeeps; i < newAmountOfPeeps; i++)
		{
			this.GenerateVirtualPeep(out this.virtualPeepsForProcessing[i], EntitiesForPresimulation, EntrancePoint);
			this.virtualPeepsAvailable.Add(this.virtualPeepsForProcessing[i]);
		}
		this.currentAmountOfPeeps = newAmountOfPeeps;
		return this.virtualPeepsForProcessing;
	}

	/// <summary>
	/// Draws a profile, a price tolerance and a food preference. If any of them is missing, the
	/// actor is left null. Otherwise it builds a virtual actor at the entrance, applies the three
	/// values, and initializes it.
	/// </summary>
	protected void GenerateVirtualPeep(out Actor actor, Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesForPresimulation, Vector3 EntrancePoint)
	{
		PeepGenerationProfileData peepGenerationProfileData;
		PeepGenerationPriceToleranceData peepGenerationPriceToleranceData;
		PeepGenerationFoodPreferenceData peepGenerationFoodPreferenceData;
		DefaultProfilesDistribution.GetPeepGenerationData(out peepGenerationProfileData, out peepGenerationPriceToleranceData, out peepGenerationFoodPreferenceData);
		if (peepGenerationProfileData == null || peepGenerationPriceToleranceData == null || peepGenerationFoodPreferenceData == null)
		{
			actor = null;
			return;
		}
		actor = new Actor((Evrivik.RCTM.Core.AI.Math.Vector3)EntrancePoint, EntitiesForPresimulation, "VirtualPeep", Actor.ActorType.Virtual);
		actor.SetProfile(peepGenerationProfileData.profileValue, peepGenerationPriceToleranceData.priceToleranceValue, peepGenerationFoodPreferenceData.foodPrefValue);
		actor.Initialize();
	}
}
