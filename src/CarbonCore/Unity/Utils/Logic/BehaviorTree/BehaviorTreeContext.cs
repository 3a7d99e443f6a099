namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
    /// <summary>
    /// The state a tree is executed against; each tree derives its own context with what its nodes read and write.
    /// </summary>
    public abstract class BehaviorTreeContext
    {
    }
}
