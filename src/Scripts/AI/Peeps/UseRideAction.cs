/*
 * Has an actor use the park entity it is headed for, then credits the visit to the actor's needs
 * and picks a thought to express. For a virtual peep, Start finishes at once and charges a fixed
 * time against its remaining life. For a visible peep, Start hides it and waits for the actor's
 * action event, which calls finishUsing. finishUsing frees the peep's place in the entity and
 * calls End. End works out the fun, hygiene and food changes by entity card type and chooses one
 * thought by priority. Virtual peeps also feed their results into the entity's satisfaction
 * statistics and never express thoughts.
 */
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Assets.Scripts.AI.Peeps.Events;

namespace Evrivik.RCTM.AI.Peeps
{
	public class UseRideAction : Evrivik.RCTM.Core.AI.Action
	{
		/// <summary>
		/// Set true in both branches of Start; End applies the needs and the thought only when it
		/// is true.
		/// </summary>
		protected bool success;

		
		public UseRideAction(IActionContext context)
        : base(context)
        {
        }

		public override void Start()
        {
			Actor actor = actionContext as Actor;
			
			if(actor.VirtualPeep)
			{
				float timeInSeconds = SimulationParameters.GetTimeInEntityInSeconds(actor.VirtualPeep);
				
				// Time is charged in hours: 1800 seconds in the entity removes 0.5 from
				// TimeAliveLeft.
				actor.TimeAliveLeft -= timeInSeconds / 3600f;
				actor.VirtualElapsedTime = timeInSeconds;
				
				success = true;
				
				// base.Start runs before finishUsing, so the action has started before End is
				// reached within this same call.
				base.Start();
				
				finishUsing(null);
			}
			else
			{
				success = true;

				AnimateEventArgs anim = new AnimateEventArgs();
				anim.type = AnimateEventArgs.AnimType.Hide;

				actor.Animate(anim);

				// The visible peep stays hidden and marked as using the ride until the actor
				// raises actionEvent, which runs finishUsing.
				actor.actionEvent += new ActionEvent(finishUsing);
				actor.UsingRide = true;
				base.Start();
			}
		}

