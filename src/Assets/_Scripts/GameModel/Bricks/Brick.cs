using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;

/// <summary>
/// Brick are constituents of ParkEntityConstruction, choose to have value semantic or reference semantic depending of their need
/// </summary>
public class Brick
{
	internal ParkEntityConstruction construction;

	public Brick(ParkEntityConstruction construction)
	{
		this.construction = construction;
	}

	public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{

	}

	public T GetBrick<T>() where T : Brick
	{
		return construction.GetBrick<T>();
	}
}
