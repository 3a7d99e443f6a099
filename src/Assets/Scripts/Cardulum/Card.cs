/*
 * Models one owned card: the card's definition data plus how many copies are held and the current
 * level (1 unless loaded otherwise). UpgradeCard checks the level cap, IsUpgradable and the
 * wallet. On success it spends currency and copies, grants XP, raises the level, saves the
 * inventory, refreshes coaster stats in the current park, and dispatches upgrade, park-changed and
 * mission events. Each failure opens a localized error view unless one is already shown. The other
 * queries check the card against the inventory and the current park to decide how it is flagged.
 */
using System.Collections.Generic;

using UnityEngine;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.Data;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;

using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Cardulum
{	
	public class Card
	{
		public BaseCardData entityData;
		
		private string identificationName;
		private int level = 1;
		public int amount;
		
		public Card(BaseCardData entityData, int amount)
		{
			this.entityData = entityData;
			this.identificationName = this.entityData.identificationName;
			this.amount = amount;
		}
		
		/// <summary>
		/// Builds a card from saved values: the definition is looked up from CardDatabase by id
		/// instead of being passed in.
		/// </summary>
		public Card(string id, int amount, int level)
		{
			this.identificationName = id;
			this.entityData = CardDatabase.GetCardByIdentificationName(identificationName);
			this.amount = amount;
			this.level = level;
		}
		
		public int Level
		{
			get { return level; }
			set { level = value; }
		}
		
		/// <summary>
		/// Returns true only on a full upgrade. Example: level 2 of 5, amount 5, merge amount 4
		/// gives amount 1 and level 3 after the call.
		/// </summary>
		public bool UpgradeCard()
		{
			if (Level < entityData.GetLevelAmount())
			{
				if (IsUpgradable())
				{
					int upgradeCost = entityData.GetCostToMerge();
					// The second argument is true whenever the shop view is not active.
					if (Wallet.Instance.HasEnoughSoftCurrency(upgradeCost, !ViewManager.Instance.IsActiveView((int)ViewID.ShopView)))
					{
						Wallet.Instance.ConsumeSoftCurrency(upgradeCost);
						amount -= entityData.GetAmountToMerge();
						
						Account.Instance.AddXP(entityData.GetXpGiven());
						
						// Level is raised before SaveCardInventory so the saved inventory holds
						// the new level.
						Level++;
						
						CardInventory.Instance.SaveCardInventory();
						
						// Only coaster parts and stations lead to a stat refresh; other card types
						// skip straight to the events.
						if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
						{
							CoasterTypeEnum coasterType = CoasterTypeEnum.None;
							if (entityData is BaseCoasterPartData)
								coasterType = (entityData as BaseCoasterPartData).coasterType;
							else if (entityData is CoasterStationData )
								coasterType = (entityData as CoasterStationData).coasterType;
							
							if (coasterType != CoasterTypeEnum.None)
							{
								bool combined = BaseCoasterPartData.IsABaseCoasterPart(entityData);
								if (combined)
								{
									// Base coaster parts first recompute the stats for their whole
									// coaster type; each park coaster of that type is then
									// refreshed below.
									BaseCoasterData.ComputeAllCoasterStats(coasterType);
								}
								
								List<ParkEntity> parkEntities = ParkManager.currentPark.GetAllBYOCoasters();
								int size = parkEntities.Count;
								
								for (int i = 0; i < size; ++i)
								{
									if (parkEntities[i].construction.GetBrick<CoasterBrick>().baseCoasterData.coasterType == coasterType)
									{
										// Modifier parts and special inserts refresh only bonus
										// stats; base parts reset total stats.
										if (BaseCoasterPartData.IsACoasterModifierPart(entityData) || entityData is CoasterSpecialInsertData)
										{
											parkEntities[i].construction.GetBrick<CoasterBrick>().UpdateBonusStats();
										}
										else if (combined)
										{
											parkEntities[i].construction.GetBrick<CoasterBrick>().SetTotalStats();
										}
									}
								}
								
								AchievementManager.Instance.CheckCoasterAchievementsData();
							}
						}
						
						CardUpgradedEventCommandStruct cardInfo = new CardUpgradedEventCommandStruct();
						cardInfo.cardData = this;
						cardInfo.upgradeCost = upgradeCost;
						
						EventSystem.Dispatch(ParkEditorEvent.CardUpgraded, cardInfo);
						EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
						
						entityData.DispatchMissionEvent(MissionActionEnum.Upgrade, 1);
						
						return true;
					}
					
					else
					{	
						// Add error popup
						if (ViewManager.Instance.IsActiveView((int)ViewID.ShopView) && !ViewManager.Instance.IsActiveView((int)ViewID.ERROR))
						{
							ViewManager.Instance.AddView((int)ViewID.ERROR, Localization.Instance.GetLocalizedString("card__upgrade__error__not_enough_money"));
						}
					}
						
				}
				
				else
				{	
					// Add error popup
					if (!ViewManager.Instance.IsActiveView((int)ViewID.ERROR))
					{
						ViewManager.Instance.AddView((int)ViewID.ERROR, Localization.Instance.GetLocalizedString("card__upgrade__error__not_enough_cards"));
					}
				}
			}
			
			else
			{
				// Add error popup
				if (!ViewManager.Instance.IsActiveView((int)ViewID.ERROR))
				{
					ViewManager.Instance.AddView((int)ViewID.ERROR, Localization.Instance.GetLocalizedString("card__upgrade__error__no_upgrade_available"));
				}
			}
			
			return false;
		}
		
		public bool IsMaxLevel()
		{
			return Level >= entityData.GetLevelAmount();
		}
		
		/// <summary>
		/// Needs a levelled card below max level with at least the merge amount in hand. A merge
		/// amount of 0 or less blocks upgrading.
		/// </summary>
		public bool IsUpgradable()
		{	
			if (entityData.HasLevel() &&
				!IsMaxLevel() &&
				amount > 0 &&
				entityData.GetAmountToMerge() > 0 &&
				amount >= entityData.GetAmountToMerge())
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// A card whose unlocking achievement is not at its last tier is never new. Otherwise it is
		/// new only if it is not placed, not a color card, not a coaster part or station, and not
		/// an incomplete coaster.
		/// </summary>
		public bool IsNewCard()
		{
			if (entityData.achievementUnlock != null && entityData.achievementUnlock != string.Empty)
			{
				if (!AchievementDatabase.IsLastTier(entityData.achievementUnlock))
				{
					return false;
				}
			}

			return (!IsCardPlaced() && 
					entityData.cardType != CardTypeEnum.Color &&
					!(entityData is BaseCoasterPartData) &&
					!(entityData is CoasterStationData) &&
					!(entityData is BaseCoasterData && 
						(entityData as BaseCoasterData).IsCoasterIncompleted())
					);
		}
		
		/// <summary>
		/// True when the card is not placed and either no inventory card has this id, or that card
		/// has the same amount and is still level 1.
		/// </summary>
		public bool IsJustReceived()
		{
			Card ownedCard = CardInventory.Instance.GetOwnedCardById(entityData.identificationName);
			
			return !IsCardPlaced() &&
					(ownedCard == null ||
						(ownedCard.amount == this.amount &&
							!(ownedCard.Level > 1)
						)
					);
		}
		
		/// <summary>
		/// Returns false when there is no current park.
		/// </summary>
		public bool IsCardPlaced()
		{
			if (ParkManager.currentPark)
			{
				List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesById(entityData.identificationName);
				
				if (parkEntities.Count > 0)
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Payload sent with the CardUpgraded event, carrying the card and the currency spent.
		/// </summary>
		public struct CardUpgradedEventCommandStruct
		{
			public Card cardData;
			public int upgradeCost;
		}
	}
}
