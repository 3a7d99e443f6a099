
/// <summary>
/// Holds a prop entity and its PropData as a brick; the copy constructor reuses the source brick's
/// entity, construction and data references, and loading save data changes nothing.
/// </summary>
public class PropBrick : Brick
{

    public ParkEntity entity;
    public PropData data;

    public PropBrick(ParkEntityConstruction construction, ParkEntity entity, PropData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public PropBrick(PropBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
