using UnityEngine;

public class RideableBrick : Brick {

    public ParkEntity entity;
    public BaseCardData data; //BaseCardData to be used as data holder

    public RideableBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    /// <summary>
    /// Keeps the source's entity and data, and the base is given the source entity's construction.
    /// </summary>
    public RideableBrick(RideableBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
