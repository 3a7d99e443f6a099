/*
 * Component holding a park entity and its bathroom data, built directly or by copying another
 * brick's references; it restores nothing from save data.
 */
using UnityEngine;

using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM;

public class BathroomBrick : Brick {

	public ParkEntity entity;
	public BathroomData data;

	public BathroomBrick(ParkEntityConstruction construction, ParkEntity entity, BathroomData data) : base(construction)
	{
		this.entity = entity;
		this.data = data;
	}

	public BathroomBrick(BathroomBrick brick) : base(brick.entity.construction)
	{
		this.entity = brick.entity;
		this.data = brick.data;
	}

	public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{

	}
}
