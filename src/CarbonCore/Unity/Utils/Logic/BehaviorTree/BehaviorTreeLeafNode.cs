namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
    /// <summary>
    /// A node without children: its DoExecute does the work and sets Status itself.
    /// </summary>
    public abstract class BehaviorTreeLeafNode : BehaviorTreeNode
    {
    }
}
