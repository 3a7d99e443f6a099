
public class FlatBrick : Brick {

    public ParkEntity entity;
    public RideData data; //RideData to be used as data holder

    /// <summary>
    /// 	The class that works like a flat ride.
    /// </summary>
    public FlatBrick(ParkEntityConstruction construction, ParkEntity entity, RideData data) : base(construction)
    {
		this.entity = entity;
		this.data = data;
    }

    /// <summary>
    /// Keeps the source's entity and data, and the base is given the source entity's construction.
    /// </summary>
    public FlatBrick(FlatBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
