namespace CarbonCore.Unity.Utils.Logic.Enums
{
    /// <summary>
    /// What a behavior tree node answers when it is executed.
    /// </summary>
    public enum BehaviorTreeStatus
    {
        Success,
        FAILED,
        RUNNING
    }
}
