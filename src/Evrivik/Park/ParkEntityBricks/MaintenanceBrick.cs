/*
 * Wraps a park entity and its MaintenanceData as a brick; both constructors only store references,
 * the copy constructor reusing the source brick's entity and data, and loading save data changes
 * nothing.
 */
using UnityEngine;

public class MaintenanceBrick : Brick {

    public ParkEntity entity;
    public MaintenanceData data;

    public MaintenanceBrick(ParkEntityConstruction construction, ParkEntity entity, MaintenanceData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public MaintenanceBrick(MaintenanceBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }
}
