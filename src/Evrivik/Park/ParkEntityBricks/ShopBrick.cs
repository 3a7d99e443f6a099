
public class ShopBrick : Brick {

    public ParkEntity entity;
    public ShopData data;                       //ShopData to be used as data holder

    public ShopBrick(ParkEntityConstruction construction, ParkEntity entity, ShopData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    /// <summary>
    /// Keeps the source's entity and data, and the base is given the source entity's construction.
    /// </summary>
    public ShopBrick(ShopBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