		public override void End()
        {
			//We calc the new Needs with the Brick of the visited entity
			float funToAdd = 0;

			float hygieneToAdd = 0;

			float foodToAdd = 0;

			Actor actor = actionContext as Actor;

			//Decay attributes
			PeepActivityOvertimeDecayData decay = SimulationParameters.GetPeepActivityOvertimeDecayData();

			if(success)
			{
				PeepsThoughtsDisplayManager thoughtManager = PeepsThoughtsDisplayManager.Instance;
				PeepThoughtEventArgs.ThoughtType thoughtType = PeepThoughtEventArgs.ThoughtType.None;
				ParkEntity thoughtEntity = null;

				//First time found bonus
				int firstToFindBonusValue = (actor.visitedEntitiesId.Find(id => string.Compare(id, actor.DestinationEntity.parkEntityData.identificationName) == 0) != null) ?
					0 : SimulationParameters.GetFirstTimeBonusValue();

				// The bonus is nonzero only when the destination's identification name is not yet
				// in visitedEntitiesId. The name is recorded only then, so a later visit gets 0.
				// If the configured bonus is itself 0, the name is never recorded.
				if (firstToFindBonusValue != 0)
				{
					actor.visitedEntitiesId.Add(actor.DestinationEntity.parkEntityData.identificationName);
				}

				//Bonus Price
				SimulationParameters.RidePriceRatioBonusInfo priceRatioBonus = null;

				// Without a collectable brick, or when the lookup returns nothing, the price
				// multiplier stays at 1 and fun is left unscaled.
				if (actor.DestinationEntity.construction.GetBrick<CollectableBrick>() != null)
				{
				     priceRatioBonus = SimulationParameters.GetRidePriceBonus(actor.DestinationEntity.construction.GetBrick<CollectableBrick>().GetPriceDifference());
				}

				float priceRatioBonusValue = 1f;

				if (priceRatioBonus == null)
				{ 
					DebugLogger.Instance.Log(actor, DebugLogger.DebugMsgType.GeneralMsg, "Error: could not find ride price bonus information, check the database!");	
				}
				else
				{
					priceRatioBonusValue = priceRatioBonus.ridePriceBonus.priceRatioBonus;
				}

				//Bonus Preference
				switch (actor.DestinationEntity.parkEntityData.cardType)
				{
				// Card types with no case here change no needs at all, not even the per-activity
				// decay.
				case CardTypeEnum.Blueprint:
				case CardTypeEnum.BYO:
				case CardTypeEnum.FlatRide:
					{
						int coolness = 0;
						int intensity = 0;
						int nausea = 0;

						// Fun is gained only when both excitement and intensity are available for
						// the entity's level. Example: coolness 20, intensity bonus 5, price
						// multiplier 1.5, first-visit bonus 10, and deco value 2 with a deco bonus
						// of 3 give (20+5)*1.5+10+2*3 = 53.5.
						if (actor.DestinationEntity.Excitement(actor.DestinationEntity.Level, out coolness) && actor.DestinationEntity.Intensity(actor.DestinationEntity.Level, out intensity))
						{
							int ipBonusValue = SimulationParameters.GetIPrefBonusValue(intensity, actor.Profile.peepCategory.ridePreference);

							int decoVal = 0;

							//Decoration Bonus
							if (actor.DestinationEntity.construction.GetBrick<DecoratedBrick>() != null)
							{
								decoVal = actor.DestinationEntity.construction.GetBrick<DecoratedBrick>().DecoValue;
							}

							funToAdd = (coolness + ipBonusValue) * priceRatioBonusValue + firstToFindBonusValue + decoVal * SimulationParameters.GetDecoBonusValue();

							// A positive intensity-preference bonus means the ride suits the
							// peep's ride preference, which gives the favourite-ride thought.
							if(ipBonusValue > 0)
							{
								thoughtType = PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback;
								thoughtEntity = actor.DestinationEntity;
							}
						}

						// Checked after the favourite-ride thought, so nearby garbage overrides
						// that thought for visible peeps.
						if(!actor.VirtualPeep && actor.Awareness.GetCurrentBlock().HasGarbageNearby())
						{
							thoughtType = thoughtManager.GetJanitorDirtyTriggerThought();
							thoughtEntity = actor.DestinationEntity;
						}

						if(actor.DestinationEntity.Nausea(actor.DestinationEntity.Level, out nausea))
						{
							// Hygiene falls with nausea, scaled by a factor looked up for that
							// nausea value. It is added together with the per-activity hygiene
							// decay, while food gets only its decay.
							hygieneToAdd = -nausea * SimulationParameters.GetHygieneBonusValue(nausea);
						}

						actor.PeepNeeds.AddValuesToNeeds(funToAdd, hygieneToAdd + decay.hygienePerActivityDecay, decay.foodPerActivityDecay);
						
						//Virtual stats gathering
						if(actor.VirtualPeep)
						{
							BasicBrick basicRide = actor.DestinationEntity.construction.GetBrick<BasicBrick>();
							
							if(basicRide != null)
							{
								basicRide.AccumulateSatisfactionStat(funToAdd);
							}
						}
					}
					break;
				case CardTypeEnum.Shop:
					{
						int fun = 0;
						
						if ((actor.DestinationEntity.parkEntityData is ShopData) && (actor.DestinationEntity.parkEntityData as ShopData).Fun(actor.DestinationEntity.Level, out fun))
						{
							// Shops scale fun by the price multiplier and add the first-visit
							// bonus, but get no preference or decoration bonus.
							funToAdd = fun * priceRatioBonusValue + firstToFindBonusValue;
						}

						actor.PeepNeeds.AddValuesToNeeds(funToAdd, decay.hygienePerActivityDecay, decay.foodPerActivityDecay);
						
						//Virtual stats gathering
						if(actor.VirtualPeep)
						{
							BasicBrick basicShop = actor.DestinationEntity.construction.GetBrick<BasicBrick>();
							
							if(basicShop != null)
							{
								basicShop.AccumulateSatisfactionStat(funToAdd);
							}
						}
					}
					break;
				case CardTypeEnum.Resto:
					{
						int food = 0;
						int hygiene = 0;
						
						if ((actor.DestinationEntity.parkEntityData is RestoData) && (actor.DestinationEntity.parkEntityData as RestoData).Food(actor.DestinationEntity.Level, out food))
						{
							int foodBonusValue = 0;

							// A matching food type adds the preference bonus and leads to the
							// favourite-food thought. Example: food 30 with a bonus of 10 adds 40
							// to satiety.
							if ((actor.DestinationEntity.parkEntityData is RestoData) && actor.Profile.foodPreference == (actor.DestinationEntity.parkEntityData as RestoData).foodType)
							{
								foodBonusValue = SimulationParameters.GetFoodPreferenceBonusValue();
							}

							foodToAdd = food + foodBonusValue;

							if(foodBonusValue > 0)
							{
								thoughtType = PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback;
								thoughtEntity = actor.DestinationEntity;
							}
						}
						
						if ((actor.DestinationEntity.parkEntityData is RestoData) && (actor.DestinationEntity.parkEntityData as RestoData).Hygiene(actor.DestinationEntity.Level, out hygiene))
						{
							hygieneToAdd = -hygiene;
						}
						
						// A meal fills food and costs fun and hygiene decay, and the restaurant's
						// hygiene value is subtracted as well.
						actor.PeepNeeds.AddValuesToNeeds(decay.funPerActivityDecay, hygieneToAdd + decay.hygienePerActivityDecay, foodToAdd);
						
						//Virtual stats gathering
						if(actor.VirtualPeep)
						{
							BasicBrick basicResto = actor.DestinationEntity.construction.GetBrick<BasicBrick>();
							
							if(basicResto != null)
							{
								basicResto.AccumulateSatisfactionStat(foodToAdd);
							}
						}
					}
					break;
				case CardTypeEnum.Utilities:
					//Utilities
					if (actor.DestinationEntity.parkEntityData is BathroomData)
					{
						hygieneToAdd = 100;
					}

					actor.PeepNeeds.AddValuesToNeeds(decay.funPerActivityDecay, hygieneToAdd, decay.foodPerActivityDecay);
					break;
				}

				// Check specific thought type to output
				if(actor.VirtualPeep)
				{
					// Virtual peeps never show a thought, whatever the switch chose.
					thoughtType = PeepThoughtEventArgs.ThoughtType.None;;
				}
				else if(thoughtType == PeepThoughtEventArgs.ThoughtType.None)
				{
					// When the visit itself gave no thought, the order of preference is a
					// best-price deal, then noticed decoration, then the once-per-actor mid-life
					// mood thought. After those come need, info booth, mechanic and janitor
					// coverage thoughts, each tried only while nothing has been chosen.
					if(priceRatioBonus != null && priceRatioBonus.status == SimulationParameters.GetBestEntrancePriceBonusEnumValue())
					{
						thoughtType = PeepThoughtEventArgs.ThoughtType.FoundGoodDeal;
						thoughtEntity = actor.DestinationEntity;
					}
					else if(thoughtManager.ShouldNoticeDecoration(actor.DestinationEntity))
					{
						thoughtType = PeepThoughtEventArgs.ThoughtType.DecorationFeedback;
						thoughtEntity = actor.DestinationEntity;
					}
					else if(!actor.MidLifeMoodThoughtHandled && thoughtManager.ShouldPeepDisplayMidLifeMoodThought(actor.visitedEntitiesId.Count))
					{
						// Set before the mood is read, so the mid-life thought is offered only
						// once per actor. Mood thoughts carry no entity.
						actor.MidLifeMoodThoughtHandled = true;
						thoughtType = thoughtManager.GetMoodThought(actor.GetStatisfactionState());
					}

					if(thoughtType == PeepThoughtEventArgs.ThoughtType.None)
					{
						thoughtType = thoughtManager.GetCriticalConditionThought(actor.PeepNeeds.Fun, actor.PeepNeeds.Satiety, actor.PeepNeeds.Hygiene);
					}

					if(thoughtType == PeepThoughtEventArgs.ThoughtType.None)
					{
						thoughtType = thoughtManager.GetInfoBoothCoverageThought();
					}

					if(thoughtType == PeepThoughtEventArgs.ThoughtType.None)
					{
						thoughtType = thoughtManager.GetMechanicBoothCoverage();
					}

					if(thoughtType == PeepThoughtEventArgs.ThoughtType.None)
					{
						thoughtType = thoughtManager.GetJanitorBoothCoverage();
					}
				}

				// Thought about Ride/Resto/Shop
				if(thoughtType != PeepThoughtEventArgs.ThoughtType.None)
				{
					PeepThoughtEventArgs thought = new PeepThoughtEventArgs();
					thought.type = thoughtType;
					thought.parkEntityThoughtAbout = thoughtEntity;
					actor.ExpressIdea(thought);
				}
			}

			// base.End runs even when success is false, so the action always completes.
			base.End();
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected void finishUsing(System.EventArgs args)
		{
			Actor actor = actionContext as Actor;
			
			// The peep's place in the entity is released through its basic brick, passing whether
			// it was virtual and a count of 1.
			BasicBrick basicRide = actor.DestinationEntity.construction.GetBrick<BasicBrick>();
			
			if(basicRide != null)
			{
				basicRide.RemovePeepFromEntity(actor.VirtualPeep, 1);
			}

			// Unsubscribing before End keeps a later action event from finishing this action a
			// second time.
			actor.actionEvent -= new ActionEvent(finishUsing);
			actor.UsingRide = false;
			End();
		}
	}
}
