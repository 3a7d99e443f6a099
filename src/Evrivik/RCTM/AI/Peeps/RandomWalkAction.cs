/*
 * Runs a peep's random walk through its Controller. Start picks the destination and subscribes
 * WalkEnded to the controller's end callback. WalkEnded records the distance, result and final
 * position, unsubscribes and calls End. End applies travel decay to the needs based on the number
 * of blocks walked, forces the peep to leave when it knows no entities, and for virtual peeps
 * moves the peep and uses up time without animating it.
 */
using System;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class RandomWalkAction : Evrivik.RCTM.Core.AI.Action
    {
        /// <summary>
        /// The distance walked in blocks, set from the walking result (10 distance units per block)
        /// and used by End to scale decay.
        /// </summary>
        public int blocks;
        protected Vector3 finalPosition;
        protected bool sendToNeighbour;

        public RandomWalkAction(IActionContext context, bool sendToNeighbour = false) : base(context)
        {
            this.sendToNeighbour = sendToNeighbour;
        }

        /// <summary>
        /// Resets blocks to 0, so a walk that ends without WalkingFinishedEventArgs applies no
        /// per-tile decay.
        /// </summary>
        public override void Start()
        {
            blocks = 0;
            Actor actor = (Actor)actionContext;
            // Virtual peeps skip the Show animation and the neighbour-block option and get a
            // destination chosen in virtual mode.
            if (actor.VirtualPeep)
            {
                actor.Controller.actionEndedCallback += WalkEnded;
                actor.Controller.SelectRandomDestination(true);

                base.Start();
                return;
            }
            
            AnimateEventArgs evArgs = new AnimateEventArgs();
            evArgs.type = AnimateEventArgs.AnimType.Show;
            actor.Animate(evArgs);

            // The handler is attached before the destination is chosen, so it is already in place
            // when the controller reports the end of the walk.
            actor.Controller.actionEndedCallback += WalkEnded;

            if (sendToNeighbour)
            {
                // The return value replaces the flag, so a failed neighbour search falls through
                // to a random destination in the current block.
                sendToNeighbour = actor.Controller.SendToNeighbourBlock();
            }
            //if there's only one block or we failed to find a neighbour
            if (!sendToNeighbour)
            {
                actor.Controller.SelectRandomDestination(false);
            }
            
            base.Start();
        }

        public override void End()
        {
            Actor actor = (Actor)actionContext;

            PeepTravelOvertimeDecayData decay = SimulationParameters.GetPeepTravelOvertimeDecayData();

            // Each need's decay is capped at its own tile limit; for example, with 12 blocks and
            // maxFunPerTileDecay 5, fun decays by 5 times funPerTileDecay.
            int maxblockfun = Math.Min(decay.maxFunPerTileDecay, blocks);
            int maxblockhygiene = Math.Min(decay.maxHygienePerTileDecay, blocks);
            int maxblockfood = Math.Min(decay.maxFoodPerTileDecay, blocks);

            actor.PeepNeeds.AddValuesToNeeds(maxblockfun * decay.funPerTileDecay,
                                             maxblockhygiene * decay.hygienePerTileDecay + InfluenceSystem.Instance.GetHygienePenaltyFromJanitorCoverage(),
                                             maxblockfood * decay.foodPerTileDecay);

            if (actor.Awareness.GetTotalParkEntitiesAmount() < 1)
            {
                // A peep left with no known park entities is flagged to leave.
                actor.ForceLeavePark = true;
            }

            if (actor.VirtualPeep)
            {
                int speed = SimulationParameters.GetPeepWalkingSpeed();

                actor.ActorPosition = (Evrivik.RCTM.Core.AI.Math.Vector3)finalPosition;

                // The expressions are integer arithmetic up to the division by 3600f; for example,
                // 7 blocks at speed 4 give 70 / 4 = 17, then 17 / 3600.
                actor.TimeAliveLeft -= blocks * 10 / speed / 3600f;
                actor.VirtualElapsedTime = blocks * 10 / speed;
            }
            base.End();
        }

        protected void WalkEnded(EventArgs args)
        {
            // Any other argument type marks the walk as failed and keeps blocks at 0 and
            // finalPosition at its default.
            WalkingFinishedEventArgs walkFinishedArgs = args as WalkingFinishedEventArgs;
            if (walkFinishedArgs != null)
            {
                // Integer division drops any partial block; for example, a distance of 47 gives 4
                // blocks.
                blocks = walkFinishedArgs.Distance / 10;
                result = walkFinishedArgs.Result;
                finalPosition = walkFinishedArgs.FinalPosition;
            }
            else 
            { 
                result = false;
            }
            Actor actor = (Actor)actionContext; 
            // The handler unsubscribes before End runs, so a later callback from the controller
            // does not end this action again.
            actor.Controller.actionEndedCallback -= WalkEnded;
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
