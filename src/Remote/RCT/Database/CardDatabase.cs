/*
 * Loads card definitions from named game-data tables, drops rows whose isIn flag is off, and keeps
 * the result in static lists. There is one list per table, plus combined lists that concatenate
 * those tables in a fixed order. allCardDatabase gathers coasters, placeables, coaster parts and
 * colors, and feeds a lookup by identificationName and a grouping by filter string. The weighted
 * pickers walk these lists, apply level, season, achievement and card-pack rules (mostly through
 * IsInclude), and pick one card in a single pass. InitializeDatabase must run before any getter or
 * query, since every field is null until then and Dispose sets them back to null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;

namespace Evrivik.RCTM.Database {
    public class CardDatabase  {

        /// <summary>
        /// Per-table lists, each filled by InitializeDatabase&lt;T&gt; from one game-data table
        /// with its isIn-false rows already removed.
        /// </summary>
        static List<RideData> rideDatabase;
        static List<RestoData> restoDatabase;
        static List<ShopData> shopDatabase;
        static List<CoasterStationData> coasterStationDatabase;
        /// <summary>
        /// Rides, restaurants, shops and coaster stations, in that order, holding the same objects
        /// as the per-table lists.
        /// </summary>
        static List<CollectiblePEData> collectibleDatabase;

        static List<PropData> propDatabase;

        static List<MaintenanceData> maintenanceDatabase;
        static List<InfoBoothData> infoBoothDatabase;
        static List<JanitorBoothData> janitorBoothDatabase;

        /// <summary>
        /// Props, maintenance, info booths and janitor booths, concatenated in that order.
        /// </summary>
        static List<InfluenceablePEData> influenceableDatabase;

        /// <summary>
        /// Collectibles, then bathrooms, then influenceables. Rides come first, so any index below
        /// the ride count reaches the same card here as in rideDatabase, which GetRideCountByType
        /// relies on.
        /// </summary>
        static List<BaseParkEntityData> placeableDatabase;

        static List<BathroomData> bathroomDatabase;

        /// <summary>
        /// Bathrooms plus the three booth kinds; these objects also sit in placeableDatabase.
        /// </summary>
        static List<BaseParkEntityData> utilityDatabase;

        static List<BYOCoasterData> byoCoasterDatabase;
        static List<BlueprintCoasterData> blueprintCoasterDatabase;
        /// <summary>
        /// BYO coasters followed by blueprint coasters.
        /// </summary>
        static List<BaseCoasterData> coasterDatabase;

        static List<CoasterTrainData> coasterTrainDatabase;
        static List<CoasterBaseSetData> coasterBaseSetDatabase;
        static List<CoasterChainAndBreakData> coasterChainAndBreakDatabase;
        static List<CoasterSpecialInsertData> coasterSpecialInsertDatabase;
        static List<CoasterTrainModifierData> coasterTrainModifierDatabase;
        static List<CoasterStationModifierData> coasterStationModifierDatabase;
        /// <summary>
        /// Stations plus the six coaster component tables. This list is not added to
        /// allCardDatabase as a whole: stations reach it through placeableDatabase and the other
        /// parts are added table by table.
        /// </summary>
        static List<BaseCardData> coasterPartDatabase;

        static List<ColorData> colorDatabase;

        /// <summary>
        /// Props followed by colors.
        /// </summary>
        static List<BaseCardData> propMenuDatabase;

        /// <summary>
        /// Source of both indexes below and of the weighted draws that do not take a caller list.
        /// </summary>
        static List<BaseCardData> allCardDatabase;
        /// <summary>
        /// Keyed by identificationName; a repeated name makes Dictionary.Add throw during
        /// InitializeDatabase.
        /// </summary>
        static Dictionary<string, BaseCardData> allCardDictionary;
        /// <summary>
        /// Groups allCardDatabase by card.filter, keeping database order within each group.
        /// </summary>
        static Dictionary<string, List<BaseCardData>> cardsByFilter;

        /// <summary>
        /// Upgrade tables read by LoadUpgradeDatabase with no isIn filtering applied.
        /// </summary>
        [NonSerialized]
        public static List<CardPerRarityData> cardPerRarityDatabase;

        [NonSerialized]
        public static List<CardRarityParameterData> cardCommonParameterDatabase;
        [NonSerialized]
        public static List<CardRarityParameterData> cardRareParameterDatabase;
        [NonSerialized]
        public static List<CardRarityParameterData> cardEpicParameterDatabase;
        [NonSerialized]
        public static List<CardRarityParameterData> cardLegendaryParameterDatabase;

        [NonSerialized]
        public static List<CoasterRecipe> coasterRecipeDatabase;

        /// <summary>
        /// Build menu filters as loaded, plus an index keyed by subFilter built by
        /// LoadBuildMenuFilterDatabase.
        /// </summary>
        [NonSerialized]
        public static List<BuildMenuFilter> buildMenuFilterDatabase;
        [NonSerialized]
        public static Dictionary<string, BuildMenuFilter> buildMenuFilterBySubFilter;

        /// <summary>
        /// The getters hand out the live static lists rather than copies, so a caller's changes are
        /// seen by every other user. Each returns null before InitializeDatabase and after Dispose.
        /// </summary>
        public static List<RideData> RideDatabase {
            get {
                return rideDatabase;
            }
        }
               
        public static List<RestoData> RestoDatabase {
            get {
                return restoDatabase;
            }
        }

        public static List<ShopData> ShopDatabase {
            get {
                return shopDatabase;
            }
        }

        public static List<CoasterStationData> CoasterStationDatabase {
            get {
                return coasterStationDatabase;
            }
        }


        public static List<CollectiblePEData> CollectibleDatabase {
            get {
                return collectibleDatabase;
            }
        }


        public static List<PropData> PropDatabase {
            get {
                return propDatabase;
            }
        }

        public static List<MaintenanceData> MaintenanceDatabase {
            get {
                return maintenanceDatabase;
            }
        }

        public static List<InfoBoothData> InfoBoothDatabase {
            get {
                return infoBoothDatabase;
            }
        }

        public static List<JanitorBoothData> JanitorBoothDatabase {
            get {
                return janitorBoothDatabase;
            }
        }

        public static List<InfluenceablePEData> InfluenceableDatabase {
            get {
                return influenceableDatabase;
            }
        }


        public static List<BaseParkEntityData> PlaceableDatabase {
            get {
                return placeableDatabase;
            }
        }

        public static List<BathroomData> BathroomDatabase {
            get {
                return bathroomDatabase;
            }
        }

        public static List<BaseParkEntityData> UtilityDatabase {
            get {
                return utilityDatabase;
            }
        }



        public static List<BYOCoasterData> BYOCoasterDatabase {
            get {
                return byoCoasterDatabase;
            }
        }

        public static List<BlueprintCoasterData> BlueprintCoasterDatabase {
            get {
                return blueprintCoasterDatabase;
            }
        }

        public static List<BaseCoasterData> CoasterDatabase {
            get {
                return coasterDatabase;
            }
        }

        public static List<CoasterTrainData> CoasterTrainDatabase {
            get {
                return coasterTrainDatabase;
            }
        }

        public static List<CoasterBaseSetData> CoasterBaseSetDatabase {
            get {
                return coasterBaseSetDatabase;
            }
        }

        public static List<CoasterChainAndBreakData> CoasterChainAndBreakDatabase {
            get {
                return coasterChainAndBreakDatabase;
            }
        }

        public static List<CoasterSpecialInsertData> CoasterSpecialInsertDatabase {
            get {
                return coasterSpecialInsertDatabase;
            }
        }

        public static List<CoasterStationModifierData> CoasterStationModifierDatabase {
            get {
                return coasterStationModifierDatabase;
            }
        }

        public static List<CoasterTrainModifierData> CoasterTrainModifierDatabase {
            get {
                return coasterTrainModifierDatabase;
            }
        }

        public static List<BaseCardData> CoasterPartDatabase {
            get {
                return coasterPartDatabase;
            }
        }





        public static List<ColorData> ColorDatabase {
            get {
                return colorDatabase;
            }
        }


        public static List<BaseCardData> PropMenuDatabase {
            get {
                return propMenuDatabase;
            }
        }





        /// <summary>
        /// This is the same list the random pickers iterate, so editing it changes draws but not
        /// the two indexes built from it.
        /// </summary>
        public static List<BaseCardData> AllCardDatabase {
            get {
                return allCardDatabase;
            }
        }

        public static Dictionary<string, BaseCardData> AllCardDictionary {
            get {
                return allCardDictionary;
            }
        }

        public static Dictionary<string, List<BaseCardData>> CardsByFilter {
            get {
                return cardsByFilter;
            }
        }

        /// <summary>
        /// Nulls the loaded references, including allCardDatabase, so the next InitializeDatabase
        /// call passes its guard and reloads the tables. Any query made before that reload hits a
        /// null list.
        /// </summary>
        public static void Dispose() {
            rideDatabase = null;
            restoDatabase = null;
            shopDatabase = null;
            coasterStationDatabase = null;
            collectibleDatabase = null;

            propDatabase = null;

            maintenanceDatabase = null;
            infoBoothDatabase = null;
            janitorBoothDatabase = null;

            influenceableDatabase = null;
            placeableDatabase = null;
            bathroomDatabase = null;
            utilityDatabase = null;


            byoCoasterDatabase = null;
            blueprintCoasterDatabase = null;
            coasterDatabase = null;

            coasterTrainDatabase = null;
            coasterBaseSetDatabase = null;
            coasterChainAndBreakDatabase = null;
            coasterSpecialInsertDatabase = null;
            coasterTrainModifierDatabase = null;
            coasterStationModifierDatabase = null;
            coasterPartDatabase = null;

            colorDatabase = null;

            allCardDatabase = null;
            allCardDictionary = null;
            cardsByFilter = null;

            cardPerRarityDatabase = null;

            cardCommonParameterDatabase = null;
            cardRareParameterDatabase = null;
            cardEpicParameterDatabase = null;
            cardLegendaryParameterDatabase = null;
            coasterRecipeDatabase = null;

            buildMenuFilterDatabase = null;
            buildMenuFilterBySubFilter = null;
        }

        public static void InitializeDatabase() {

            // allCardDatabase doubles as the already-loaded flag, so a second call returns at
            // once.
            if(allCardDatabase != null) {
                return;
            }

            // Base tables must load before the combined lists below, which only concatenate these
            // already-filtered lists.
            rideDatabase = InitializeDatabase<RideData>("ParkEntityRides");
            restoDatabase = InitializeDatabase<RestoData>("ParkEntityResto");
            shopDatabase = InitializeDatabase<ShopData>("ParkEntityShop");
            coasterStationDatabase = InitializeDatabase<CoasterStationData>("ParkEntityCoasterBaseStation");

            // Cast re-types references without copying, so the combined lists share card objects
            // with the per-table lists.
            collectibleDatabase = new List<CollectiblePEData>();
            collectibleDatabase.AddRange(rideDatabase.Cast<CollectiblePEData>());
            collectibleDatabase.AddRange(restoDatabase.Cast<CollectiblePEData>());
            collectibleDatabase.AddRange(shopDatabase.Cast<CollectiblePEData>());
            collectibleDatabase.AddRange(coasterStationDatabase.Cast<CollectiblePEData>());

            bathroomDatabase = InitializeDatabase<BathroomData>("ParkEntityToilet");

            propDatabase = InitializeDatabase<PropData>("ParkEntityProp");

            maintenanceDatabase = InitializeDatabase<MaintenanceData>("ParkEntityMaintenance");
            infoBoothDatabase = InitializeDatabase<InfoBoothData>("ParkEntityInfo");
            janitorBoothDatabase = InitializeDatabase<JanitorBoothData>("ParkEntityJanitor");

            influenceableDatabase = new List<InfluenceablePEData>();
            influenceableDatabase.AddRange(propDatabase.Cast<InfluenceablePEData>());
            influenceableDatabase.AddRange(maintenanceDatabase.Cast<InfluenceablePEData>());
            influenceableDatabase.AddRange(infoBoothDatabase.Cast<InfluenceablePEData>());
            influenceableDatabase.AddRange(janitorBoothDatabase.Cast<InfluenceablePEData>());

            // Collectibles go first so that ride indices stay aligned with rideDatabase.
            placeableDatabase = new List<BaseParkEntityData>();
            placeableDatabase.AddRange(collectibleDatabase.Cast<BaseParkEntityData>());
            placeableDatabase.AddRange(bathroomDatabase.Cast<BaseParkEntityData>());
            placeableDatabase.AddRange(influenceableDatabase.Cast<BaseParkEntityData>());

            // Bathrooms and booths appear both here and in placeableDatabase.
            utilityDatabase = new List<BaseParkEntityData>();
            utilityDatabase.AddRange(bathroomDatabase.Cast<BaseParkEntityData>());
            utilityDatabase.AddRange(maintenanceDatabase.Cast<BaseParkEntityData>());
            utilityDatabase.AddRange(infoBoothDatabase.Cast<BaseParkEntityData>());
            utilityDatabase.AddRange(janitorBoothDatabase.Cast<BaseParkEntityData>());

            byoCoasterDatabase = InitializeDatabase<BYOCoasterData>("ParkEntityCoasterBYO");
            blueprintCoasterDatabase = InitializeDatabase<BlueprintCoasterData>("ParkEntityCoasterBlueprint");

            coasterDatabase = new List<BaseCoasterData>();
            coasterDatabase.AddRange(byoCoasterDatabase.Cast<BaseCoasterData>());
            coasterDatabase.AddRange(blueprintCoasterDatabase.Cast<BaseCoasterData>());

            coasterTrainDatabase = InitializeDatabase<CoasterTrainData>("ParkEntityCoasterBaseTrain");
            coasterBaseSetDatabase = InitializeDatabase<CoasterBaseSetData>("ParkEntityCoasterBaseSet");
            coasterChainAndBreakDatabase = InitializeDatabase<CoasterChainAndBreakData>("ParkEntityCoasterChainAndBrake");
            coasterSpecialInsertDatabase = InitializeDatabase<CoasterSpecialInsertData>("ParkEntityCoasterSpecialInsert");
            coasterTrainModifierDatabase = InitializeDatabase<CoasterTrainModifierData>("ParkEntityCoasterTrain");
            coasterStationModifierDatabase = InitializeDatabase<CoasterStationModifierData>("ParkEntityCoasterStation");

            coasterPartDatabase = new List<BaseCardData>();
            coasterPartDatabase.AddRange(coasterStationDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterBaseSetDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterChainAndBreakDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterTrainDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterSpecialInsertDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterTrainModifierDatabase.Cast<BaseCardData>().ToList());
            coasterPartDatabase.AddRange(coasterStationModifierDatabase.Cast<BaseCardData>().ToList());


            colorDatabase = InitializeDatabase<ColorData>("ParkEntityColor");


            // Reads through the properties, which return the fields just assigned above.
            propMenuDatabase = new List<BaseCardData>();
            propMenuDatabase.AddRange(PropDatabase.Cast<BaseCardData>());
            propMenuDatabase.AddRange(ColorDatabase.Cast<BaseCardData>());
           

            // The order of addition has no effect on the weighted draws, whose odds depend only on
            // the weights.
            allCardDatabase = new List<BaseCardData>();
            allCardDatabase.AddRange(byoCoasterDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(blueprintCoasterDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(placeableDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterTrainDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterBaseSetDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterChainAndBreakDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterSpecialInsertDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(colorDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterTrainModifierDatabase.Cast<BaseCardData>().ToList());
            allCardDatabase.AddRange(coasterStationModifierDatabase.Cast<BaseCardData>().ToList());

            allCardDictionary = new Dictionary<string, BaseCardData>();
            cardsByFilter = new Dictionary<string, List<BaseCardData>>();

            // Builds both indexes in one pass. A null identificationName or filter makes the
            // dictionary calls throw, as does a repeated identificationName on Add.
            // allCardDatabase is already set by then, so a later call would return at the guard.
            for(int i = 0, c = allCardDatabase.Count; i < c; i++) {
                BaseCardData card = allCardDatabase[i];

                allCardDictionary.Add(card.identificationName, card);

                string filter = card.filter;
                // The first card with a given filter value creates that group's list.
                if(!cardsByFilter.ContainsKey(filter)) {
                    cardsByFilter.Add(filter, new List<BaseCardData>());
                }
                cardsByFilter[filter].Add(card);
            }
            

            // The naming manager receives coasters, rides, restaurants, shops, bathrooms and the
            // three booth kinds. Props, stations, coaster parts and colors are not passed.
            List<BaseCardData> list = new List<BaseCardData>();
            list.AddRange(coasterDatabase.Cast<BaseCardData>());
            list.AddRange(rideDatabase.Cast<BaseCardData>());
            list.AddRange(restoDatabase.Cast<BaseCardData>());
            list.AddRange(shopDatabase.Cast<BaseCardData>());
            list.AddRange(bathroomDatabase.Cast<BaseCardData>());
            list.AddRange(maintenanceDatabase.Cast<BaseCardData>());
            list.AddRange(infoBoothDatabase.Cast<BaseCardData>());
            list.AddRange(janitorBoothDatabase.Cast<BaseCardData>());
            ParkEntityNamingManager.Instance.InitializeFromDatabase(list);

            // These loads run only on the first initialization, after the guard.
            LoadUpgradeDatabase();
            LoadCoasterRecipeDatabase();
            LoadBuildMenuFilterDatabase();
        }
        

        /// <summary>
        /// Reads the named table and removes rows whose isIn is false, walking from the end so each
        /// RemoveAt shifts only entries already checked. For example, flags [true, false, false]
        /// remove index 2, then index 1, leaving one card. The list GameDataManager returns is
        /// trimmed in place and returned.
        /// </summary>
        public static List<T> InitializeDatabase<T>(string databaseName) where T : BaseCardData {
            List<T> list = GameDataManager.GetListFromDatabase<T>(databaseName);            
            for(int i = list.Count - 1; i >= 0; i--) {
                if(!list[i].isIn) {
                    list.RemoveAt(i);
                }
            }            
            return list;
        }

        /// <summary>
        /// Returns null for a null or unknown name instead of throwing; InitializeDatabase must
        /// have run first.
        /// </summary>
        public static BaseCardData GetCardByIdentificationName(string identificationName) {
            if(identificationName != null && allCardDictionary.ContainsKey(identificationName)) {
                return allCardDictionary[identificationName];
            }
            return null;
        }

        /// <summary>
        /// Returns the shared group list itself, so adding to or removing from it changes the
        /// index. Returns null for a null or unknown filter.
        /// </summary>
        public static List<BaseCardData> GetCardsByFilter(string filter) {
            if(filter != null && cardsByFilter.ContainsKey(filter)) {
                return cardsByFilter[filter];
            }
            return null;
        }

        /// <summary>
        /// Single-pass weighted draw. Each eligible card replaces the current pick when
        /// Random.Range(0, sum + weight), whose integer upper bound is exclusive, lands at or above
        /// the previous sum; that chance is weight/(sum + weight), so each card ends up chosen with
        /// chance weight/total. Example: with weights 3 then 1, the first card is always taken and
        /// the second replaces it only on a roll of 3 out of 0..3, one time in four. Here the pack
        /// changes weights only.
        /// </summary>
        public static BaseCardData GetWeightedRandomCard(CardPack cardPackData = null) {
            BaseCardData card = null;
            int sumOfWeights = 0;
            for(int i = 0, c = allCardDatabase.Count; i < c; i++) {
                BaseCardData newCard = allCardDatabase[i];

                // Inline filter: level gate, current season only, and no achievement-locked cards.
                // The pack's exclusion flags and season are not checked, and the result is null
                // when nothing passes.
                if(Evrivik.RCTM.Player.Account.Instance.PlayerLevel < newCard.levelUnlock) continue;

                if(newCard.seasonal != string.Empty && newCard.seasonal != SeasonalManager.Instance.Seasonal) continue;

                if(newCard.achievementUnlock != string.Empty) continue;

                int weight = newCard.GetWeight(cardPackData);
                // Once sumOfWeights is positive, a zero-weight card can never win, because the
                // roll stays below sumOfWeights.
                if(UnityEngine.Random.Range(0, sumOfWeights + weight) >= sumOfWeights) {
                    card = newCard;
                }
                sumOfWeights += weight;
            }
            return card;
        }

        /// <summary>
        /// Same draw, restricted to one rarity and to cards passing IsInclude; Special cards are
        /// skipped when GetCard() returns non-null.
        /// </summary>
        public static BaseCardData GetWeightedRandomCardOfRarity(CardRarityEnum rarity, CardPack cardPackData = null) {
            BaseCardData card = null;
            int sumOfWeights = 0;
            for(int i = 0, c = allCardDatabase.Count; i < c; i++) {
                BaseCardData newCard = allCardDatabase[i];
                if(newCard.cardRarity != rarity) continue;
                if(!IsInclude(newCard, cardPackData)) continue;
                if(newCard.cardRarity == CardRarityEnum.Special && newCard.GetCard() != null) continue;

                int weight = newCard.GetWeight(cardPackData);
                if(UnityEngine.Random.Range(0, sumOfWeights + weight) >= sumOfWeights) {
                    card = newCard;
                }
                sumOfWeights += weight;
            }
            // A seasonal pack that matched nothing is retried once with no pack, which drops its
            // season, exclusions and weight changes. The null-pack call cannot recurse again, so
            // the result is still null if that retry also finds nothing.
            if(cardPackData != null && cardPackData.seasonal != null && cardPackData.seasonal != string.Empty && card == null) {
                card = GetWeightedRandomCardOfRarity(rarity, null);
            }
            return card;
        }

        /// <summary>
        /// Draws from allCardDatabase among cards whose runtime type is T or a subclass of it.
        /// </summary>
        public static BaseCardData GetWeightedRandomCardOfType<T>(CardPack cardPackData = null) where T : BaseCardData {
            return GetWeightedRandomCardOfType<T,BaseCardData>(allCardDatabase, cardPackData);
        }

        /// <summary>
        /// Same draw over a caller-supplied list of base cards.
        /// </summary>
        public static BaseCardData GetWeightedRandomBaseCardOfType<T>(List<BaseCardData> list, CardPack cardPackData = null) where T : BaseCardData {
            return GetWeightedRandomCardOfType<T, BaseCardData>(list, cardPackData);
        }

        /// <summary>
        /// Generic core: TT is the list's element type and T the subtype wanted; the draw and
        /// fallback match the rarity version.
        /// </summary>
        public static BaseCardData GetWeightedRandomCardOfType<T, TT>(List<TT> list, CardPack cardPackData = null) where T : BaseCardData where TT : BaseCardData {

            BaseCardData card = null;
            int sumOfWeights = 0;

            for(int i = 0, c = list.Count; i < c; i++) {
                TT newCard = list[i];

                // The is test admits T and its subclasses and skips null entries.
                if(!(newCard is T)) continue;

                if(!IsInclude(newCard, cardPackData)) continue;

                int weight = newCard.GetWeight(cardPackData);

                if(UnityEngine.Random.Range(0, sumOfWeights + weight) >= sumOfWeights) {
                    card = newCard;
                }

                sumOfWeights += weight;
            }

            // Same one-level fallback as the rarity draw, keeping the same list and type filter.
            if(cardPackData != null && cardPackData.seasonal != null && cardPackData.seasonal != string.Empty && card == null) {
                card = GetWeightedRandomCardOfType<T, TT>(list, null);
            }

            return card;
        }

        /// <summary>
        /// Checks run in order, and the first failing one rejects the card. Example: a pack with
        /// season A while the current season is B. A card of season A passes the pack check but
        /// fails the current-season check, and an unseasoned card fails the pack check. The draw
        /// then returns null and falls back to the no-pack retry.
        /// </summary>
        public static bool IsInclude(BaseCardData card, CardPack cardPackData = null) {
            // A level-locked card survives only if it is a Color card and the pack has a non-zero
            // forcedColor; every later check still applies to it.
            if(Evrivik.RCTM.Player.Account.Instance.PlayerLevel < card.levelUnlock) {
                if(card.cardType != CardTypeEnum.Color || cardPackData == null || cardPackData.forcedColor == 0) {
                    return false;
                }
            }

            // A pack with a season admits only cards of exactly that season, so unseasoned cards
            // are rejected.
            if(cardPackData != null) {
                if(cardPackData.seasonal != null && cardPackData.seasonal != string.Empty && card.seasonal != cardPackData.seasonal) {
                    return false;
                }
            }

            // Apart from any pack, a card with a season must also match the current season.
            if(card.seasonal != string.Empty && card.seasonal != SeasonalManager.Instance.Seasonal) {
                return false;
            }

            // Cards tied to an achievement never enter a pack-aware draw.
            if(card.achievementUnlock != null && card.achievementUnlock != string.Empty) {
                return false;
            }

            if(card.cardType == CardTypeEnum.Color && card.GetCard() != null) {
                return false;
            }

            // Per-type exclusion flags of the pack; each flag rejects only its own CardTypeEnum
            // value.
            if(cardPackData != null) {
                if(cardPackData.excludeBaseSet && card.cardType == CardTypeEnum.BaseSet) {
                    return false;
                }
                if(cardPackData.excludeBlueprint && card.cardType == CardTypeEnum.Blueprint) {
                    return false;
                }
                if((cardPackData.excludeColor || card.GetCard() != null) && card.cardType == CardTypeEnum.Color) {
                    return false;
                }
                if(cardPackData.excludeFlatRide && card.cardType == CardTypeEnum.FlatRide) {
                    return false;
                }
                if(cardPackData.excludeProp && card.cardType == CardTypeEnum.Prop) {
                    return false;
                }
                if(cardPackData.excludeResto && card.cardType == CardTypeEnum.Resto) {
                    return false;
                }
                if(cardPackData.excludeShop && card.cardType == CardTypeEnum.Shop) {
                    return false;
                }
                if(cardPackData.excludeSpecialnsert && card.cardType == CardTypeEnum.SpecialInsert) {
                    return false;
                }
                if(cardPackData.excludeStation && card.cardType == CardTypeEnum.Station) {
                    return false;
                }
                if(cardPackData.excludeTrain && card.cardType == CardTypeEnum.Train) {
                    return false;
                }
                if(cardPackData.excludeUtilities && card.cardType == CardTypeEnum.Utilities) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Loads the per-rarity upgrade tables into separate lists, without isIn filtering.
        /// </summary>
        public static void LoadUpgradeDatabase() {
            cardPerRarityDatabase = GameDataManager.GetListFromDatabase<CardPerRarityData>("CardPerRarity");

            cardCommonParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("CommonCardParameter");
            cardRareParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("RareCardParameter");
            cardEpicParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("EpicCardParameter");
            cardLegendaryParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("LegendaryCardParameter");
        }

        public static void LoadCoasterRecipeDatabase() {
            coasterRecipeDatabase = GameDataManager.GetListFromDatabase<CoasterRecipe>("CoasterRecipe");
        }

        /// <summary>
        /// Indexes the filters by subFilter; a repeated subFilter makes Add throw, and so does a
        /// null one used as a key.
        /// </summary>
        public static void LoadBuildMenuFilterDatabase() {
            buildMenuFilterDatabase = GameDataManager.GetListFromDatabase<BuildMenuFilter>("BuildMenuFilter");
            buildMenuFilterBySubFilter = new Dictionary<string, BuildMenuFilter>();
            for(int i = 0, c = buildMenuFilterDatabase.Count; i < c; i++) {
                buildMenuFilterBySubFilter.Add(buildMenuFilterDatabase[i].subFilter, buildMenuFilterDatabase[i]);
            }
        }

        /// <summary>
        /// Counts rides with this filter that are neither seasonal nor achievement-locked. The
        /// flags are read from placeableDatabase at the same index, which holds the same ride
        /// object because placeableDatabase starts with rideDatabase. Example: three rides with
        /// filters [X, Y, X], the third seasonal, give a count of 1 for X.
        /// </summary>
        public static int GetRideCountByType(string type) {
            int count = 0;
            // c runs from 0 to the last index; i serves only as the upper bound.
            for(int i = rideDatabase.Count - 1, c = 0; c <= i; c++) {
                if(rideDatabase[c].filter == type) {
                    if(!(string.IsNullOrEmpty(placeableDatabase[c].seasonal) && string.IsNullOrEmpty(placeableDatabase[c].achievementUnlock))) continue;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Derived from the CoasterTypeEnum values, not from the loaded coaster cards, so isIn,
        /// level and season play no part.
        /// </summary>
        public static int GetCoasterCount() {
            int count = 0;
            Array coasterTypes = Enum.GetValues(typeof(CoasterTypeEnum));
            count = coasterTypes.Length - 2;

            return count;
        }

        /// <summary>
        /// Counts placeables whose seasonal and achievementUnlock are both null or empty; the only
        /// other filter is the isIn check applied at load.
        /// </summary>
        public static int GetRegularPlaceableItemsCount() {
            int count = 0;
            for(int i = placeableDatabase.Count - 1, c = 0; c <= i; c++) {
                if(!(string.IsNullOrEmpty(placeableDatabase[c].seasonal) && string.IsNullOrEmpty(placeableDatabase[c].achievementUnlock))) continue;

                count++;
            }
            return count;
        }

        /// <summary>
        /// Unlike GetCardByIdentificationName, this does no null check, so a null name throws from
        /// ContainsKey. A name that belongs to another card kind returns null.
        /// </summary>
        public static CoasterSpecialInsertData GetSpecialtyPieceData(string identificationName) {
            if(allCardDictionary.ContainsKey(identificationName)) {
                BaseCardData card = allCardDictionary[identificationName];
                if(card is CoasterSpecialInsertData) {
                    return (CoasterSpecialInsertData)card;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search that matches both coaster type and file; the first hit in table order
        /// wins, and the result is null when nothing matches.
        /// </summary>
        public static string BestGuessSpecialtyPieceId(string file, CoasterTypeEnum coasterType) {

            for(int i = 0; i < CoasterSpecialInsertDatabase.Count; i++) {
                CoasterSpecialInsertData data = CoasterSpecialInsertDatabase[i];
                if(data.coasterType == coasterType && data.file == file) {
                    return CoasterSpecialInsertDatabase[i].identificationName;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Row of the CardPerRarity table, read into cardPerRarityDatabase by LoadUpgradeDatabase.
    /// </summary>
    [System.Serializable]
    public class CardPerRarityData {

        public CardRarityEnum rarity;
        public int levelAmount;
        public int goldValue;
    }
};
