/*
 * Builds a peep's behavior tree. The root has three children: using a ride the peep has reached,
 * the leaving-park test, and a need subtree whose find-and-walk sequences come before a random
 * walk.
 */
using CarbonCore.Unity.Utils.Logic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public static class PeepTrees
    {
        public static BehaviorTreeNode PeepBehaviorRoot()
        {
            NodePeepRootSelector rootSelector = new NodePeepRootSelector();
            // NodeUseRide goes first so that an arrival marked Ready_To_Use_Entity or
            // Just_Used_Entity is handled before any new destination is chosen.
            rootSelector.AddChild(new NodeUseRide());
            rootSelector.AddChild(new NodeLeavingParkTest());
            rootSelector.AddChild(SelectDestinationForNeedsAndWalk());

            return rootSelector;
        }

        public static BehaviorTreeNode SelectDestinationForNeedsAndWalk()
        {
            // Takes three identical find-and-walk sequences followed by a random walk as the last
            // child.
            NodeSelectNeedToAttend selectNeedSelector = new NodeSelectNeedToAttend();
            selectNeedSelector.AddChild(SelectDestinationAndWalk());
            selectNeedSelector.AddChild(SelectDestinationAndWalk());
            selectNeedSelector.AddChild(SelectDestinationAndWalk());
            selectNeedSelector.AddChild(new NodeWalkRandomDestination());
            return selectNeedSelector;
        }

        /// <summary>
        /// Each call builds new NodeFindEntity and NodeWalkToDestination instances, so the three
        /// branches share no node objects.
        /// </summary>
        public static BehaviorTreeNode SelectDestinationAndWalk()
        {
            NodePeepRootSequence selectDestinationAndWalk = new NodePeepRootSequence();
            selectDestinationAndWalk.AddChild(new NodeFindEntity());
            selectDestinationAndWalk.AddChild(new NodeWalkToDestination());
            return selectDestinationAndWalk;
        }
    }
}
