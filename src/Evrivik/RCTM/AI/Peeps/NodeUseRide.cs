using Assets.Scripts.AI.Peeps.Events;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    /// <summary>
    /// Leaf that either uses the destination once the peep is ready, or handles the tick after use.
    /// In any other state it fails, so the root selector tries its next child.
    /// </summary>
    public class NodeUseRide : BehaviorTreeLeafNode
    {
        public NodeUseRide()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = (PeepBehaviorContext) context;
            Actor actor = peepContext.actor;

            if (peepContext.State == PeepBehaviorContext.BehaviorState.Ready_To_Use_Entity)
            {
                // If this is a ride, check price

                int price = 0;
                // Only entities with a non-zero default price count. It is the price difference,
                // not the full price, that is compared with the peep's price tolerance.
                CollectableBrick collectableBrick = actor.DestinationEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null && collectableBrick.GetDefaultPrice() != 0)
                {
                    price = collectableBrick.GetPriceDifference();
                }

                // Check if broken
                bool broken = false;
                BreakableBrick breakableBrick = actor.DestinationEntity.construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null)
                {
                    broken = breakableBrick.IsBroken;
                }

                // Check if full
                bool full = false;
                BasicBrick brick = actor.DestinationEntity.construction.GetBrick<BasicBrick>();

                if (brick != null)
                {
                    full = brick.IsFull(actor.VirtualPeep);
                }

                //Check if connected to the same block the actor is currently in
                WorldBlock currentBlock = peepContext.awarenessComponent.GetCurrentBlock();
                // Virtual peeps are checked against the entity's entrance link, visible peeps
                // against their current block.
                bool connected = actor.VirtualPeep
                    ? actor.DestinationEntity.ConnectedToEntrance
                    : currentBlock.IsConnectedToParkEntity(actor.DestinationEntity);
                
                // The order of the branches below decides which single thought is expressed when
                // several reasons apply.
                if (!connected || full || broken || !actor.DestinationEntity.IsOpen ||
                    actor.Profile.priceTolerance < price) // Cannot use it
                {
                    //End of the day
                    bool endOfTheDay = false;

                    PeepThoughtEventArgs.ThoughtType thought = PeepThoughtEventArgs.ThoughtType.None;

                    if (!connected)
                    {
                        thought = PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected;
                        //Is this entity the last one known to the peep? end day then
                        if (actor.Awareness.GetTotalParkEntitiesAmount() == 1)
                        {
                            endOfTheDay = true;
                        }
                    }
                    else if (full)
                    {
                        thought = PeepThoughtEventArgs.ThoughtType.CannotRideFullRide;
                        //Is this entity the last one known to the peep? end day then
                        if (actor.Awareness.GetTotalParkEntitiesAmount() == 1)
                        {
                            endOfTheDay = true;
                        }
                    }
                    else if (broken)
                    {
                        thought = PeepThoughtEventArgs.ThoughtType.CannotRideBroken;
                                //Is this entity the last one known to the peep? end day then
                            if (actor.Awareness.GetTotalParkEntitiesAmount() == 1)
                            {
                                endOfTheDay = true;
                            }
                        }
                    else if (!actor.DestinationEntity.IsOpen)
                    {
                        //Is this entity the last one known to the peep? end day then
                            if (actor.Awareness.GetTotalParkEntitiesAmount() == 1)
                            {
                                endOfTheDay = true;
                            }
                        }
                    else
                    {
                        thought = PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive;
                            //Is this entity the last one known to the peep? end day then
                            if (actor.Awareness.GetTotalParkEntitiesAmount() == 1)
                            {
                                endOfTheDay = true;
                            }
                        }

                    /*
                     * Apply overtime decay when
                     * 1) peep decides to leave the park
                     * 2) peep can't use a ride
                     */
                    PeepActivityOvertimeDecayData overtimeDecay = SimulationParameters.GetPeepActivityOvertimeDecayData();
                    // Decay is applied for every refusal reason and before the status is chosen.
                    actor.PeepNeeds.AddValuesToNeeds(overtimeDecay.funPerActivityDecay,
                                                     overtimeDecay.hygienePerActivityDecay,
                                                     overtimeDecay.foodPerActivityDecay);

                    if (endOfTheDay)
                    {
                        // RUNNING keeps the tree on this walk rather than searching again when
                        // nothing else is known.
                        actor.CurrentAction = new RandomWalkAction(actor, false);
                        Status = BehaviorTreeStatus.RUNNING;
                    }
                    else
                    {
                        // FAILED lets the root selector move on to its next child.
                        Status = BehaviorTreeStatus.FAILED;
                    }
                    //Add idea to let the peep say what it is thinking
                        if (thought != PeepThoughtEventArgs.ThoughtType.None)
                    {
                        PeepThoughtEventArgs evArgs = new PeepThoughtEventArgs();
                        evArgs.type = thought;
                        evArgs.parkEntityThoughtAbout = actor.DestinationEntity;
                        actor.ExpressIdea(evArgs);
                    }
                    // State is reset after every refusal, so the next tick starts a fresh search.
                    peepContext.State = PeepBehaviorContext.BehaviorState.None;
                }
                else // Can use it
                {
                    if (brick != null)
                    {
                        // The peep and its virtual instance count are registered before the action
                        // starts, so later fullness checks include them.
                        brick.AddPeepToEntity(actor.VirtualPeep, actor.AmountOfVirtualInstances);
                    }

                    // Use the action
                    actor.CurrentAction = new UseRideAction(actor);
                    Status = BehaviorTreeStatus.RUNNING;

                    // The next tick takes the Just_Used_Entity branch.
                    peepContext.State = PeepBehaviorContext.BehaviorState.Just_Used_Entity;
                }
            }
            else if (peepContext.State == PeepBehaviorContext.BehaviorState.Just_Used_Entity) // To ensure peeps don't get critical conditions from the rides
            {
                //random walk after ride animation
                if (!actor.VirtualPeep)
                {
                    // Only visible peeps random-walk after use. Status is not set in this branch,
                    // so it keeps its previous value.
                    actor.CurrentAction = new RandomWalkAction(actor, true);
                }
                peepContext.State = PeepBehaviorContext.BehaviorState.None;
                return;
            }
            // I didn't need to go anywhere
            else
            {
                // Any other state means no destination was reached, so the selector tries its next
                // child.
                Status = BehaviorTreeStatus.FAILED;
                peepContext.State = PeepBehaviorContext.BehaviorState.None;
            }
        }
    }
}
