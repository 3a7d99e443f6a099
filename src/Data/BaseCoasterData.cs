/*
 * Coaster card whose stats are assembled from the part cards listed for it in the coaster recipe
 * database. InitializeCoasterRecipe builds the recipe list once and keeps references to the base
 * set, train, chain-and-break and station parts. ComputeCoasterStats then reads each part's
 * level-based values into private totals, which the read-only properties expose. The totals are
 * cached, so they reflect a part's level only as of the last ComputeCoasterStats or
 * ComputeAllCoasterStats call.
 */
using System.Collections.Generic;
using Evrivik.RCTM;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Cardulum;

[System.Serializable]
public class BaseCoasterData : BaseCardData
{
	public CoasterTypeEnum coasterType;
	public int placingCost;
	public int defaultPrice;
	public int[] placingLimitation;
	public int buildTimer;
	
	/// <summary>
	/// Cached totals filled by ComputeCoasterStats; all of them read zero before the first
	/// computation.
	/// </summary>
	int excitementTotal;
	int intensityTotal;
	int nauseaTotal;
    int lengthBonusTotal;
    int storageTotal;
    int durabilityTotal;
    int maxCapacityTotal;
	
	CoasterStationData coasterStationData;
	CoasterTrainData coasterTrainData;
	CoasterChainAndBreakData coasterChainAndBreakData;
	CoasterBaseSetData coasterBaseSetData;
	
	/// <summary>
	/// Built lazily from the database instead of being serialized, so it is rebuilt after loading.
	/// </summary>
	[System.NonSerialized]
	public List<BaseCardData> baseRecipe;

    public int Excitement
    {
        get { return excitementTotal; }
    }
    public int Intensity
    {
        get { return intensityTotal; }
    }
    public int Nausea
    {
        get { return nauseaTotal; }
    }
    public int LengthBonus
    {
        get { return lengthBonusTotal; }
    }
    /// <summary>
    /// Adds the base set's length bonus to the database limit for this coaster type, e.g. a limit
    /// of 100 with a bonus of 20 gives 120.
    /// </summary>
    public int MaxLength
    {
        get { return (int)CoasterDatabase.CoasterLimitationsDatabase[coasterType].maxLength + lengthBonusTotal; }
    }
    public int Storage
    {
        get { return storageTotal; }
    }
    public int MaxCapacity
    {
        get { return maxCapacityTotal; }
    }
    public int Durability
    {
        get { return durabilityTotal; }
    }



    public void InitializeCoasterRecipe()
    {
        // The null check means the list is filled only on the first call, so later calls cannot
        // add duplicate cards.
        if (baseRecipe == null)
        {
            baseRecipe = new List<BaseCardData>();
            for (int i = 0, len = CardDatabase.coasterRecipeDatabase.Count; i < len; i++)
            {
                if (CardDatabase.coasterRecipeDatabase[i].coaster == this.identificationName)
                {
                    BaseCardData result = CardDatabase.GetCardByIdentificationName(CardDatabase.coasterRecipeDatabase[i].card);
                    if (result != null)
                    {
                        baseRecipe.Add(result);

                        // If the recipe lists two parts of one kind, the later one replaces the
                        // earlier reference.
                        if (result is CoasterBaseSetData)
                        {
                            coasterBaseSetData = (CoasterBaseSetData) result;
                        }
                        else if (result is CoasterChainAndBreakData)
                        {
                            coasterChainAndBreakData = (CoasterChainAndBreakData) result;
                        }
                        else if (result is CoasterTrainData)
                        {
                            coasterTrainData = (CoasterTrainData) result;
                        }
                        else if (result is CoasterStationData)
                        {
                            coasterStationData = (CoasterStationData) result;
                        }
                    }
                }
            }
        }
	}
	
	/// <summary>
	/// None recomputes every coaster; any other value limits the work to coasters of that type.
	/// </summary>
	public static void ComputeAllCoasterStats(CoasterTypeEnum coasterType = CoasterTypeEnum.None)
	{
		for (int i = 0, len = CardDatabase.CoasterDatabase.Count; i < len; i++)
		{
			BaseCoasterData coaster = CardDatabase.CoasterDatabase[i];
			if (coasterType == CoasterTypeEnum.None || coaster.coasterType == coasterType)
			{
				coaster.ComputeCoasterStats();
			}
		}
	}
	
	public void ComputeCoasterStats()
	{
		// The recipe must supply a base set, train, chain-and-break and station, because each of
		// them is read below.
		InitializeCoasterRecipe();

        // The totals are reset first so that repeated calls replace the previous values instead of
        // adding to them.
        excitementTotal = 0;
        intensityTotal = 0;
        nauseaTotal = 0;
        lengthBonusTotal = 0;
        durabilityTotal = 0;
        maxCapacityTotal = 0;
        storageTotal = 0;

		int statValue = 0;
		// Base set stats are added only when the part reports that it has a value.
		if (coasterBaseSetData.Excitement(coasterBaseSetData.GetLevel(), out statValue))
		{
			excitementTotal += statValue;
		}
		if (coasterBaseSetData.Intensity(coasterBaseSetData.GetLevel(), out statValue))
		{
			intensityTotal += statValue;
		}
		if (coasterBaseSetData.Nausea(coasterBaseSetData.GetLevel(), out statValue))
		{
			nauseaTotal += statValue;
		}
		if (coasterBaseSetData.LengthBonus(coasterBaseSetData.GetLevel(), out statValue))
		{
			lengthBonusTotal += statValue;
		}
		
		// The return value is ignored here, and the out value is added as given.
		coasterTrainData.MaxCapacity(coasterTrainData.GetLevel(), out statValue);
		maxCapacityTotal += statValue;
		
		coasterChainAndBreakData.Durability(coasterChainAndBreakData.GetLevel(), out statValue);
		durabilityTotal += statValue;
		
		coasterStationData.Storage(coasterStationData.GetLevel(), out statValue);
		storageTotal += statValue;
	}

	/// <summary>
	/// Counts the recipe cards the player owns; an empty recipe gives 0.
	/// </summary>
	public int GetOwnedSubCards()
	{
		InitializeCoasterRecipe();
		if (baseRecipe != null && baseRecipe.Count > 0)
		{
			int ownedCount = 0;
			for (int i = 0, len = baseRecipe.Count; i < len; i++)
			{
				if (baseRecipe[i].GetCard() != null)
				{
					ownedCount++;
				}
			}
			return ownedCount;
		}
		return 0;
	}

	/// <summary>
	/// True while some recipe card is unowned, e.g. 3 of 4 owned; an empty recipe counts as
	/// complete.
	/// </summary>
	public bool IsCoasterIncompleted()
	{
		int ownedCount = GetOwnedSubCards();
		return baseRecipe != null && ownedCount < baseRecipe.Count;
	}

    public CoasterStationData GetCoasterStationData()
    {
        return coasterStationData;
    }

    public CoasterTrainData GetCoasterTrainData()
    {
        return coasterTrainData;
    }
}
