using UnityEngine;

public class InfoBoothBrick : Brick {

    public ParkEntity entity;
    public InfoBoothData data;                      //InfoBoothData to be used as data holder;

    public InfoBoothBrick(ParkEntityConstruction construction, ParkEntity entity, InfoBoothData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    /// <summary>
    /// Keeps the source's entity and data, and the base is given the source entity's construction.
    /// </summary>
    public InfoBoothBrick(InfoBoothBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
