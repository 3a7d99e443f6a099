using Evrivik.RCTM.Core.AI;

/// <summary>
/// Short names for a world block's path-finding status (WorldBlock.Status): a path is an open node, anything else blocks.
/// </summary>
public static class WorldBlockStatus
{
    public const Node.NodeStatus Path = ParkConstants.TileStatus.Path;
    public const Node.NodeStatus Blocked = ParkConstants.TileStatus.Blocked;
}
