/// <summary>
/// Card for a placeable park object, holding footprint, bubble height, path-texture flag, placement
/// cost, limits and build time; GetSize returns the length-by-width footprint as a Point.
/// </summary>
[System.Serializable]
public abstract class BaseParkEntityData : BaseCardData
{
    public int length;
    public int width;
    public int height;
    public float bubbleHeight;
    public bool pathTexturedBase;
    public int placingCost;
    public int[] placingLimitation;
    public int buildTimer;

    public override string ToString()
    {
        return identificationName + " , " + identificationName + " , " + length + " , " + width;
    }

    public Point GetSize()
    {
        return new Point(length, width);
    }
    
    public bool HasPathTextureBase()
    {
        return pathTexturedBase;
    }
}
