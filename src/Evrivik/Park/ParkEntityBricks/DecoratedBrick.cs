using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;

public class DecoratedBrick : Brick {

    public ParkEntity entity;
    public BaseCardData data;                               //BaseCardData with this entity's data;

    private List<ParkEntity> decorationBonuses;             //List of ParkEntities that are sources of this decorated brick current deco bonus value;
    protected int decoValue;                                // Management value of how many units of decoration this ride has;

    /// <summary>
    /// 	Decoration brick.
    ///		Allows the entity that holds it to be affected by decoration bonus.
    /// </summary>
    public DecoratedBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data) : base(construction)
	{
		this.entity = entity;
		this.data = data;

        //Initialization
        decorationBonuses = new List<ParkEntity>();
        decoValue = 0;
	}

    /// <summary>
    /// Assigns the source's own decorationBonuses list, so both bricks share one list.
    /// </summary>
    public DecoratedBrick(DecoratedBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        decorationBonuses = brick.decorationBonuses;
        decoValue = brick.decoValue;
    }

    //Inherits from Brick class and overrides its method.
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }

	/// <summary>
    /// 	Allows the class to see how much unit of decoration bonus this entity has.
    /// </summary>
    /// <value>The deco value.</value>
    public int DecoValue {
        // Only the getter caps at 100; the setter stores the raw value, so decoValue can hold
        // more.
        get { // Note: never return over 100
            return decoValue <= 100 ? decoValue : 100;
        }
        set {
            decoValue = value;
        }
    }

    /// <summary>
    /// 	Recalculates the total amount of decoration bonus in the brick.
    /// </summary>
    public void UpdateTotalDecorationBonus()
    {
		int totalDecoValue = 0;
		for (int i = 0; i < decorationBonuses.Count; i++)
		{
            // Defaults to 0, so a source whose data is not PropData adds nothing.
            int decoValue = 0;

            if (decorationBonuses[i].parkEntityData is PropData)
            {
                ((PropData)decorationBonuses[i].parkEntityData).Decoration(decorationBonuses[i].Level, out decoValue);
            }

			totalDecoValue += decoValue;
        }

		DecoValue = totalDecoValue;
    }

    /// <summary>
    /// Updates the list of decorations we are affected by
    /// </summary>
    public void UpdateListOfDecorationBonusSources()
    {
        if (!CanBeAffectedByProps(entity))
        {
            return;
        }

        // Rebuilt from every decoration in the park; each prop in range also records this entity.
        decorationBonuses.Clear();

        List<ParkEntity> listOfDecorations = ParkManager.currentPark.GetAllDecorations();
        for (int i = 0; i < listOfDecorations.Count; i++)
        {
            if (InfluenceBrick.IsWithinInfluenceRange(entity, listOfDecorations[i]))
            {
                AddDecorationBonusSource(listOfDecorations[i]);
                // Assumes every decoration has an InfluenceBrick. AddToListOfDecoratedEntities
                // appends without checking for an existing entry.
                listOfDecorations[i].construction.GetBrick<InfluenceBrick>().AddToListOfDecoratedEntities(entity);
            }
        }

        UpdateTotalDecorationBonus();
    }

    /// <summary>
    /// Sets a prop entity as a new source of decoration bonus for this DecoratedBrick.
    /// </summary>
    /// <param name="propEntity">Prop entity.</param>
    public bool AddDecorationBonusSource(ParkEntity propEntity)
    {
        if (!(propEntity.parkEntityData is PropData))
        {
            return false;
        }

        // A prop already listed is not added twice; returns false.
        if (decorationBonuses.Contains(propEntity))
        {
            return false;
        }

        decorationBonuses.Add(propEntity);
        return true;
    }

    /// <summary>
    /// Removes a prop entity as a source of decoration bonus for this DecoratedBrick.
    /// </summary>
    /// <param name="propEntity">Prop entity.</param>
    public bool RemoveDecorationBonusSource(ParkEntity propEntity)
    {
        // Tests the card type, while AddDecorationBonusSource tests the data type.
        if (propEntity.parkEntityData.cardType != CardTypeEnum.Prop)
        {
            return false;
        }

        if (!decorationBonuses.Contains(propEntity))
        {
            return false;
        }

        decorationBonuses.Remove(propEntity);
        return true;
    }

    public static bool CanBeAffectedByProps(ParkEntity parkEntity)
    {
        CardTypeEnum entityCardType = parkEntity.parkEntityData.cardType;

		// Only these card types take decoration bonuses.
		switch (entityCardType )
		{
			case CardTypeEnum.Blueprint:
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
				return true;
			default:
				return false;
		}
    }
}
