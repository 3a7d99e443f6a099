/*
 * Defines card pack configurations loaded from the game database and builds concrete packs of
 * cards from them, then credits a built pack to the player's inventory. LoadCardPackDatabase must
 * run first, because it fills the static list and id dictionary that the random and id lookups and
 * deserialization read. CreateCardPack makes an empty pack and runs Generate. Generate takes
 * forced picks per rarity and per entity type, adds fixed cards, then adds filler cards or removes
 * Common cards so the count moves toward the level-scaled total. Every addition goes through
 * AddCard, so an id drawn twice becomes one entry with a summed amount. OpenPack merges those
 * cards into the player's inventory, saves, and raises analytics and mission events.
 */
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Evrivik.RCTM.Cardulum
{

    /// <summary>
    /// One type serves both as a pack configuration row read from the database and as a generated
    /// pack instance; Generate reads configuration from its argument, and on the instance it sets
    /// only cards, identificationName and cardPackData.
    /// </summary>
    [Serializable]
    public class CardPack
    {

        /// <summary>
        /// For a generated pack, the configuration row it was built from: Generate sets it, the
        /// copy constructor copies it, and OnDeserializedMethod re-links it by identificationName.
        /// </summary>
        [NonSerialized]
        public CardPack cardPackData;

        /// <summary>
        /// All pack configuration rows, filled by LoadCardPackDatabase; it is null until then, so
        /// the static lookups and OnDeserializedMethod depend on that call having run.
        /// </summary>
        [NonSerialized]
        public static List<CardPack> cardPackDatabase;

        /// <summary>
        /// The same rows keyed by identificationName, built alongside cardPackDatabase.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, CardPack> cardPackDictionary;

        public string identificationName;

        public PackTypeEnum packType;

        public float price;

        public CurrencyTypeEnum currencyType;

        public int craftTime;

        /// <summary>
        /// Number of Common cards drawn for the forced phase; each pick first gets
        /// forcedCommonMultiplier copies (see Generate). The other forcedX / forcedXMultiplier
        /// pairs work the same way for their rarity or entity type.
        /// </summary>
        public int forcedCommon;

        public int forcedCommonMultiplier;

        public int forcedRare;

        public int forcedRareMultiplier;

        public int forcedEpic;

        public int forcedEpicMultiplier;

        public int forcedLegendary;

        public int forcedLegendaryMultiplier;

        public int forcedBaseSet;

        public int forcedBaseSetMultiplier;

        public int forcedBlueprint;

        public int forcedBlueprintMultiplier;

        /// <summary>
        /// For colors this counts distinct colors granted once each; Generate reads neither
        /// forcedColorMultiplier nor the level multiplier for them.
        /// </summary>
        public int forcedColor;

        public int forcedColorMultiplier;

        public int forcedFlatRide;

        public int forcedFlatRideMultiplier;

        public int forcedProp;

        public int forcedPropMultiplier;

        public int forcedResto;

        public int forcedRestoMultiplier;

        public int forcedShop;

        public int forcedShopMultiplier;

        public int forcedSpecialnsert;

        public int forcedSpecialnsertMultiplier;

        public int forcedStation;

        public int forcedStationMultiplier;

        public int forcedTrain;

        public int forcedTrainMultiplier;

        public int forcedUtilities;

        public int forcedUtilitiesMultiplier;

        /// <summary>
        /// Number of Special picks forced in, one copy per step and not scaled by player level.
        /// </summary>
        public int forcedSpecial;

        /// <summary>
        /// Number of Common draws put into the filler bag. The fillerWeight fields act as relative
        /// weights because each draw is one bag entry; for example, weights 6/3/1 give about ten
        /// entries with roughly 60% Common.
        /// </summary>
        public int fillerWeightCommon;

        public int fillerWeightRare;

        public int fillerWeightEpic;
        
        public int fillerWeightLegendary;
        
        public int fillerWeightSpecial;

        /// <summary>
        /// How many entries are drawn from the filler bag to form the rotation that supplies filler
        /// cards.
        /// </summary>
        public int maxFillerAmount;

        /// <summary>
        /// Target card count before scaling; Generate floors total times the player-level
        /// multiplier, then fills up to it or trims Common cards above it.
        /// </summary>
        public int total;

        public bool pLevelScale;

        public bool recentUnlockBoost;

        public string locId = string.Empty;

        public string packIcon = string.Empty;

        public string ceremonyPack = string.Empty;
        
        public string seasonal = string.Empty;

        /// <summary>
        /// Generated contents; AddCard keeps one Card per identificationName and sums the amounts.
        /// </summary>
        [NonSerialized]
        public List<Card> cards;

        /// <summary>
        /// Card ids that Generate always adds, each with forcedCardMultiplier copies; Generate
        /// reads its Length, so it must not be null.
        /// </summary>
        public string[] forcedCardId;

        public int forcedCardMultiplier;

        public bool excludeBaseSet;

        public bool excludeBlueprint;

        public bool excludeColor;

        public bool excludeFlatRide;

        public bool excludeProp;

        public bool excludeResto;

        public bool excludeShop;

        public bool excludeSpecialnsert;

        public bool excludeStation;

        public bool excludeTrain;
        
        public bool excludeUtilities;

        /// <summary>
        /// Creates an empty pack ready for Generate.
        /// </summary>
        public CardPack()
        {
            cards = new List<Card>();
        }

        /// <summary>
        /// Copies only the configuration link and the card list. The new list holds the same Card
        /// objects as the source, so changing a card's amount through one pack is seen in the
        /// other. identificationName and the configuration fields stay at their defaults.
        /// </summary>
        public CardPack(CardPack pack)
        {
            cardPackData = pack.cardPackData;
            cards = new List<Card>();
            cards.AddRange(pack.cards);
        }

        /// <summary>
        /// Pack id whose color section grants every eligible color instead of forcedColor of them.
        /// </summary>
        private static readonly string PACK_COLORS = "Pack_Colors";

        /// <summary>
        /// Generate cards given a pack informations and the pack level.
        /// </summary>
        public void Generate(CardPack cardPackData)
        {
            // The parameter shadows the field: configuration is read from the argument, while
            // cards accumulate in this instance. cards is not cleared, so any cards already
            // present count toward the total below.
            this.cardPackData = cardPackData;
            identificationName = cardPackData.identificationName;
            // Scales the forced amounts and the total for the player's level; for example, 1.5
            // turns a total of 10 into 15.
            float packLevelMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPackData);

            int totalAmount = 0;
            int cardToAdd = 0;
            int multiplier = 0;
            // Reused by every section below and cleared at the start of each, so picks never carry
            // over between sections.
            List<BaseCardData> entities = new List<BaseCardData>();

            // forceCommon
            if (cardPackData.forcedCommon > 0)
            {
                // Most forced sections share one pattern: draw forcedX picks, then hand them out
                // in rotation until round(forcedX × level multiplier × multiplier) copies are
                // reached.
                multiplier = cardPackData.forcedCommonMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedCommon * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedCommon; i < length; i++)
                {
                    // Draws are independent, so the same card can be picked twice; AddCard then
                    // merges the two into one entry.
                    entities.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Common, cardPackData));
                }

                // Only the first pick is checked for null. A later null pick is skipped by AddCard
                // but still advances i, so it uses up part of the count.
                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    // Trace with forcedCommon 2, multiplier 3 and level multiplier 1.5:
                    // totalAmount is 9. The first pass adds A×3 and B×3 (i = 6), then the rotation
                    // restarts with single copies A, B, A to reach 9.
                    for (int i = 0; i < totalAmount;)
                    {
                        // After the first full pass, each step adds one copy, so amounts beyond
                        // that pass are spread one copy at a time across the picks.
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        // i counts copies, not picks. A multiplier of 0 gives totalAmount 0, so
                        // the loop never runs.
                        i += multiplier;
                    }
                }
            }

            // forceRare
            if (cardPackData.forcedRare > 0)
            {
                multiplier = cardPackData.forcedRareMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedRare * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedRare; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Rare, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceEpic
            if (cardPackData.forcedEpic > 0)
            {
                multiplier = cardPackData.forcedEpicMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedEpic * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedEpic; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Epic, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceLegendary
            if (cardPackData.forcedLegendary > 0)
            {
                multiplier = cardPackData.forcedLegendaryMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedLegendary * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedLegendary; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Legendary, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }
            
            // forceSpecial
            if (cardPackData.forcedSpecial > 0)
            {
                // Special cards skip the level scaling and the multiplier: exactly forcedSpecial
                // one-copy steps over the picks.
                multiplier = 1;
                totalAmount = cardPackData.forcedSpecial;
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedSpecial; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Special, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceFlatRide
            if (cardPackData.forcedFlatRide > 0)
            {
                multiplier = cardPackData.forcedFlatRideMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedFlatRide * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedFlatRide; i < length; i++)
                {
                    // Entity-type sections draw from that type's database through
                    // GetWeightedRandomCardOfType instead of by rarity; otherwise they follow the
                    // same rotation.
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<RideData, RideData>(CardDatabase.RideDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceProp
            if (cardPackData.forcedProp > 0)
            {
                multiplier = cardPackData.forcedPropMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedProp * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedProp; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<PropData, PropData>(CardDatabase.PropDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceResto
            if (cardPackData.forcedResto > 0)
            {
                multiplier = cardPackData.forcedRestoMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedResto * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedResto; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<RestoData, RestoData>(CardDatabase.RestoDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceShop
            if (cardPackData.forcedShop > 0)
            {
                multiplier = cardPackData.forcedShopMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedShop * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedShop; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<ShopData, ShopData>(CardDatabase.ShopDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceUtilities
            if (cardPackData.forcedUtilities > 0)
            {
                multiplier = cardPackData.forcedUtilitiesMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedUtilities * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedUtilities; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<BaseParkEntityData, BaseParkEntityData>
                        (CardDatabase.UtilityDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }            

            // forcedBaseSet, forcedStation, forcedTrain
            List<BaseCardData> forcedBase = new List<BaseCardData>();
            // Base-set cards are the cards named by coaster recipes. Stations and trains already
            // in that set are left out of their own pools, so those sections only give parts
            // outside the base set.
            List<BaseCardData> forcedStation = new List<BaseCardData>();
            List<BaseCardData> forcedTrain = new List<BaseCardData>();

            // The pools are built only when at least one of the three sections will use them;
            // otherwise they stay empty.
            if (0 < cardPackData.forcedBaseSet || 0 < cardPackData.forcedStation || 0 < cardPackData.forcedTrain)
            {
                for (int i = 0, length = CardDatabase.coasterRecipeDatabase.Count; i < length; i++)
                {
                    forcedBase.Add(CardDatabase.GetCardByIdentificationName(CardDatabase.coasterRecipeDatabase[i].card));
                }
            
                int count = CardDatabase.CoasterStationDatabase.Count;
                for (int i = 0; i < count; i++)
                {
                    BaseCardData station = CardDatabase.CoasterStationDatabase[i];
                    if (!forcedBase.Contains(station))
                    {
                        forcedStation.Add(station);
                    }
                }

                count = CardDatabase.CoasterTrainDatabase.Count;
                for (int i = 0; i < count; i++)
                {
                    BaseCardData train = CardDatabase.CoasterTrainDatabase[i];
                    if (!forcedBase.Contains(train))
                    {
                        forcedTrain.Add(train);
                    }
                }
            }
            
            // forceBaseSet
            if (cardPackData.forcedBaseSet > 0)
            {
                multiplier = cardPackData.forcedBaseSetMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedBaseSet * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedBaseSet; i < length; i++)
                {
                    // Draws from the recipe-derived pool rather than from a database table.
                    entities.Add(CardDatabase.GetWeightedRandomBaseCardOfType<BaseCardData>(forcedBase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceBlueprint
            if (cardPackData.forcedBlueprint > 0)
            {
                multiplier = cardPackData.forcedBlueprintMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedBlueprint * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedBlueprint; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<BlueprintCoasterData, BlueprintCoasterData>(CardDatabase.BlueprintCoasterDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceColor
            if (cardPackData.forcedColor > 0)
            {
                // Colors ignore the level multiplier and forcedColorMultiplier; rounding an int
                // leaves it unchanged.
                totalAmount = Mathf.RoundToInt(cardPackData.forcedColor);
                entities.Clear();

                for (int i = 0, length = CardDatabase.ColorDatabase.Count; i < length; i++)
                {
                    ColorData colorData = CardDatabase.ColorDatabase[i];
                    // Only colors that pass this pack's inclusion check become candidates.
                    if (!CardDatabase.IsInclude(colorData, cardPackData))
                    {
                        continue;
                    }

                    entities.Add(colorData);
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    // Shuffling and then taking a prefix yields distinct colors, one copy each, in
                    // random order.
                    ListTool.Shuffle(entities);

                    if (cardPackData.identificationName == PACK_COLORS)
                    {
                        // The colors pack grants every eligible color, whatever forcedColor is.
                        totalAmount = entities.Count;
                    }

                    for (int i = 0; i < totalAmount; i++)
                    {
                        // Caps the grant at the number of eligible colors; for example,
                        // forcedColor 5 with 3 eligible colors gives 3.
                        if (i == entities.Count)
                        {
                            break;
                        }

                        AddCard(entities[i], 1);
                    }
                }
            }

            // forceSpecialnsert
            if (cardPackData.forcedSpecialnsert > 0)
            {
                multiplier = cardPackData.forcedSpecialnsertMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedSpecialnsert * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedSpecialnsert; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomCardOfType<CoasterSpecialInsertData, CoasterSpecialInsertData>(CardDatabase.CoasterSpecialInsertDatabase, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceStation
            if (cardPackData.forcedStation > 0)
            {
                multiplier = cardPackData.forcedStationMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedStation * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedStation; i < length; i++)
                {
                    // Stations here, and trains in the next section, come from the pools built
                    // above that exclude base-set parts.
                    entities.Add(CardDatabase.GetWeightedRandomBaseCardOfType<CoasterStationData>(forcedStation, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // forceTrain
            if (cardPackData.forcedTrain > 0)
            {
                multiplier = cardPackData.forcedTrainMultiplier;
                totalAmount = Mathf.RoundToInt(cardPackData.forcedTrain * packLevelMultiplier * multiplier);
                entities.Clear();

                for (int i = 0, length = cardPackData.forcedTrain; i < length; i++)
                {
                    entities.Add(CardDatabase.GetWeightedRandomBaseCardOfType<CoasterTrainData>(forcedTrain, cardPackData));
                }

                if (0 < entities.Count && entities[0] != null)
                {
                    cardToAdd = 0;
                    for (int i = 0; i < totalAmount;)
                    {
                        if (cardToAdd == entities.Count)
                        {
                            cardToAdd = 0;
                            multiplier = 1;
                        }

                        AddCard(entities[cardToAdd], multiplier);
                        cardToAdd++;
                        i += multiplier;
                    }
                }
            }

            // Fixed cards are added after all forced sections, each with forcedCardMultiplier
            // copies and no level scaling; AddCard ignores an id whose lookup yields null.
            for (int i = 0, length = cardPackData.forcedCardId.Length; i < length; i++)
            {
                AddCard(CardDatabase.GetCardByIdentificationName(cardPackData.forcedCardId[i]), cardPackData.forcedCardMultiplier);
            }

            // total
            int totalCard = Mathf.FloorToInt(cardPackData.total * packLevelMultiplier);
            // Floor of total × level multiplier minus what the earlier sections produced; for
            // example, total 10 with multiplier 1.25 gives 12, and 9 cards already added leave 3
            // to fill. A negative value means those sections overshot.
            int totalToFill = totalCard - GetTotalCards();
            if (0 < totalToFill)
            {
                // Bag of candidates whose entry counts per rarity follow the fillerWeight fields;
                // null draws are dropped, so a rarity with no eligible card contributes nothing.
                List<BaseCardData> fillerBag = new List<BaseCardData>();

                for (int i = 0, length = cardPackData.fillerWeightCommon; i < length; i++)
                {
                    BaseCardData entityData = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Common, cardPackData);
                    if (null != entityData)
                    {
                        fillerBag.Add(entityData);
                    }
                }

                for (int i = 0, length = cardPackData.fillerWeightRare; i < length; i++)
                {
                    BaseCardData entityData = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Rare, cardPackData);
                    if (null != entityData)
                    {
                        fillerBag.Add(entityData);
                    }
                }

                for (int i = 0, length = cardPackData.fillerWeightEpic; i < length; i++)
                {
                    BaseCardData entityData = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Epic, cardPackData);
                    if (null != entityData)
                    {
                        fillerBag.Add(entityData);
                    }
                }

                for (int i = 0, length = cardPackData.fillerWeightLegendary; i < length; i++)
                {
                    BaseCardData entityData = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Legendary, cardPackData);
                    if (null != entityData)
                    {
                        fillerBag.Add(entityData);
                    }
            }
            
                for (int i = 0, length = cardPackData.fillerWeightSpecial; i < length; i++)
                {
                    BaseCardData entityData = CardDatabase.GetWeightedRandomCardOfRarity(CardRarityEnum.Special, cardPackData);
                    // A Special candidate is admitted only if GetCard returns null for it (in
                    // OpenPack, that means the player holds no card of it), it is not already in
                    // the bag, and this pack does not already contain it.
                    if (null != entityData && null == entityData.GetCard() && !fillerBag.Contains(entityData))
                    {
                        bool already = false;
                        for (int j = 0, cardsLength = cards.Count; j < cardsLength; j++)
                        {
                            // Compares by id, the same way AddCard merges entries.
                            if (cards[j].entityData.identificationName == entityData.identificationName)
                            {
                                already = true;
                                break;
                            }
                        }

                        if (!already)
                        {
                            fillerBag.Add(entityData);
                        }
                    }
                }

                if (0 < fillerBag.Count)
                {
                    entities.Clear();
                    // maxFillerAmount random draws with replacement form the rotation. A drawn
                    // Special is taken out of the bag so it cannot be drawn twice, and the loop
                    // ends early if the bag empties.
                    for (int i = 0, length = cardPackData.maxFillerAmount; i < length; i++)
                    {
                        int random = Random.Range(0, fillerBag.Count);
                        entities.Add(fillerBag[random]);
                        if (CardRarityEnum.Special == fillerBag[random].cardRarity)
                        {
                            fillerBag.RemoveAt(random);
                            if (0 == fillerBag.Count)
                            {
                                break;
                            }
                        }
                    }

                    if (0 < entities.Count && entities[0] != null)
                    {
                        // The rotation is walked from its last entry down to its first and then
                        // restarts at the end; for example, entities [A, B, C] with 5 to fill adds
                        // C, B, A, C, B, one copy each.
                        cardToAdd = entities.Count - 1;
                        for (int i = 0; i < totalToFill; i++)
                        {
                            if (cardToAdd < 0)
                            {
                                cardToAdd = entities.Count - 1;
                            }

                            AddCard(entities[cardToAdd], 1);

                            if (CardRarityEnum.Special == entities[cardToAdd].cardRarity)
                            {
                                // A Special is granted once and then dropped. Removing at
                                // cardToAdd and then decrementing keeps the index on the next
                                // lower entry, and an empty rotation stops filling early.
                                entities.RemoveAt(cardToAdd);
                                if (0 == entities.Count)
                                {
                                    break;
                                }
                            }

                            cardToAdd--;
                        }
                    }
                }
            }
            else if (totalToFill < 0)
            {
                // if too many cards, remove extra cards
                RemoveCardsOfRarity(CardRarityEnum.Common, -totalToFill);
            }
        }

        /// <summary>
        /// Must run before the static lookups and before saved packs are deserialized, since both
        /// read these collections. Dictionary.Add throws if two rows share an identificationName.
        /// </summary>
        public static void LoadCardPackDatabase()
        {
            cardPackDatabase = GameDataManager.GetListFromDatabase<CardPack>("CardPackData");
            cardPackDictionary = new Dictionary<string, CardPack>();

            for (int i = 0, length = cardPackDatabase.Count; i < length; i++)
            {
                CardPack cardPack = cardPackDatabase[i];
                cardPackDictionary.Add(cardPack.identificationName, cardPack);
            }
        }

        /// <summary>
        /// Create a new instance of a CardPack given pack data.
        /// </summary>
        public static CardPack CreateCardPack(CardPack cardPackData)
        {
            // Generate runs on a fresh instance, so the pack starts with no cards.
            CardPack cardPack = new CardPack();
            cardPack.Generate(cardPackData);
            return cardPack;
        }

        /// <summary>
        /// Return a card pack randomly among the existing ones.
        /// </summary>
        public static CardPack GetRandomCardPack()
        {
            // Unity's integer Random.Range excludes its upper bound, so every row is a candidate;
            // the database must be non-empty.
            return cardPackDatabase[Random.Range(0, cardPackDatabase.Count)];
        }

        /// <summary>
        /// Return a card pack randomly among the existing ones of a given type.
        /// </summary>
        public static CardPack GetRandomCardPackOfPackType(PackTypeEnum packType)
        {
            // Collects the rows of the requested type, then picks one uniformly; returns null when
            // no row has that type.
            List<CardPack> cardPacks = new List<CardPack>();

            for (int i = 0, length = cardPackDatabase.Count; i < length; i++)
            {
                CardPack cardPack = cardPackDatabase[i];
                if (cardPack.packType != packType)
                {
                    continue;
                }

                cardPacks.Add(cardPack);
            }

            if (cardPacks.Count == 0)
            {
                return null;
            }

            return cardPacks[Random.Range(0, cardPacks.Count)];
        }

        /// <summary>
        /// Return a pack data with a given pack Id.
        /// </summary>
        public static CardPack GetCardPackOfPackId(string packId)
        {
            // Returns null for an unknown id; packId must not be null, because Dictionary rejects
            // null keys.
            if (cardPackDictionary.ContainsKey(packId))
            {
                return cardPackDictionary[packId];
            }

            return null;
        }

        /// <summary>
        /// Method called on deserialization to put back the references needed.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Re-links the configuration by matching identificationName against the loaded
            // database; List.Find yields null when no row matches, and the database must already
            // be loaded.
            cardPackData = cardPackDatabase.Find(
                delegate (CardPack e)
                {
                    return e.identificationName.Equals(identificationName);
                }
            );
        }

        /// <summary>
        /// Merges by identificationName: an existing entry gets amount added, otherwise a new Card
        /// is appended; a null entity is ignored.
        /// </summary>
        public void AddCard(BaseCardData entity, int amount = 1)
        {
            if (entity != null)
            {
                Card card = GetCardById(entity.identificationName);
                if (card != null)
                {
                    card.amount += amount;
                }
                else
                {
                    cards.Add(new Card(entity, amount));
                }
            }
        }

        /// <summary>
        /// Remove some cards based on specific rarity.
        /// </summary>
        public void RemoveCardsOfRarity(CardRarityEnum rarity, int amount)
        {
            // Non-positive amounts do nothing.
            if (amount <= 0)
            {
                return;
            }

            // Each outer pass walks cards from the end and takes one copy from every card of the
            // rarity until amount copies are gone. At most amount passes run, so if fewer copies
            // of that rarity exist, fewer are removed. Example: [A×3, B×1], removing 3: pass one
            // takes B (removed) and one A, pass two takes another A, leaving A×1.
            for (int i = 0, j = 0; j < amount && i < amount; j++)
            {
                for (int cardIndex = cards.Count - 1; cardIndex >= 0 && i < amount; --cardIndex)
                {
                    if (cards[cardIndex].entityData.cardRarity == rarity)
                    {
                        cards[cardIndex].amount -= 1;
                        if (cards[cardIndex].amount == 0)
                        {
                            // Walking backwards keeps the indexes still to visit valid after
                            // RemoveAt.
                            cards.RemoveAt(cardIndex);
                        }

                        ++i;
                    }
                }
            }
        }
        
        /// <summary>
        /// Return the total amount of card in te pack.
        /// </summary>
        public int GetTotalCards()
        {
            // Sums amounts, not entries; Generate compares this against the scaled total.
            int count = 0;

            for (int i = 0, length = cards.Count; i < length; i++)
            {
                Card card = cards[i];
                count += card.amount;
            }

            return count;
        }

        /// <summary>
        /// Method to open the card pack.
        /// </summary>
        public void OpenPack()
        {
            string eventName = AnalyticsConstants.CardPackOpeningEventName;
            // The quantity sent is the copy count, not the number of distinct cards.
            Dictionary<string, object> additionalParams = new Dictionary<string, object>
                        {
                            { "cardPackOpeningType", identificationName },
                            { "cardPackOpeningQuantity", GetTotalCards() }
                        };

            AnalyticsWrapper.SendEvent(eventName, additionalParams);

            List<Card> cardsForMission = new List<Card>();

            for (int i = 0, length = cards.Count; i < length; i++)
            {
                Card card = cards[i];
                // The card the player already holds for this entity, if any.
                Card entity = card.entityData.GetCard();
                if (null != entity)
                {
                    // An existing inventory card only gains the copies; the pack's Card object is
                    // not added.
                    entity.amount += card.amount;
                }
                else
                {
                    // A first copy puts the pack's own Card object into the inventory and flags
                    // the selection list for reordering.
                    CardInventory.Instance.AddCard(card);

                    ParkEntitySelectionView.SetNeedCardsReorderingNextTime();

                    if (card.IsNewCard())
                    {
                        var achievementData = Achievements.AchievementDatabase.GetAchievementData(card.entityData.achievementUnlock);
                        // Adds a red badge only when the card has no achievement data, is not
                        // tiered, or is tier 1.
                        if (null == achievementData || !achievementData.isTier || achievementData.tierNumber == 1)
                        {
                            ParkEntitySelectionView.AddRedBadges(card.entityData, 1);
                        }
                    }
                }

                // Every card goes to the mission list, whether it is new or merged.
                cardsForMission.Add(card);
            }

            // Saving happens after all merges, so one local save and one server save cover the
            // whole pack.
            CardInventory.Instance.SaveCardInventory();
            SocialPlatformsManager.Instance.DoServerSave();
            // Mission events run as a coroutine that starts after the saves, while the HUD badge
            // refresh below runs at once.
            CoroutineRunner.RunCoroutine(DispatchMissionEvents(cardsForMission));
            MainHUDView.RefreshRedBadge();
        }

        /// <summary>
        /// Sends one AcquireCard event per card with its amount, one card per frame, then a single
        /// OpenPack event for this pack id once all cards are sent.
        /// </summary>
        private IEnumerator DispatchMissionEvents(List<Card> cardsForMission)
        {
            for (int count = cardsForMission.Count, i = 0; i < count; i++)
            {
                cardsForMission[i].entityData.DispatchMissionEvent(MissionActionEnum.AcquireCard, cardsForMission[i].amount);
                yield return null;
            }

            EventSystem.Dispatch(MissionEnum.Mission, new MissionActionGoal(MissionActionEnum.OpenPack, MissionGoalEnum.Specific, 1, identificationName));
        }

        /// <summary>
        /// Return a card with a given Id.
        /// </summary>
        public Card GetCardById(string identificationName)
        {
            // Linear scan that returns the first entry whose entity id matches; null entries and
            // cards without entity data are skipped, and null comes back when nothing matches.
            for (int i = 0, length = cards.Count; i < length; i++)
            {
                Card card = cards[i];
                if (null != card && null != card.entityData && card.entityData.identificationName == identificationName)
                {
                    return card;
                }
            }

            return null;
        }
    }
}
