/*
 * Shared state for one peep's behavior tree. State carries the hand-off between passes:
 * NodeWalkToDestination sets Ready_To_Use_Entity, and NodeUseRide moves it to Just_Used_Entity and
 * then to None.
 */
using CarbonCore.Unity.Utils.Logic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepBehaviorContext : BehaviorTreeContext
    {
        public enum BehaviorState
        {
            None,
            FindEntityForLowestNeed,
            FindEntityForMiddleNeed,
            FindEntityForHighestNeed,
            Ready_To_Use_Entity,
            Just_Used_Entity,
            Exit
        }

        /// <summary>
        /// Persists across Execute calls, so each node's result is read back on the next pass of
        /// the tree.
        /// </summary>
        private BehaviorState behaviorState;
        public Awareness awarenessComponent;
        public Actor actor;

        public PeepBehaviorContext(Awareness awareness, Actor peep)
        {
            awarenessComponent = awareness;
            actor = peep;
            behaviorState = BehaviorState.None;
        }

		public BehaviorState State{
			get{ return behaviorState; }
			set{ behaviorState = value; }
		}
    }
}
