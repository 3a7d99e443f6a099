/*
 * Shared serializable description of a card: its identity, rarity, type, unlock rules and display
 * settings, plus helpers that resolve the card against global state. Icons are loaded from
 * Resources. The owned copy and its level come from the player's CardInventory, and rarity-based
 * numbers such as gold value, merge amount and cost, and XP come from CardDatabase tables keyed by
 * rarity and level. Type tests on the runtime subclass supply the food, utility and coaster kinds,
 * which DispatchMissionEvent bundles with the card's fields into a mission event.
 */
using UnityEngine;
using Evrivik.RCTM;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;

[System.Serializable]
public abstract class BaseCardData
{
    /// <summary>
    /// Resources folder prefix for every card icon loaded below.
    /// </summary>
    const string PE_DATA_BUTTON_ICONS_PATH = "Items/ItemImages/";

    public bool isIn = false;
    public string identificationName = null;
    public string locNameId = null;
    public string locDescId = null;
    public int levelUnlock;
    public CardRarityEnum cardRarity;
    public int weight = 0;
    public string filter = null;
    public string customImage = string.Empty;
    public string achievementUnlock = string.Empty;
    public string seasonal = string.Empty;
    public bool recolor = false;
    public CardTypeEnum cardType;
    public CardFamilyEnum cardFamily;

    /// <summary>
    /// Fixed top and bottom icon names shared by every Color card.
    /// </summary>
    static readonly string ColorCardMainIcon = "PaintBrush_TOP";
    static readonly string ColorCardSecondaryIcon = "PaintBrush_BOT";

    /// <summary>
    /// Picks the icon in this order: a non-empty customImage, then the shared paintbrush top for
    /// Color cards, then identificationName; Resources.Load yields null when no sprite matches.
    /// </summary>
    public Sprite GetImage(string path = PE_DATA_BUTTON_ICONS_PATH)
    {
        Sprite image = null;

        if (customImage != null && customImage != string.Empty)
        {
            image = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + customImage);
        }
        else if (cardType == CardTypeEnum.Color)
        {
            image = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + ColorCardMainIcon);
        }
        else
        {
            image = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + identificationName);
        }

        return image;
    }
    /// <summary>
    /// Only Color cards have a second icon layer; every other card gets null.
    /// </summary>
    public Sprite GetSecondaryImage(string path = PE_DATA_BUTTON_ICONS_PATH)
    {
        Sprite image = null;

        if (cardType == CardTypeEnum.Color)
        {
            image = Resources.Load<Sprite>(PE_DATA_BUTTON_ICONS_PATH + ColorCardSecondaryIcon);
        }

        return image;
    }
    public Card GetCard()
    {
        return CardInventory.Instance.GetOwnedCardById(identificationName);
    }
    /// <summary>
    /// A card that is not in the inventory reports level 1.
    /// </summary>
    public int GetLevel()
    {
        Card card = GetCard();
        if (card != null)
        {
            return card.Level;
        }
        return 1;
    }
    /// <summary>
    /// False for coasters, colors and cards whose achievementUnlock is anything other than the
    /// empty string.
    /// </summary>
    public bool HasLevel()
    {
        return !(this is BaseCoasterData || this is ColorData || achievementUnlock != string.Empty);
    }
    /// <summary>
    /// Adds the boost for the given pack, or for no pack, to the base weight.
    /// </summary>
    public int GetWeight(CardPack pack = null)
    {
        return weight + WeightBoost.GetWeightBoost(this, pack);
    }

    /// <summary>
    /// Finds this rarity's row; with no match it returns a fresh default instance, so callers never
    /// receive null.
    /// </summary>
    CardPerRarityData GetCardPerRarity()
    {
        CardPerRarityData perRarityData = CardDatabase.cardPerRarityDatabase.Find(e => e.rarity.Equals(cardRarity));

        if (perRarityData == null)
        {
            return new CardPerRarityData();
        }
        return perRarityData;
    }
    public CardRarityParameterData GetRarityParameter()
    {
        return GetRarityParameter(GetLevel());
    }
    /// <summary>
    /// Reads the row whose level is level + 1 in this rarity's table, e.g. a level 2 Rare card
    /// reads the Rare row for level 3; an unmatched level or unlisted rarity yields a default
    /// instance.
    /// </summary>
    public CardRarityParameterData GetRarityParameter(int level)
    {
        CardRarityParameterData rarity = null;

        switch (cardRarity)
        {
            case CardRarityEnum.Common: rarity = CardDatabase.cardCommonParameterDatabase.Find(e => e.level.Equals(level + 1)); break;
            case CardRarityEnum.Rare: rarity = CardDatabase.cardRareParameterDatabase.Find(e => e.level.Equals(level + 1)); break;
            case CardRarityEnum.Epic: rarity = CardDatabase.cardEpicParameterDatabase.Find(e => e.level.Equals(level + 1)); break;
            case CardRarityEnum.Legendary: rarity = CardDatabase.cardLegendaryParameterDatabase.Find(e => e.level.Equals(level + 1)); break;
        }
        if (rarity == null)
        {
            return new CardRarityParameterData();
        }

        return rarity;
    }

    public FoodTypeEnum GetFoodType()
    {
        if (this is RestoData)
        {
            return ((RestoData)this).foodType;
        }
        return FoodTypeEnum.None;
    }
    public UtilityTypeEnum GetUtilityType()
    {
        if (this is BathroomData)
        {
            return UtilityTypeEnum.Toilet;
        }
        else if (this is MaintenanceData)
        {
            return UtilityTypeEnum.Maintenance;
        }
        else if (this is InfoBoothData)
        {
            return UtilityTypeEnum.Info;
        }
        return UtilityTypeEnum.None;
    }

    public CoasterTypeEnum GetCoasterType()
    {
        if (this is BaseCoasterData)
        {
            return ((BaseCoasterData)this).coasterType;
        }
        else if (this is BaseCoasterPartData)
        {
            return ((BaseCoasterPartData)this).coasterType;
        }
        else if (this is CoasterStationData)
        {
            return ((CoasterStationData)this).coasterType;
        }
        return CoasterTypeEnum.None;
    }

    /// <summary>
    /// Raises a mission event for this card with the given amount (default 1), carrying its id,
    /// type, filter, seasonal tag, rarity and the derived food, utility and coaster types.
    /// </summary>
    public void DispatchMissionEvent(MissionActionEnum missionAction, int amount = 1)
    {
        EventSystem.Dispatch(MissionEnum.Mission, new MissionActionGoal(missionAction, MissionGoalEnum.Specific, amount, identificationName, cardType, filter, seasonal, cardRarity, GetFoodType(), GetUtilityType(), GetCoasterType()));
    }

    public int GetLevelAmount()
    {
        return GetCardPerRarity().levelAmount;
    }
    public int GetGoldValue()
    {
        return GetCardPerRarity().goldValue;
    }
    /// <summary>
    /// The parameterless overloads use the card's current level from GetLevel.
    /// </summary>
    public int GetAmountToMerge()
    {
        return GetAmountToMerge(GetLevel());
    }
    public int GetAmountToMerge(int level)
    {
        return GetRarityParameter(level).amountToMerge;
    }
    public int GetCostToMerge()
    {
        return GetRarityParameter().costToMerge;
    }
    public int GetCostToMerge(int level)
    {
        return GetRarityParameter(level).costToMerge;
    }
    public int GetXpGiven()
    {
        return GetRarityParameter().xpGiven;
    }
}
