/*
 * Tracks a peep's three needs (fun, satiety and hygiene), each a Need holding a percentage and the
 * card types that can satisfy it, and ranks them as minimum, middle and maximum. AddValuesToNeeds
 * and SetNeedsToValues change the values, clamp them and then re-rank through
 * UpdateMaxMinMiddleValues; the GetMin, GetMiddle and GetMaxNeedEntityTypes methods return the
 * card types for the ranked needs. The ranking reads thresholds from SimulationParameters, so
 * hygiene or satiety at or above its threshold is not put first. CalculateNeedsSatisfaction is a
 * separate static calculation that turns raw values into 0 to 100 sub-scores and their average.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class Needs
    {
        public enum NeedType
        {
            Fun,
            Satiety,
            Hygiene
        }

        /// <summary>
        /// Holds exactly one Need per NeedType; every constructor adds all three, so lookups by key
        /// never miss.
        /// </summary>
        private Dictionary<NeedType, Need> needsTable;

        /// <summary>
        /// Starts with all needs at 100 and sets the ranking by hand. This is the same order
        /// UpdateMaxMinMiddleValues gives for three equal values: ties put Fun first, then Satiety,
        /// then Hygiene.
        /// </summary>
        public Needs()
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Hygiene, new Need(new CardTypeEnum[] { CardTypeEnum.Utilities }));
            needsTable.Add(NeedType.Satiety, new Need(new CardTypeEnum[] { CardTypeEnum.Resto }));
            needsTable.Add(NeedType.Fun, new Need(new CardTypeEnum[] { CardTypeEnum.BYO, CardTypeEnum.Blueprint,
                CardTypeEnum.FlatRide, CardTypeEnum.Shop }));

            maxNeed = NeedType.Hygiene;
            middleNeed = NeedType.Satiety;
            minNeed = NeedType.Fun;
        }

        /// <summary>
        /// The given values are stored as they are, without ClampNeed, and the needs are then
        /// ranked.
        /// </summary>
        public Needs(float fun, float hygiene, float satiety)
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Fun, new Need(new CardTypeEnum[] { CardTypeEnum.BYO, CardTypeEnum.Blueprint,
                CardTypeEnum.FlatRide, CardTypeEnum.Shop }));
            needsTable.Add(NeedType.Satiety, new Need(new CardTypeEnum[] { CardTypeEnum.Resto }));
            needsTable.Add(NeedType.Hygiene, new Need(new CardTypeEnum[] { CardTypeEnum.Utilities }));


            needsTable[NeedType.Fun].Percentage = fun;
            needsTable[NeedType.Satiety].Percentage = satiety;
            needsTable[NeedType.Hygiene].Percentage = hygiene;

            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Builds new Need objects and copies only the three percentages, so changing the copy does
        /// not change the source.
        /// </summary>
        public Needs(Needs from)
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Fun, new Need(new CardTypeEnum[] { CardTypeEnum.BYO, CardTypeEnum.Blueprint,
                CardTypeEnum.FlatRide, CardTypeEnum.Shop }));
            needsTable.Add(NeedType.Satiety, new Need(new CardTypeEnum[] { CardTypeEnum.Resto }));
            needsTable.Add(NeedType.Hygiene, new Need(new CardTypeEnum[] { CardTypeEnum.Utilities }));

            needsTable[NeedType.Fun].Percentage = from.Fun;
            needsTable[NeedType.Satiety].Percentage = from.Satiety;
            needsTable[NeedType.Hygiene].Percentage = from.Hygiene;

            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Puts every need back to 100 and restores the same tie ordering the default constructor
        /// uses, without going through the threshold checks.
        /// </summary>
        public void RestartNeeds()
        {
            needsTable[NeedType.Fun].Percentage = Need.Max_Need_Value;
            needsTable[NeedType.Satiety].Percentage = Need.Max_Need_Value;
            needsTable[NeedType.Hygiene].Percentage = Need.Max_Need_Value;

            maxNeed = NeedType.Hygiene;
            middleNeed = NeedType.Satiety;
            minNeed = NeedType.Fun;
        }

        public float Fun
        {
            get
            {
                return needsTable[NeedType.Fun].Percentage;
            }

        }

        public float Satiety
        {
            get
            {
                return needsTable[NeedType.Satiety].Percentage;
            }

        }

        public float Hygiene
        {
            get
            {
                return needsTable[NeedType.Hygiene].Percentage;
            }

        }

        /// <summary>
        /// Adds the values to the needs, so negative values wear them down. Each result is clamped
        /// to the range -1 to 100 before re-ranking; for example, fun at 5 plus -10 is stored as
        /// -1.
        /// </summary>
        public void AddValuesToNeeds(float Fun, float Hygiene, float Satiety)
        {
            needsTable[NeedType.Hygiene].Percentage += Hygiene;
            needsTable[NeedType.Fun].Percentage += Fun;
            needsTable[NeedType.Satiety].Percentage += Satiety;

            ClampNeed(needsTable[NeedType.Hygiene]);
            ClampNeed(needsTable[NeedType.Fun]);
            ClampNeed(needsTable[NeedType.Satiety]);

            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Overwrites all three needs, then clamps and re-ranks them the same way AddValuesToNeeds
        /// does.
        /// </summary>
        public void SetNeedsToValues(float Fun, float Hygiene, float Satiety)
        {
            needsTable[NeedType.Hygiene].Percentage = Hygiene;
            needsTable[NeedType.Fun].Percentage = Fun;
            needsTable[NeedType.Satiety].Percentage = Satiety;

            ClampNeed(needsTable[NeedType.Hygiene]);
            ClampNeed(needsTable[NeedType.Fun]);
            ClampNeed(needsTable[NeedType.Satiety]);

            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// The Max call raises the value to at least -1 first, and the Min call then caps it at
        /// 100.
        /// </summary>
        protected void ClampNeed(Need need)
        {
            need.Percentage = Math.Max(Need.Min_Need_Value, need.Percentage);
            need.Percentage = Math.Min(Need.Max_Need_Value, need.Percentage);
        }

        /// <summary>
        /// Sorts the three needs from lowest to highest value, then applies the threshold rules so
        /// that a need which is already good enough gives up the lowest slot. The result is stored
        /// in minNeed, middleNeed and maxNeed.
        /// </summary>
        protected void UpdateMaxMinMiddleValues()
        {
            PeepNeedThresholdData needThresholds = SimulationParameters.GetPeepNeedThresholdData();

            float funValue = needsTable[NeedType.Fun].Percentage;
            float satietyValue = needsTable[NeedType.Satiety].Percentage;
            float hygieneValue = needsTable[NeedType.Hygiene].Percentage;

            NeedType minType;
            NeedType middleType;
            NeedType maxType;

            // The comparisons use <=, so on ties Fun comes before Satiety and Hygiene, and Satiety
            // comes before Hygiene.
            if (funValue <= satietyValue)
            {
                if (funValue <= hygieneValue)
                {
                    minType = NeedType.Fun;
                    if (satietyValue <= hygieneValue)
                    {
                        middleType = NeedType.Satiety;
                        maxType = NeedType.Hygiene;
                    }
                    else
                    {
                        middleType = NeedType.Hygiene;
                        maxType = NeedType.Satiety;
                    }
                }
                else
                {
                    minType = NeedType.Hygiene;
                    middleType = NeedType.Fun;
                    maxType = NeedType.Satiety;
                }
            }
            else
            {
                if (satietyValue <= hygieneValue)
                {
                    minType = NeedType.Satiety;
                    if (funValue <= hygieneValue)
                    {
                        middleType = NeedType.Fun;
                        maxType = NeedType.Hygiene;
                    }
                    else
                    {
                        middleType = NeedType.Hygiene;
                        maxType = NeedType.Fun;
                    }
                }
                else
                {
                    minType = NeedType.Hygiene;
                    middleType = NeedType.Satiety;
                    maxType = NeedType.Fun;
                }
            }

            //Hygiene above its threshold is not the most pressing need
            if (minType == NeedType.Hygiene && hygieneValue >= needThresholds.hygiene)
            {
                // Hygiene trades places with the middle need only when it is lowest and still at
                // or above its threshold, so the next need up becomes the one to attend to.
                NeedType swap = minType;
                minType = middleType;
                middleType = swap;
            }

            //Satiety above its threshold gives way to fun
            if (minType == NeedType.Satiety && satietyValue >= needThresholds.food)
            {
                // Satiety can reach the lowest slot here either directly or through the hygiene
                // swap just above. Fun then takes the lowest slot and Satiety moves to whichever
                // slot Fun held. For example, with fun 80, satiety 50, hygiene 90 and a food
                // threshold of 40, the sorted order Satiety, Fun, Hygiene becomes Fun, Satiety,
                // Hygiene.
                minType = NeedType.Fun;

                if (middleType == NeedType.Fun)
                {
                    middleType = NeedType.Satiety;
                }
                else
                {
                    maxType = NeedType.Satiety;
                }
            }

            minNeed = minType;
            middleNeed = middleType;
            maxNeed = maxType;
        }

        /// <summary>
        /// These are written only by the constructors, RestartNeeds and UpdateMaxMinMiddleValues,
        /// and they pick which needsTable entry each getter reads.
        /// </summary>
        private NeedType maxNeed;
        private NeedType middleNeed;
        private NeedType minNeed;

        /// <summary>
        /// Returns the stored array itself, so a caller that edits it changes the card types for
        /// that need.
        /// </summary>
        public CardTypeEnum[] GetMaxNeedEntityTypes()
        {
            return needsTable[maxNeed].RelatedEntityTypes;
        }

        public CardTypeEnum[] GetMinNeedEntityTypes()
        {
            return needsTable[minNeed].RelatedEntityTypes;
        }

        public CardTypeEnum[] GetMiddleNeedEntityTypes()
        {
            return needsTable[middleNeed].RelatedEntityTypes;
        }

        /// <summary>
        /// Fun is clamped to the range 0 to 100. Food and hygiene at or above their thresholds
        /// score a full 100. Below a threshold they lose the shortfall times a factor and are
        /// clamped to the range 0 to 100.
        /// </summary>
        public static void CalculateNeedsSatisfaction(float fun, float food, float hygiene, out float calculatedFun, out float calculatedFood, out float calculatedHygiene, out float calculatedSatisfaction)
        {
            PeepNeedThresholdData needThresholds = SimulationParameters.GetPeepNeedThresholdData();

            if (fun > 100f)
            {
                calculatedFun = 100;
            }
            else if (fun < 0f)
            {
                calculatedFun = 0;
            }
            else
            {
                calculatedFun = fun;
            }

            if (food >= needThresholds.food)
            {
                calculatedFood = 100;
            }
            else
            {
                // For example, with a food threshold of 30, a foodFactor of 2 and food at 20, the
                // shortfall is 10, so the score is 100 - 20 = 80.
                calculatedFood = 100 - ((needThresholds.food - food) * needThresholds.foodFactor);
                if (calculatedFood > 100f)
                {
                    calculatedFood = 100f;
                }
                else if (calculatedFood < 0f)
                {
                    calculatedFood = 0f;
                }
            }

            if (hygiene >= needThresholds.hygiene)
            {
                calculatedHygiene = 100;
            }
            else
            {
                // This follows the same formula as food, using the hygiene threshold and
                // hygieneFactor.
                calculatedHygiene = 100 - ((needThresholds.hygiene - hygiene) * needThresholds.hygieneFactor);
                if (calculatedHygiene > 100f)
                {
                    calculatedHygiene = 100f;
                }
                else if (calculatedHygiene < 0f)
                {
                    calculatedHygiene = 0f;
                }
            }

            // The result is the plain average of the three sub-scores; for example, 100, 80 and 60
            // give 80.
            calculatedSatisfaction = (calculatedFun + calculatedFood + calculatedHygiene) / 3;
            if (calculatedSatisfaction > 100f)
            {
                calculatedSatisfaction = 100;
            }
        }
    }
}
