/*
 * Walks an actor to a world block and applies the travel cost to its needs when the walk ends.
 * Start subscribes WalkEnded to the actor's controller and asks the controller to go to the
 * destination, showing the peep first unless it is virtual. WalkEnded records the distance, result
 * and final position, unsubscribes and calls End.
 */
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Assets.Scripts.AI.Peeps.Events;

namespace Evrivik.RCTM.AI.Peeps
{
	public class WalkToDestinationAction : Evrivik.RCTM.Core.AI.Action
	{
		protected WorldBlock destination;
		public int blocksWalked;
		protected Vector3 finalPosition;
		protected bool isWalkingToEntrance;

		public WalkToDestinationAction(IActionContext context, WorldBlock destination, bool isWalkingToEntrance=false)
			: base(context)
		{
			this.destination = destination;
			this.isWalkingToEntrance = isWalkingToEntrance;
		}
		
		/**
         * Moves the character to the given destination
         */
		public override void Start()
        {
			// Reset on each start so every walk counts its blocks from zero.
			blocksWalked = 0;
			
			Actor actor = actionContext as Actor;
			
			if(actor.VirtualPeep)
			{
				((Actor)actionContext).Controller.actionEndedCallback += new AIControllerActionFinished(WalkEnded);
				((Actor)actionContext).Controller.GoToDestination(destination, actor.DestinationEntity, true);
				base.Start();
			}
			else
			{
				AnimateEventArgs anim = new AnimateEventArgs();
				anim.type = AnimateEventArgs.AnimType.Show;

				actor.Animate(anim);
				
				((Actor)actionContext).Controller.actionEndedCallback += new AIControllerActionFinished(WalkEnded);
				((Actor)actionContext).Controller.GoToDestination(destination, actor.DestinationEntity, false, isWalkingToEntrance);
				base.Start();
			}
		}
		
		public override void End()
        {
			Actor actor = actionContext as Actor;

			PeepTravelOvertimeDecayData decay = SimulationParameters.GetPeepTravelOvertimeDecayData();

			// Each need decays per block walked, capped at its own maximum: with 12 blocks and a
			// fun cap of 8, fun falls by 8 times funPerTileDecay.
			int thisTileFun = System.Math.Min(decay.maxFunPerTileDecay, blocksWalked);
			int thisTileHygiene = System.Math.Min(decay.maxHygienePerTileDecay, blocksWalked);
			int thisTileFoodDecay = System.Math.Min(decay.maxFoodPerTileDecay, blocksWalked);

			//Update PSI
			actor.PeepNeeds.AddValuesToNeeds(thisTileFun * decay.funPerTileDecay,
			                                 thisTileHygiene * decay.hygienePerTileDecay + Evrivik.RCTM.Influence.InfluenceSystem.Instance.GetHygienePenaltyFromJanitorCoverage(),
			                                 thisTileFoodDecay * decay.foodPerTileDecay);

			// A failed walk when the actor knows at most one park entity makes the actor leave the
			// park.
			if(!result && actor.Awareness.GetTotalParkEntitiesAmount() <= 1)
			{
				actor.ForceLeavePark = true;
			}

			if(actor.VirtualPeep)
			{
				int speed = SimulationParameters.GetPeepWalkingSpeed();

				actor.ActorPosition = finalPosition;
				// Travel time uses integer seconds: 4 blocks at speed 3 gives 40/3 = 13 seconds,
				// charged as 13/3600 hours of remaining life.
				actor.TimeAliveLeft -= (blocksWalked * 10/speed) / 3600f;
				actor.VirtualElapsedTime = blocksWalked * 10/speed;
			}

			base.End();
		}
		
		protected void WalkEnded(System.EventArgs args)
		{
			WalkingFinishedEventArgs walkingFinished = args as WalkingFinishedEventArgs;
			
			if (walkingFinished != null)
			{
				// Distance is divided by 10 with integer division to get blocks, so 47 becomes 4.
				blocksWalked = walkingFinished.Distance/10;
				result = walkingFinished.Result;
				finalPosition = walkingFinished.FinalPosition;
			}
			else
			{
				// Without walking details the walk counts as failed, and blocksWalked and
				// finalPosition keep their previous values.
				result = false;
			}

			((Actor)actionContext).Controller.actionEndedCallback -= new AIControllerActionFinished(WalkEnded);
			End();
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
