/*
 * Tracks the player's achievement progress in a lazily created singleton, keyed by achievement
 * asset name. The progress is persisted through the save helper, and a check-mark event is raised
 * while any achievement is Resolved. Load must run first: it sets targets derived from the card
 * catalog, creates the dictionary and restores saved entries, and only after that may
 * SaveAchievements write. Park code reports goals by dispatching AchievementGoal events that carry
 * a goal and an integer. HandleEvent routes these to OnAchievementGoal, which applies additive,
 * absolute or one-shot progress depending on the goal. A coroutine rebuilds lists of unique placed
 * items at park start, UpdateAchievementLists keeps them current, and claiming moves an
 * achievement from Resolved to Closed.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Sound;
using UnityEngine;

namespace Evrivik.RCTM.Achievements
{
	/// <summary>
	/// Observes AchievementEvents. Its state is the progress dictionary plus six lists of distinct
	/// placed identifiers, one for each "every X" goal.
	/// </summary>
	public class AchievementManager : IEventObserver
	{
		private static AchievementManager instance;
		
		/// <summary>
		/// The instance is created on first access. Its constructor registers it with the event
		/// system, so events are handled only after something has read Instance.
		/// </summary>
		public static AchievementManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AchievementManager();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Keyed by achievement asset name. It stays null until Load runs, so every progress method
		/// needs Load to have been called first.
		/// </summary>
		private Dictionary<string, AchievementProgress> achievements;
		public Dictionary<string, AchievementProgress> Achievements
		{
			get
			{
				return achievements;
			}
		}
		
		/// <summary>
		/// LoadAchievements sets this even when no save exists. While it is false, SaveAchievements
		/// refuses to write, so an unloaded empty dictionary never replaces saved data.
		/// </summary>
		private bool isLoaded;
		
		/// <summary>
		/// Each list holds distinct identifiers for one goal, and its Count is the progress sent
		/// for that goal. At park start, coasters are keyed by coaster type and restaurants by food
		/// type.
		/// </summary>
		private List<string> coastersPlaced = new List<string>();
		private List<string> juniorRidesPlaced = new List<string>();
		private List<string> familyRidesPlaced = new List<string>();
		private List<string> thrillRidesPlaced = new List<string>();
		private List<string> everyCardPlaced = new List<string>();
		private List<string> foodTypePlaced = new List<string>();

		private AchievementManager()
		{
			EventSystem.Register(this, typeof(AchievementEvents));
		}

		/// <summary>
		/// These strings are passed to CardDatabase.GetRideCountByType to size the ride targets.
		/// They match the literal filter strings used in the placement switches.
		/// </summary>
		private static readonly string juniorFilter = "Junior";
		private static readonly string familyFilter = "Family";
		private static readonly string thrillFilter = "Thrill";


		#region BACKEND CONTROL
		
		/// <summary>
		/// Adds value to the stored progress. The target is the database amount, or 0 when the
		/// achievement has no data, in which case any non-negative total completes it. Example:
		/// amount 10, stored 7 and value 4 give 11, so the entry becomes complete and Resolved.
		/// </summary>
		public void AddProgress(string achievementId, float value)
		{
			if (achievementId == null || achievementId == string.Empty)
			{
				return;
			}
			float valueToAchieve = 0;
			
			AchievementData achievementData = AchievementDatabase.GetAchievementData(achievementId);
			if (achievementData != null)
			{
				valueToAchieve = achievementData.amount;
			}
			
			// The first progress for an id creates a fresh InProgress entry.
			if (!achievements.ContainsKey(achievementId))
			{
				achievements[achievementId] = new AchievementProgress(achievementId);
			}
			AchievementProgress achievement = achievements[achievementId];
			
			// A completed achievement keeps its value: later progress is ignored and nothing is
			// saved.
			if (achievement.IsComplete)
			{                        
				return;
			}
			
			float newValue = achievement.Value;
			newValue += value;
			achievement.Value = newValue;
			if (newValue >= valueToAchieve)
			{
				achievement.IsComplete = true;
				achievement.State = AchievementState.Resolved;
			}
			
			// Saves after every change, then refreshes the check mark, because a Resolved entry
			// may now exist.
			SaveAchievements();
			SetAchievementCheckMark();
		}
		
		/// <summary>
		/// Works like AddProgress but replaces the stored value with the given absolute value, for
		/// counts measured from the park. Example: with amount 5, value 3 stores 3; a later value 6
		/// stores 6 and completes. Once complete, a lower value no longer changes anything.
		/// </summary>
		public void ChangeProgress(string achievementId, float value)
		{
			if (achievementId == null || achievementId == string.Empty)
			{
				return;
			}
			
			float valueToAchieve = 0;
			
			AchievementData achievementData = AchievementDatabase.GetAchievementData(achievementId);
			if (achievementData != null)
			{
				valueToAchieve = achievementData.amount;
			}
			
			if (!achievements.ContainsKey(achievementId))
			{
				achievements[achievementId] = new AchievementProgress(achievementId);
			}
			AchievementProgress achievement = achievements[achievementId];
			
			if (achievement.IsComplete)
			{
				return;
			}
			
			achievement.Value = value;
			if (value >= valueToAchieve)
			{
				achievement.IsComplete = true;
				achievement.State = AchievementState.Resolved;
			}
			
			SaveAchievements();
			SetAchievementCheckMark();
		}
		
		/// <summary>
		/// Completes a one-shot achievement whatever its database amount, storing Value 1.
		/// </summary>
		public void CompleteTriggerAchievement(string achievementId)
		{
			if (achievementId == null || achievementId == string.Empty)
			{
				return;
			}

			if (!achievements.ContainsKey(achievementId))
			{
				achievements[achievementId] = new AchievementProgress(achievementId);
			}
			
			AchievementProgress achievement = achievements[achievementId];
			
			if (achievement.IsComplete)
			{
				return;
			}
			
			achievement.Value = 1;
			achievement.IsComplete = true;
			achievement.State = AchievementState.Resolved;
			
			SaveAchievements();
			SetAchievementCheckMark();
		}
		
		/// <summary>
		/// Clears all progress and placement lists, then saves the empty state. SaveAchievements
		/// closes the game if Load has not yet run.
		/// </summary>
		public void ResetAll()
		{
			achievements.Clear();
			coastersPlaced.Clear();
			juniorRidesPlaced.Clear();
			familyRidesPlaced.Clear();
			thrillRidesPlaced.Clear();
			everyCardPlaced.Clear();
			foodTypePlaced.Clear();
			
			SaveAchievements();
		}
		
		/// <summary>
		/// Writes the whole manager through the generic save helper.
		/// </summary>
		public void SaveAchievements()
		{
			if (!isLoaded)
			{
				// safety to avoid overwriting save
				string errorMessage = Localization.Instance.GetLocalizedString("error_save_before_load");
				// Reports a localized error and closes the game instead of saving.
				ParkManager.currentParkManager.CloseGame(errorMessage, "AchievementManager:SaveAchievements");
				return;
			}

			AchievementSaveData savedData = SaveData<AchievementManager, AchievementSaveData>.CreateSaveDataObject(this);
			savedData.Save();
		}
		
		/// <summary>
		/// The order matters. The database must exist before specific targets are set, and the
		/// dictionary must exist before LoadAchievements fills it.
		/// </summary>
		public void Load()
		{
			AchievementDatabase.InitializeAchievementDatabase();
			InitializeSpecificAchievements();
			
			achievements = new Dictionary<string, AchievementProgress>();
			
			LoadAchievements();
		}
		
		/// <summary>
		/// Marks the manager loaded, then rebuilds the dictionary from the save, whose fields are
		/// parallel lists read at the same index. The count of the id list drives the loop, so
		/// every other list needs at least as many entries. With no save, the dictionary is left
		/// unchanged.
		/// </summary>
		public void LoadAchievements()
		{
			isLoaded = true;
			AchievementSaveData savedData = SaveData<AchievementManager, AchievementSaveData>.LoadSaveData();
			if (savedData == null)
			{
				return;
			}

			achievements.Clear();
			
			int dataCount = savedData.achievementsId.Count;
			for (int i = 0; i < dataCount; ++i)
			{
				AchievementProgress achievementProgress = new AchievementProgress(savedData.achievementsId[i]);
				achievementProgress.Value = savedData.value[i];
				achievementProgress.IsComplete = savedData.isComplete[i];
				achievementProgress.State = savedData.state[i];
				// A null or empty saved start time restores as null instead of being parsed.
				achievementProgress.StartTime = !string.IsNullOrEmpty(savedData.startTime[i]) ?
                    JsonUtilityX.String2DateTime(savedData.startTime[i]) : (System.DateTime?)null;

				// Dictionary.Add throws on a duplicate key, so the saved id list must hold each id
				// once.
				achievements.Add(achievementProgress.AchievementId, achievementProgress);
				// Grants the statue for an already-claimed achievement whose card is missing from
				// the inventory.
				GiveAlreadyCompletedStatue(achievementProgress);
			}
			
			// The check mark is refreshed once, after all entries are restored.
			SetAchievementCheckMark();
		}
		
		/// <summary>
		/// Initializes the specific achievements.
		/// </summary>
		private void InitializeSpecificAchievements()
		{
			// We need to use the AchievementDatabase to find our achievement and populate them 
			
			List<AchievementData> achievementsList = new List<AchievementData>();
			
			//Init EveryItems achievements 
			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.EveryItems, out achievementsList))
			{
				// Overwrites the amount of each EveryItems achievement with the number of regular
				// placeable items in the card database. The target therefore follows the catalog,
				// and AddProgress and ChangeProgress read this amount later.
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievementData = achievementsList[i];
					achievementData.amount = CardDatabase.GetRegularPlaceableItemsCount();
				}
			}
			
			//Init EveryJuniorRides achievements 
			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.EveryJuniorRides, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievementData = achievementsList[i];
					// Ride targets are counted per filter string from the card database.
					achievementData.amount = CardDatabase.GetRideCountByType(juniorFilter);
				}
			}

			// Init EveryFamilyRides achievements 
			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.EveryFamilyRides, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievementData = achievementsList[i];
					achievementData.amount = CardDatabase.GetRideCountByType(familyFilter);
				}
			}

			// Init EveryThrillRides achievements 
			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.EveryThrillRides, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievementData = achievementsList[i];
					achievementData.amount = CardDatabase.GetRideCountByType(thrillFilter);
				}
			}

			// Init EveryCoasterType achievements 
			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.EveryCoasterType, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievementData = achievementsList[i];
					// The coaster target is the number of coasters in the card database.
					achievementData.amount = CardDatabase.GetCoasterCount();
				}
			}
		}
		
		/// <summary>
		/// Some achievements are completed without being acquired
		/// Example: DiscoParkEntrance come with the DiscoPackOne1, so that
		/// Achievement stay incomplete if we doesn't give statue. Let's give
		/// statue :D (DiscoPackOne2 scenario : completed achievement and we
		/// want to give statue on load, so we don't reshow achievement pop)
		/// </summary>
		/// <param name="achievement"></param>
		private void GiveAlreadyCompletedStatue(AchievementProgress achievement)
		{
			// Only completed achievements that are already Closed qualify. Resolved ones are still
			// waiting for the claim flow.
			if (achievement.IsComplete && achievement.State == AchievementState.Closed)
			{
				BaseCardData achievementCard = CardInventory.Instance.GetCardOfAchievementUnlock(achievement.AchievementId);
				if (achievementCard != null)
				{
					// Cards the player already owns are skipped, so repeated loads grant the card
					// only once.
					if (CardInventory.Instance.GetOwnedCardById(achievementCard.identificationName) == null)
					{
						// Builds a one-card pack and opens it in code to add the card to the
						// inventory.
						CardPack pack = new CardPack();
						pack.identificationName = "achievement"; //to retrieve rarity.....
						pack.AddCard(achievementCard, 1);
						pack.OpenPack(); //Needed because no card pack ui
						
						// Swaps placed statues so they match the granted card.
						RefreshStatue(achievementCard);
					}
				}
			}
		}

		/// <summary>
		/// Sometimes the player might unlock a entity after he already has the statuette
		/// This will refresh statuette if player already has statue;
		/// </summary>
		/// <param name="card"></param>
		public void RefreshStatue(BaseCardData card)
		{
			// Only cards that unlock an achievement are considered.
			string achievementUnlockCard = card.achievementUnlock;
			if (achievementUnlockCard != null && achievementUnlockCard != string.Empty)
			{
				AchievementData achievementData = AchievementDatabase.GetAchievementData(card.achievementUnlock);

				//Don't refresh the vanda statue at the start of the park
				if(achievementData != null && achievementData.isTier && achievementData.tierNumber > 1)
				{
					// For a tier above the first, dispatches SwapEntity once for each card in the
					// achievement's tier set, passing that card together with the new card.
					List<BaseCardData> statueCards = AchievementDatabase.GetAchievementTierCard(card.achievementUnlock);
					for(int i = 0, iMax = statueCards.Count; i < iMax; i++)
					{
						BaseCardData statueCard = statueCards[i];
						EventSystem.Dispatch<Evrivik.RCTM.ParkEditor.ParkEditorEvent>(Evrivik.RCTM.ParkEditor.ParkEditorEvent.SwapEntity, statueCard, card);
					}
				}
			}
		}
		
		/// <summary>
		/// Debug output of id, value and completion for every entry.
		/// </summary>
		public void LogAllAchievements()
		{
			foreach (KeyValuePair<string, AchievementProgress> entry in achievements)
			{
				Debug.Log(entry.Value.AchievementId + " " + entry.Value.Value + " " + entry.Value.IsComplete);
			}
		}
		#endregion

		#region HELPER
		/// <summary>
		/// Gets the achievement progress, null if it doesn't exist
		/// </summary>
		public AchievementProgress GetAchievementProgress(string assetName)
		{
			AchievementProgress achievementProgress;
			// Dictionary.TryGetValue throws on a null key, so callers must pass a non-null name.
			if (achievements.TryGetValue(assetName, out achievementProgress))
			{
				return achievementProgress;
			}
			return null;
		}

		public void HandleEvent(System.IComparable gameEvent, object data)
		{  
			if (gameEvent is AchievementEvents)
			{
				// Only ClaimAchievement and AchievementGoal are handled; any other
				// AchievementEvents value does nothing.
				switch ((AchievementEvents)gameEvent)
				{
					case AchievementEvents.ClaimAchievement:
						OnClaimAchievement(data);
						break;
					case AchievementEvents.AchievementGoal:
						OnAchievementGoal(data);
						break;
				}
			}
		}

		/// <summary>
		/// Processing the claim button click. Logs the df Analytics events. Updates the achievement data.
		/// </summary>
		private void OnClaimAchievement(object data)
		{
			// The payload must be the asset name as a string; casting any other object type
			// throws.
			string assetNameEvent = (string) data;
			if (assetNameEvent == null || assetNameEvent == string.Empty)
			{
				return;
			}

			// Only achievements with both a progress entry and database data can be claimed.
			if (achievements.ContainsKey(assetNameEvent) == false)
			{
				return;
			}
			
			AchievementData achievementData = AchievementDatabase.GetAchievementData(assetNameEvent);
			if (achievementData == null)
			{
				return;
			}

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward, 1f);

			AchievementProgress achievement = achievements[assetNameEvent];
			// Closed marks the achievement as claimed. It then no longer counts toward the check
			// mark, and OnAchievementGoal skips it.
			achievement.State = AchievementState.Closed;

			string achievementCompleteEventName = AnalyticsConstants.AchievementCompleteEventName;
			Dictionary<string, object> achievementCompleteParamsDictionary
				= new Dictionary<string, object>();
			achievementCompleteParamsDictionary.Add("achievementID", achievement.AchievementId);
			// The analytics payload carries the achievement id and the player's current level.
			achievementCompleteParamsDictionary.Add("achievementPlayerLevel", Account.Instance.PlayerLevel);
			AnalyticsWrapper.SendEvent(achievementCompleteEventName, achievementCompleteParamsDictionary);

			SaveAchievements();
			SetAchievementCheckMark();

			// The open achievements view is refreshed for this one entry, and only while that view
			// is active.
			if (Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView((int)ViewID.AchievementsView))
			{
			    Evrivik.RCTM.Views.AchievementsView achievementView 
			        = GameObject.FindObjectOfType<Evrivik.RCTM.Views.AchievementsView>();

			    achievementView.SetSpecificAchievementProgress(achievement, assetNameEvent);
			}
		}

		/// <summary>
		/// Processing the achievement data. Update the progress or completes the goal.
		/// </summary>
		private void OnAchievementGoal(object data)
		{
			List<AchievementData> achievementsList = new List<AchievementData>();
			// Expects data as object[] { AchievementGoalEnum, int } and ignores other payloads.
			// The second element is unboxed as int, so a boxed value of another type throws.
			if (data is object[])
			{
				AchievementGoalEnum achievementGoal = (AchievementGoalEnum)((object[])data)[0];
				int achievementParam = (int)((object[])data)[1];
				//find the achievement with this goal
				if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(achievementGoal, out achievementsList))
				{
					int achievementListCount = achievementsList.Count;
					for (int i = 0; i < achievementListCount; ++i)
					{
						AchievementData currentAchievementData = achievementsList[i];

						//if achievement was already processed, no need to recompute the progress
						AchievementProgress currentAchievementProgress = GetAchievementProgress(currentAchievementData.assetName);
						// Only entries with no progress yet, or still InProgress, are updated;
						// Resolved and Closed entries are skipped.
						if (currentAchievementProgress == null || currentAchievementProgress.State == AchievementState.InProgress)
						{
							switch (achievementGoal)
							{
								// Running totals: the parameter is a delta added to the stored
								// progress.
								case AchievementGoalEnum.SpendCoins:
								case AchievementGoalEnum.GatherCoins:
								case AchievementGoalEnum.PeepBubble:
								case AchievementGoalEnum.CarHonk:
									AddProgress(currentAchievementData.assetName, achievementParam);
									break;
								// Measured quantities: the parameter is the current absolute
								// count.
								case AchievementGoalEnum.ParkValue:
								case AchievementGoalEnum.PeepCount:
								case AchievementGoalEnum.PeepSatisfaction:
								case AchievementGoalEnum.EveryCoasterType:
								case AchievementGoalEnum.EveryJuniorRides:
								case AchievementGoalEnum.EveryFamilyRides:
								case AchievementGoalEnum.EveryThrillRides:
								case AchievementGoalEnum.EveryItems:
								case AchievementGoalEnum.BathroomsCount:
                                case AchievementGoalEnum.InfoBoothCount:
                                case AchievementGoalEnum.MechanicalCount:
								case AchievementGoalEnum.DecoValue:
								case AchievementGoalEnum.EveryFoodType:
									ChangeProgress(currentAchievementData.assetName, achievementParam);
									break;
								// Threshold events: receiving one completes the achievement,
								// whatever the parameter.
								case AchievementGoalEnum.BadPeepSatisfaction:
								case AchievementGoalEnum.CoasterIntensity:
								case AchievementGoalEnum.CoasterExcitement:
								case AchievementGoalEnum.CoasterNausea:
								case AchievementGoalEnum.PerfectCoaster:
								case AchievementGoalEnum.CoasterLength:
								case AchievementGoalEnum.CoasterHeight:
								case AchievementGoalEnum.CoasterSpeed:
									CompleteTriggerAchievement(currentAchievementData.assetName);
									break;
							}

						    // Goals missing from the switch still reach this view update. The view
						    // receives the progress object looked up before the switch, together
						    // with the asset name.
						    if (Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView(
                                    (int)ViewID.AchievementsView))
						    {
						        Copper.Module.ViewManagerSystem.ViewManager.Instance.UpdateView((int)ViewID.AchievementsView,
						            new object[] { currentAchievementProgress, (currentAchievementData.assetName) });
						    }
						}
					}
				}
			}
		}

		/// <summary>
		/// Helper to initialize the achievement data
		/// </summary>
		public void InitializeAchievementLists()
		{
			// Runs the rebuild as a coroutine so that the scan is spread over frames.
			CoroutineRunner.RunCoroutine(InitializeAchievementListsCoroutine());
		}

		/// <summary>
		/// Initializes the achievement lists.
		/// You only want to run this when a park is initiating
		/// </summary>
		private IEnumerator InitializeAchievementListsCoroutine()
		{
			// Go through all of the entities that place in a park to determine how many unique achievement items are placed
			List<ParkEntity> parkEntitiesList = ParkManager.currentPark.GetParkEntitiesAsList();
			// Scans each park entity once and waits a frame after each. Entities that are seasonal
			// or unlock an achievement are not counted.
			int parkEntityCount = parkEntitiesList.Count;
			for (int i = 0; i < parkEntityCount; ++i)
			{
				ParkEntity entity = parkEntitiesList[i];

				// We do not have a unlocking mechanism for unlocking the statue through events yet.
				// We have to add these outs sections for now.(Only done for Coasters done via events, ExitInfoBooth done some other way)
				if (!string.IsNullOrEmpty(entity.parkEntityData.seasonal))
					continue;
				if (!string.IsNullOrEmpty(entity.parkEntityData.achievementUnlock))
					continue;

				// Each counted entity adds its identification name to the all-items list, once per
				// distinct name.
				if (!everyCardPlaced.Contains(entity.parkEntityData.identificationName))
					everyCardPlaced.Add(entity.parkEntityData.identificationName);

				// Flat rides are bucketed by filter. A null or unknown filter counts only toward
				// all items.
				if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData))
				{
					string currFilter = entity.parkEntityData.filter;
					
					if (currFilter != null)
					{
						switch (currFilter)
						{
							case "Junior":
								if (!juniorRidesPlaced.Contains(entity.parkEntityData.identificationName))
									juniorRidesPlaced.Add(entity.parkEntityData.identificationName);
								break;
							case "Family":
								if (!familyRidesPlaced.Contains(entity.parkEntityData.identificationName))
									familyRidesPlaced.Add(entity.parkEntityData.identificationName);
								break;
							case "Thrill":
								if (!thrillRidesPlaced.Contains(entity.parkEntityData.identificationName))
									thrillRidesPlaced.Add(entity.parkEntityData.identificationName);
								break;
						}
					}
				}
				else if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
				{
					// Coasters are deduplicated by coaster type, so two coasters of the same type
					// count once.
					if (!coastersPlaced.Contains((entity.parkEntityData as BaseCoasterData).coasterType.ToString()))
						coastersPlaced.Add((entity.parkEntityData as BaseCoasterData).coasterType.ToString());
				}
				else if (ParkEntityIdentityHelper.IsParkEntityResto(entity.parkEntityData))
				{
					RestoData restoData = entity.parkEntityData as RestoData;
					// Restaurants count distinct food types.
					if (!foodTypePlaced.Contains(restoData.foodType.ToString()))
						foodTypePlaced.Add(restoData.foodType.ToString());
				}
			    yield return null;
			}

			// Sends each count as an AchievementGoal event, one per frame. HandleEvent passes
			// these to OnAchievementGoal, which stores them as absolute progress.
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryItems, everyCardPlaced.Count);
		    yield return null;
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryJuniorRides, juniorRidesPlaced.Count);
		    yield return null;
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryFamilyRides, familyRidesPlaced.Count);
		    yield return null;
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryThrillRides, thrillRidesPlaced.Count);
		    yield return null;
			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryCoasterType, coastersPlaced.Count);
		    yield return null;
		    EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.EveryFoodType, foodTypePlaced.Count);
		    yield return null;
		    // The bathroom count is sent only while a park is current.
		    if (ParkManager.currentPark != null)
		    {
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.BathroomsCount, ParkManager.currentPark.GetAllBathrooms().Count);
                yield return null;
            }
            // Need to do the Average Data
            UpdateAverageDecorationData();
            yield return null;
			// Need to do the Coaster Data 
			CheckCoasterAchievementsData();
		    yield return null;
        }

		/// <summary>
		/// Updates the achievement lists.
		/// </summary>
		public void UpdateAchievementLists(ParkEntity entity, bool isAdding)
        {
            // We do not have a unlocking mechanism for unlocking the statue through events yet.
            // We have to add these outs sections for now.(Only done for Coasters done via events, ExitInfoBooth done some other way)
            if (!string.IsNullOrEmpty(entity.parkEntityData.seasonal))
			{
				return;
			}
            
			if (!string.IsNullOrEmpty(entity.parkEntityData.achievementUnlock))
			{
				return;
			}

			// isAdding is true on placement and false on removal. Every list change dispatches the
			// new count for its goal, using the same exclusions as the park-start scan.
			FillAchievementList(entity.parkEntityData.identificationName, everyCardPlaced, isAdding, AchievementGoalEnum.EveryItems);

            // Flat rides with the Junior, Family or Thrill filter update their list; other filters
            // are ignored.
            if (ParkEntityIdentityHelper.IsParkEntityFlatRide(entity.parkEntityData))
			{
				string currFilter = entity.parkEntityData.filter;

				if (currFilter != null)
				{
					switch (currFilter)
					{
						case "Junior":
						    FillAchievementList(entity.parkEntityData.identificationName, juniorRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryJuniorRides);
                            break;
						case "Family":
						    FillAchievementList(entity.parkEntityData.identificationName, familyRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryFamilyRides);
                            break;
						case "Thrill":
						    FillAchievementList(entity.parkEntityData.identificationName, thrillRidesPlaced, isAdding,
                            AchievementGoalEnum.EveryThrillRides);
                            break;
                        default:
							break;
					}
				}
			}
			else if (ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
			{
				BaseCoasterData coasterParkEntityData = entity.parkEntityData as BaseCoasterData;
                FillAchievementList(coasterParkEntityData.identificationName, coastersPlaced, isAdding, AchievementGoalEnum.EveryCoasterType);
			}
			else if (ParkEntityIdentityHelper.IsParkEntityResto(entity.parkEntityData))  
			{
				RestoData restoData = entity.parkEntityData as RestoData;
                // Restaurants update the food-type list.
                FillAchievementList(restoData.foodType.ToString(), foodTypePlaced, isAdding, AchievementGoalEnum.EveryFoodType);
            } 
            else if (ParkEntityIdentityHelper.IsParkEntityDataBathroomBooth(entity.parkEntityData))
            {
                // Bathrooms are recounted from the park instead of being tracked in a list.
                EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.BathroomsCount,
                    ParkManager.currentPark.GetAllBathrooms().Count);
            }
            else if (ParkEntityIdentityHelper.IsParkEntityDataInfoBooth(entity.parkEntityData))
            {
                
            } else if(ParkEntityIdentityHelper.IsParkEntityDataMaintenanceBooth(entity.parkEntityData))
            {
		        
            }

		}

		/// <summary>
		/// Updates the average decoration.
		/// </summary>
		public void UpdateAverageDecorationData()
		{
			// For each DecoValue achievement, passes the achievement's value to the park's
			// average-decoration query and stores the returned ride count as absolute progress.
			// Example: value 3 and a returned count of 4 set progress to 4, which completes any
			// such achievement whose amount is 4 or less.
			List<AchievementData> achievementsList = new List<AchievementData>();

			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(AchievementGoalEnum.DecoValue, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					AchievementData achievement = achievementsList[i];

					int matches = ParkManager.currentPark.GetRidesCountWithAverageDecoration(achievement.value);

					ChangeProgress(achievement.assetName, matches);
				}
			}
		}

		/// <summary>
		/// Fills an achievement list
		/// </summary>
		private void FillAchievementList(string id, List<string> placedItems, bool isAdding, AchievementGoalEnum goal)
		{
			// Adding dispatches only when the id is new; removing always dispatches. Example: with
			// list [A, B], adding B sends nothing, adding C sends 3, and removing D sends 2.
			bool needsUpdate = false;
			if (isAdding)
			{
				if (!placedItems.Contains(id))
				{
					placedItems.Add(id);
					needsUpdate = true;
				}
			}
			else
			{
				placedItems.Remove(id);
				needsUpdate = true;
			} 

			if (needsUpdate)
			{
				EventSystem.Dispatch(AchievementEvents.AchievementGoal, goal, placedItems.Count);
			}
		}

		public void CheckCoasterAchievementsData()
		{
			// Runs the full coaster scan as a coroutine.
			CoroutineRunner.RunCoroutine(CheckCoasterAchievementsDataCoroutine());
		}

	    private IEnumerator CheckCoasterAchievementsDataCoroutine()
	    {
	        // Waits at least one frame, then keeps waiting until the coaster editor reports
	        // coasters loaded, before any brick or stat is read.
	        do
	        {
	            yield return null;
	        }
	        while (CoasterEditor.areCoastersLoaded == false);

	        // Both BYO and Blueprint entities are scanned as coasters.
	        List<ParkEntity> coasterEntities = ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.BYO);
	        coasterEntities.AddRange(ParkManager.currentPark.GetParkEntitiesByType(CardTypeEnum.Blueprint));

	        int coasterCount = coasterEntities.Count;
	        for (int i = 0; i < coasterCount; ++i)
	        {
	            ParkEntity entity = coasterEntities[i];
	            CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();

	            // Entities without a coaster brick are skipped entirely, and only entities with
	            // one cost a frame.
	            if (coasterBrick != null)
	            {
	                CheckCoasterProperty(AchievementGoalEnum.CoasterLength, coasterBrick.GetCoasterLength());

	                int statValue;
	                // Each stat is checked only when its getter returns true, using the entity's
	                // current level.
	                if (entity.Excitement(entity.Level, out statValue))
	                {
	                    CheckCoasterProperty(AchievementGoalEnum.CoasterExcitement, statValue);
	                }

	                if (entity.Intensity(entity.Level, out statValue))
	                {
	                    CheckCoasterProperty(AchievementGoalEnum.CoasterIntensity, statValue);
	                }

	                if (entity.Nausea(entity.Level, out statValue))
	                {
	                    CheckCoasterProperty(AchievementGoalEnum.CoasterNausea, statValue);
	                }
                    yield return null;
                }
	        }
	    }

	    /// <summary>
	    /// Checks a single coaster immediately; non-coasters return early. Unlike the scan, the
	    /// stats are still checked when there is no coaster brick.
	    /// </summary>
	    public void CheckCoasterAchievementsData(ParkEntity entity)
	    {
            if (!ParkEntityIdentityHelper.IsParkEntityCoaster(entity.parkEntityData))
	        {
	            return;
	        }

            CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();

	        if (coasterBrick != null)
	        {
	            CheckCoasterProperty(AchievementGoalEnum.CoasterLength, coasterBrick.GetCoasterLength());
	        }

	        int statValue;
	        if (entity.Excitement(entity.Level, out statValue))
	        {
	            CheckCoasterProperty(AchievementGoalEnum.CoasterExcitement, statValue);
	        }

	        if (entity.Intensity(entity.Level, out statValue))
	        {
	            CheckCoasterProperty(AchievementGoalEnum.CoasterIntensity, statValue);
	        }

	        if (entity.Nausea(entity.Level, out statValue))
	        {
	            CheckCoasterProperty(AchievementGoalEnum.CoasterNausea, statValue);
	        }
	    }

	    /// <summary>
		/// Checks a coaster property.
		/// </summary>
		private void CheckCoasterProperty(AchievementGoalEnum goal, int value)
		{
			// Completes every achievement for the goal whose threshold value the measurement meets
			// or exceeds. Example: a length of 450 against thresholds 300 and 600 completes only
			// the first.
			List<AchievementData> achievementsList = new List<AchievementData>();

			if (AchievementDatabase.AchievementsDataByGoal.TryGetValue(goal, out achievementsList))
			{
				int achievementListCount = achievementsList.Count;
				for (int i = 0; i < achievementListCount; ++i)
				{
					if (value >= achievementsList[i].value)
					{
						CompleteTriggerAchievement(achievementsList[i].assetName);
					}
				}
			}
		}
		#endregion

		#region UI CONTROL
		/// <summary>
		/// Checks the achievements to know if we need to display the check mark.
		/// If a achievement is Resolved, the check mark needs to be displayed.
		/// </summary>
		private void SetAchievementCheckMark()
		{
			// The count never exceeds one, because the loop stops at the first Resolved entry. The
			// flag is therefore true when any achievement is waiting to be claimed, and only
			// achievements listed in the database are checked.
			int numbCompletedAchievements = 0;
			for (int i = 0, n = AchievementDatabase.AchievementsDatabase.Count; i < n; i++)
			{
				AchievementProgress achievement = GetAchievementProgress (AchievementDatabase.AchievementsDatabase [i].assetName);

				if (achievement != null && achievement.State == AchievementState.Resolved)
				{
					numbCompletedAchievements++;
					break;
				}
			}

			// The bool is boxed to object so that it is sent as the event payload.
			EventSystem.Dispatch(AchievementEvents.AchievementCheckMark, (object)(numbCompletedAchievements > 0));
		}
		#endregion
	}
}
