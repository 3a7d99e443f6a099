/*
 * Contract of a behavior tree node: Execute runs it against a context and returns a status, which
 * Status also exposes.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace CarbonCore.Unity.Utils.Contracts.BehaviorTree
{
    public interface IBehaviorTreeNode
    {
        BehaviorTreeStatus Status { get; }

        BehaviorTreeStatus Execute(BehaviorTreeContext context);
    }
}
