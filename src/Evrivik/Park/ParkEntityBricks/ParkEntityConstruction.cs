/*
 * Builds and holds the set of behaviour bricks for one park entity, keyed by each brick's runtime
 * type name. Initialize picks bricks from the type of the entity's data, and the copy constructor
 * clones an existing set by matching each brick's concrete type. LoadDatafromSaveData hands save
 * data to the bricks in a fixed order. GetBrick lets any brick look up a sibling through the
 * construction.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 	Park entity construction. Contains the bricks that a park entity can hold.
/// </summary>
public class ParkEntityConstruction {

	/// <summary>
	/// Set only by Initialize; the copy constructor leaves it unassigned.
	/// </summary>
	private ParkEntity entity;

	/// <summary>
	/// The key is the brick's full type name, so the set holds at most one brick of each exact
	/// type; adding a second brick of the same type throws from Dictionary.Add.
	/// </summary>
	public Dictionary<string, Brick> bricks = new Dictionary<string, Brick>();

	public ParkEntityConstruction()
	{
    }

    public ParkEntityConstruction(ParkEntityConstruction construction)
    {
        // Bricks whose type is not tested in the chain below are not copied. Each copy gets this
        // construction through AddBrick, so a brick whose constructor passed the original's
        // construction to its base is re-pointed here.
        foreach (KeyValuePair<string, Brick> brick in construction.bricks)
        {
            Brick originalBrick = brick.Value;
            // The first matching branch wins, so if one brick type derives from another, the
            // derived type must be tested before its base.
            if (originalBrick is BasicBrick)
            {
                this.AddBrick(new BasicBrick((BasicBrick)originalBrick));
            }
            else if (originalBrick is CollectableBrick)
            {
                this.AddBrick(new CollectableBrick((CollectableBrick)originalBrick));
            }
            else if (originalBrick is BreakableBrick)
            {
                this.AddBrick(new BreakableBrick((BreakableBrick)originalBrick));
            }
            else if (originalBrick is InfluenceBrick)
            {
                this.AddBrick(new InfluenceBrick((InfluenceBrick)originalBrick));
            }
            else if (originalBrick is RideableBrick)
            {
                this.AddBrick(new RideableBrick((RideableBrick)originalBrick));
            }
            else if (originalBrick is DecoratedBrick)
            {
                this.AddBrick(new DecoratedBrick((DecoratedBrick)originalBrick));
            }
            else if (originalBrick is ShopBrick)
            {
                this.AddBrick(new ShopBrick((ShopBrick)originalBrick));
            }
            else if (originalBrick is FlatBrick)
            {
                this.AddBrick(new FlatBrick((FlatBrick)originalBrick));
            }
            else if (originalBrick is RestoBrick)
            {
                this.AddBrick(new RestoBrick((RestoBrick)originalBrick));
            }
            else if (originalBrick is PropBrick)
            {
                this.AddBrick(new PropBrick((PropBrick)originalBrick));
            }
            else if (originalBrick is BathroomBrick)
            {
                this.AddBrick(new BathroomBrick((BathroomBrick)originalBrick));
            }
            else if (originalBrick is InfoBoothBrick)
            {
                this.AddBrick(new InfoBoothBrick((InfoBoothBrick)originalBrick));
            }
            else if (originalBrick is MaintenanceBrick)
            {
                this.AddBrick(new MaintenanceBrick((MaintenanceBrick)originalBrick));
            }

            else if (originalBrick is CoasterBrick)
            {
                this.AddBrick(new CoasterBrick((CoasterBrick)originalBrick));
            }
        }
    }

	public void Initialize(ParkEntity entity)
	{
        this.entity = entity;

        // Every entity gets a BasicBrick, and LoadDatafromSaveData relies on it, since it calls
        // BasicBrick without a null check.
        AddBrick(new BasicBrick(this, entity, entity.parkEntityData));

        if (entity.parkEntityData is CollectiblePEData)
        {
            // CollectableBrick's constructor sets its price from GetDefaultPrice, which asks
            // entity.construction for a CoasterBrick. None has been added yet at this point, so
            // the price comes from the collectible data's own default.
            AddBrick(new CollectableBrick(this, entity, (CollectiblePEData)entity.parkEntityData));
        }

        // Ride and coaster data both get the breakable, rideable and decorated bricks, while only
        // RideData also gets a FlatBrick.
        if (entity.parkEntityData is RideData || entity.parkEntityData is BaseCoasterData)
        {
            AddBrick(new BreakableBrick(this, entity, entity.parkEntityData));
        }

        if (entity.parkEntityData is InfluenceablePEData)
        {
            AddBrick(new InfluenceBrick(this, entity, (InfluenceablePEData)entity.parkEntityData));
        }

        if (entity.parkEntityData is RideData || entity.parkEntityData is BaseCoasterData) {
            AddBrick(new RideableBrick (this, entity, entity.parkEntityData));
        }

		if (entity.parkEntityData is RideData || entity.parkEntityData is BaseCoasterData)
		{
            AddBrick(new DecoratedBrick(this, entity, entity.parkEntityData));
		}

        if (entity.parkEntityData is ShopData)
        {
            AddBrick(new ShopBrick(this, entity, (ShopData)entity.parkEntityData));
        }

        if (entity.parkEntityData is RideData)
        {
            AddBrick(new FlatBrick(this, entity, (RideData)entity.parkEntityData));
        }

        if (entity.parkEntityData is RestoData)
        {
            AddBrick(new RestoBrick(this, entity, (RestoData)entity.parkEntityData));
        }

        if (entity.parkEntityData is PropData)
        {
            AddBrick(new PropBrick(this, entity, (PropData)entity.parkEntityData));
        }

        if (entity.parkEntityData is BathroomData)
        {
            AddBrick(new BathroomBrick(this, entity, (BathroomData)entity.parkEntityData));
        }

        if (entity.parkEntityData is InfoBoothData)
        {
            AddBrick(new InfoBoothBrick(this, entity, (InfoBoothData)entity.parkEntityData));
        }
        
        if (entity.parkEntityData is MaintenanceData)
        {
            AddBrick(new MaintenanceBrick(this, entity, (MaintenanceData)entity.parkEntityData));
        }

        if (entity.parkEntityData is BaseCoasterData)
        {
            AddBrick(new CoasterBrick(this, entity, (BaseCoasterData)entity.parkEntityData));
            // The lookup goes through entity.construction rather than this, so it finds the brick
            // just added only when the entity already points at this construction.
            CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null && coasterBrick.GetCoasterStationData()!=null)
            {
                // Adding the CoasterBrick first means this CollectableBrick's starting price is
                // the coaster data's default price.
                AddBrick(new CollectableBrick(this, entity, (CollectiblePEData)coasterBrick.GetCoasterStationData()));
            }
        }

    }

	public virtual void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        // These three bricks load first and in this order. CollectableBrick's load can call
        // BreakableBrick.CheckIfBroken before the BreakableBrick has read its own save data in the
        // loop below.
        this.GetBrick<BasicBrick>().LoadDatafromSaveData(peSaveData);
        this.GetBrick<CoasterBrick>()?.LoadDatafromSaveData(peSaveData);
        this.GetBrick<CollectableBrick>()?.LoadDatafromSaveData(peSaveData);

        foreach (KeyValuePair<string, Brick> entry in bricks)
        {
            var brick = entry.Value;

            // Skips the bricks already loaded above so that none loads twice. The rest load in
            // dictionary enumeration order.
            if (brick is BasicBrick || brick is CoasterBrick || brick is CollectableBrick)
            {
                continue;
            }
            brick.LoadDatafromSaveData(peSaveData);
        }
    }

	public void AddBrick(Brick brick)
	{
		brick.construction = this;
		// The runtime type is used, not the declared parameter type, so a brick is stored under
		// its own class name.
		bricks.Add(brick.GetType().ToString(), brick);
	}

	public T GetBrick<T>() where T : Brick
	{
		// Matches the exact type name only, so asking for a base type does not return a derived
		// brick. A missing brick yields null rather than throwing.
		if (bricks.ContainsKey(typeof(T).ToString()))
		{
			return (T)bricks[typeof(T).ToString()];
		}
		return null;
	}
}
