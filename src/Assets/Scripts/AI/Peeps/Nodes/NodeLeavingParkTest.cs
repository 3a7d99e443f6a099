/*
 * Behavior tree leaf that decides whether a peep leaves the park. The peep leaves when Fun,
 * Hygiene or Satiety is at or below the gauge threshold, its remaining time has run out, or
 * ForceLeavePark is set. In that case it drops its destination entity, is sent walking to the
 * entrance, gets the Exit state and flag, may voice a leaving thought, and the node reports
 * Success. Otherwise the node reports FAILED and changes nothing.
 */
using Assets.Scripts.AI.Peeps.Events;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeLeavingParkTest : BehaviorTreeLeafNode
    {
        public NodeLeavingParkTest()
        {
        }
        

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext peepContext = context as PeepBehaviorContext;
            Actor actor = peepContext.actor;

            // The three needs share one threshold, taken from SimulationParameters with these
            // fixed arguments.
            float threshold = SimulationParameters.GetPeepNeedGaugeValue(0, false);
            if (actor.PeepNeeds.Fun <= threshold ||
                actor.PeepNeeds.Hygiene <= threshold ||
                actor.PeepNeeds.Satiety <= threshold ||
                actor.TimeAliveLeft <= 0 ||
                actor.ForceLeavePark)
            {
                Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType thought = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None;
                WorldBlock entrance = peepContext.awarenessComponent.GetEntrancePosition();
                actor.DestinationEntity = null;
                // The true flag tells the walk action that the target is the entrance, matching
                // the isWalkingToEntrance path in AIController.
                actor.CurrentAction = new WalkToDestinationAction(actor, entrance, true);
                peepContext.State = PeepBehaviorContext.BehaviorState.Exit;
                actor.Exit = true;
                Actor.PeepSatisfactionState satisfaction = actor.GetStatisfactionState();
                // The cause is chosen in priority order: timeout with a satisfaction suffix, then
                // the forced leave, then low Fun, Hygiene and Satiety. The need cases compare
                // against Need.Min_Need_Value instead of the threshold. A need below the threshold
                // but above that minimum keeps the cause "TimeOut" and sets no thought.
                string cause = "TimeOut";
                if (actor.TimeAliveLeft <= 0)
                {
                    switch (satisfaction)
                    {
                        case Actor.PeepSatisfactionState.Euphoric:
                            cause += "-Euphoric";
                            break;
                        case Actor.PeepSatisfactionState.VeryHappy:
                            cause += "-VeryHappy";
                            break;
                        case Actor.PeepSatisfactionState.Neutral:
                            cause += "-Neutral";
                            break;
                        case Actor.PeepSatisfactionState.PissedOff:
                            cause += "-PissedOff";
                            break;
                        case Actor.PeepSatisfactionState.SlightlyHappy:
                            cause += "-SlightlyHappy";
                            break;
                        case Actor.PeepSatisfactionState.Unhappy:
                            cause += "-Unhappy";
                            break;
                    }
                    // A timed-out peep's thought depends on its satisfaction state rather than on
                    // which need is low.
                    thought = PeepsThoughtsDisplayManager.Instance.GetLeavingThought(satisfaction);
                }
                else if (actor.ForceLeavePark)
                {
                    cause = "Not reachable rides";
                }
                else if (actor.PeepNeeds.Fun <= Need.Min_Need_Value)
                {
                    thought = PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun;
                    cause = "Low Fun";
                }
                else if (actor.PeepNeeds.Hygiene <= Need.Min_Need_Value)
                {
                    thought = PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene;
                    cause = "Low Hygiene";
                }
                else if (actor.PeepNeeds.Satiety <= Need.Min_Need_Value)
                {
                    thought = PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood;
                    cause = "Low Satiety";
                }

                // No thought is expressed for a forced leave, or when no branch above picked one.
                if (thought != Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                {
                    PeepThoughtEventArgs args = new PeepThoughtEventArgs();
                    args.type = thought;
                    actor.ExpressIdea(args);
                }

                Status = BehaviorTreeStatus.Success;
            }

            else
            {
                Status = BehaviorTreeStatus.FAILED;
            }
        }
    }
}
