
public class RestoBrick : Brick {

    public ParkEntity entity;
    public RestoData data; //RestoData to be used as data holder

    public RestoBrick(ParkEntityConstruction construction, ParkEntity entity, RestoData data) : base(construction)
    {
		this.entity = entity;
		this.data = data;
    }

    /// <summary>
    /// Keeps the source's entity and data, and the base is given the source entity's construction.
    /// </summary>
    public RestoBrick(RestoBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
