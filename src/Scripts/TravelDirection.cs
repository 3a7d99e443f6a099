/// <summary>
/// The eight directions from a world block to its neighbours, in the order of WorldBlock's neighbour indices
/// (TOP_LEFT_NEIGHBOUR = NorthWest ... LEFT_NEIGHBOUR = West).
/// </summary>
public enum TravelDirection
{
    NorthWest = WorldBlock.TOP_LEFT_NEIGHBOUR,
    North = WorldBlock.TOP_NEIGHBOUR,
    NorthEast = WorldBlock.TOP_RIGHT_NEIGHBOUR,
    East = WorldBlock.RIGHT_NEIGHBOUR,
    SouthEast = WorldBlock.BOTTOM_RIGHT_NEIGHBOUR,
    South = WorldBlock.BOTTOM_NEIGHBOUR,
    SouthWest = WorldBlock.BOTTOM_LEFT_NEIGHBOUR,
    West = WorldBlock.LEFT_NEIGHBOUR,
}
