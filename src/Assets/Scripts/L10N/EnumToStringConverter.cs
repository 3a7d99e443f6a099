/*
 * Maps game enum values to display text by looking up fixed localization keys through
 * Localization.Instance. Each method is a switch in which None, and any value without a case,
 * returns string.Empty instead of a key. GetLocalizedString returns the key itself when it has no
 * entry, so a missing translation shows the raw key text, not an empty string. Lookups happen at
 * call time, so results follow the language loaded at that moment, and callers must ask again
 * after LanguageChanged. Several enum values can share a key, so different inputs can produce
 * identical text.
 */
namespace Evrivik.RCTM.L10N
{
    using AI.Peeps;
    using GeneratedEnums;
    /// <summary>
    /// Every member is static, so the class keeps no state between calls.
    /// </summary>
    public class EnumToStringConverter
    {
        /// <summary>
        /// Gives the singular rarity label. Callers can test for an empty result to detect None or
        /// an unknown rarity.
        /// </summary>
        public static string GetStringValueForCardRarity(CardRarityEnum rarity)
        {
            switch(rarity)
            {
                case CardRarityEnum.Common: return Localization.Instance.GetLocalizedString("enum__card_rarity__common");
                case CardRarityEnum.Epic: return Localization.Instance.GetLocalizedString("enum__card_rarity__epic");
                case CardRarityEnum.Legendary: return Localization.Instance.GetLocalizedString("enum__card_rarity__legendary");
                case CardRarityEnum.Rare: return Localization.Instance.GetLocalizedString("enum__card_rarity__rare");
                case CardRarityEnum.None: // NOTE: Fallthrough. Returns string.empty
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same case list as GetStringValueForCardRarity but with plural keys. A rarity
        /// added to one method needs a matching case in the other, or one form shows text and the
        /// other shows nothing.
        /// </summary>
        public static string GetPluralStringValueForCardRarity(CardRarityEnum rarity)
        {
            switch(rarity)
            {
                case CardRarityEnum.Common: return Localization.Instance.GetLocalizedString("enum__plural__card_rarity__common");
                case CardRarityEnum.Epic: return Localization.Instance.GetLocalizedString("enum__plural__card_rarity__epic");
                case CardRarityEnum.Legendary: return Localization.Instance.GetLocalizedString("enum__plural__card_rarity__legendary");
                case CardRarityEnum.Rare: return Localization.Instance.GetLocalizedString("enum__plural__card_rarity__rare");
                case CardRarityEnum.None: // NOTE: Fallthrough. Returns string.empty
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Thirteen card types have keys. A type added to CardTypeEnum without a case here falls to
        /// default and displays as an empty string.
        /// </summary>
        public static string GetStringValueForCardType(CardTypeEnum cardType)
        {
            switch(cardType)
            {
                case CardTypeEnum.BaseSet: return Localization.Instance.GetLocalizedString("enum__card_type__base_set");
                case CardTypeEnum.Blueprint: return Localization.Instance.GetLocalizedString("enum__card_type__blueprint");
                case CardTypeEnum.BYO: return Localization.Instance.GetLocalizedString("enum__card_type__byo");
                case CardTypeEnum.Color: return Localization.Instance.GetLocalizedString("enum__card_type__color");
                case CardTypeEnum.FlatRide: return Localization.Instance.GetLocalizedString("enum__card_type__flat_ride");
                case CardTypeEnum.Prop: return Localization.Instance.GetLocalizedString("enum__card_type__prop");
                case CardTypeEnum.Resto: return Localization.Instance.GetLocalizedString("enum__card_type__resto");
                case CardTypeEnum.Shop: return Localization.Instance.GetLocalizedString("enum__card_type__shop");
                case CardTypeEnum.SpecialInsert: return Localization.Instance.GetLocalizedString("enum__card_type__special_insert");
                case CardTypeEnum.Station: return Localization.Instance.GetLocalizedString("enum__card_type__station");
                case CardTypeEnum.TrackModifier: return Localization.Instance.GetLocalizedString("enum__card_type__track_modifier");
                case CardTypeEnum.Train: return Localization.Instance.GetLocalizedString("enum__card_type__train");
                case CardTypeEnum.Utilities: return Localization.Instance.GetLocalizedString("enum__card_type__utilities");
                case CardTypeEnum.None: // NOTE: Fallthrough. Returns string.empty
                default: return string.Empty;
            }
        }

        /// <summary>
        /// CoasterTypeEnum.Color uses its own coaster key, separate from the card-type colour key,
        /// so the two can be translated differently.
        /// </summary>
        public static string GetStringValueForCoasterType(CoasterTypeEnum coasterType)
        {
            switch(coasterType)
            {
                case CoasterTypeEnum.Accelerator: return Localization.Instance.GetLocalizedString("enum__coaster_type__accelerator");
                case CoasterTypeEnum.Color: return Localization.Instance.GetLocalizedString("enum__coaster_type__color");
                case CoasterTypeEnum.Dive: return Localization.Instance.GetLocalizedString("enum__coaster_type__dive");
                case CoasterTypeEnum.Hyper: return Localization.Instance.GetLocalizedString("enum__coaster_type__hyper");
                case CoasterTypeEnum.Inverted: return Localization.Instance.GetLocalizedString("enum__coaster_type__inverted");
                case CoasterTypeEnum.Metallic: return Localization.Instance.GetLocalizedString("enum__coaster_type__metallic");
                case CoasterTypeEnum.Winged: return Localization.Instance.GetLocalizedString("enum__coaster_type__winged");
                case CoasterTypeEnum.Wooden: return Localization.Instance.GetLocalizedString("enum__coaster_type__wooden");
                case CoasterTypeEnum.None: // NOTE: Fallthrough. Returns string.Empty
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Each of the six price bands has its own key, and None or an unlisted band gives an empty
        /// string.
        /// </summary>
        public static string GetStringForEntrancePriceBonusType(EntrancePriceBonusTypeEnum entrancePriceBonus)
        {
            switch(entrancePriceBonus)
            {
                case EntrancePriceBonusTypeEnum.VeryCheap: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__very_cheap");
                case EntrancePriceBonusTypeEnum.Cheap: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__cheap");
                case EntrancePriceBonusTypeEnum.GoodValue: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__good_value");
                case EntrancePriceBonusTypeEnum.Expensive: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__expensive");
                case EntrancePriceBonusTypeEnum.VeryExpensive: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__very_expensive");
                case EntrancePriceBonusTypeEnum.TooExpensive: return Localization.Instance.GetLocalizedString("enum__entrance_price_bonus__too_expensive");
                case EntrancePriceBonusTypeEnum.None: // NOTE: Fallthrough. Returns string.empty.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Collapses the six age profiles into three labels. KidLow and KidMedium show kid,
        /// TeenHigh and TeenVeryHigh show teen, and AdultMedium and AdultHigh show adult.
        /// </summary>
        public static string GetStringForPeepAgeType(PeepAgeProfileTypeEnum peepProfileType)
        {
            switch(peepProfileType)
            {
                case PeepAgeProfileTypeEnum.KidLow: // NOTE: Fallthrough. 
                case PeepAgeProfileTypeEnum.KidMedium: return Localization.Instance.GetLocalizedString("enum__age_type__kid");
                case PeepAgeProfileTypeEnum.TeenHigh: // NOTE: Fallthrough. 
                case PeepAgeProfileTypeEnum.TeenVeryHigh: return Localization.Instance.GetLocalizedString("enum__age_type__teen");
                case PeepAgeProfileTypeEnum.AdultMedium: // NOTE: Fallthrough. 
                case PeepAgeProfileTypeEnum.AdultHigh: return Localization.Instance.GetLocalizedString("enum__age_type__adult");
                case PeepAgeProfileTypeEnum.None: // NOTE: Fallthrough. Returns string.empty.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Reads the intensity part of the same age profiles. KidLow gives low, KidMedium and
        /// AdultMedium give medium, TeenHigh and AdultHigh give high, and TeenVeryHigh gives very
        /// high. No profile maps to the extreme key.
        /// </summary>
        public static string GetStringForPeepFavoriteIntensity(PeepAgeProfileTypeEnum peepProfileType)
        {
            switch(peepProfileType)
            {
                case PeepAgeProfileTypeEnum.KidLow: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__low");
                case PeepAgeProfileTypeEnum.KidMedium: // NOTE: Fallthrough.
                case PeepAgeProfileTypeEnum.AdultMedium: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__medium");
                case PeepAgeProfileTypeEnum.TeenHigh: // NOTE: Fallthrough.
                case PeepAgeProfileTypeEnum.AdultHigh: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__high");
                case PeepAgeProfileTypeEnum.TeenVeryHigh: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__veryhigh");
                case PeepAgeProfileTypeEnum.None: // NOTE: Fallthrough. Returns string.empty.
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same intensity keys as GetStringForPeepFavoriteIntensity, so a peep profile and
        /// a ride at the same level show identical text. The extreme label is reached only through
        /// this method. There is no None case, so every unlisted value goes to default.
        /// </summary>
        public static string GetStringForRideIntensity(PeepCategory.RidePreference rideIntensity)
        {
            switch(rideIntensity)
            {
                case PeepCategory.RidePreference.Low: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__low");
                case PeepCategory.RidePreference.Medium: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__medium");
                case PeepCategory.RidePreference.High: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__high");
                case PeepCategory.RidePreference.VeryHigh: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__veryhigh");
                case PeepCategory.RidePreference.Extreme: return Localization.Instance.GetLocalizedString("enum__intensity_type_preference__extreme");
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Six food types have keys, and None or an unlisted type gives an empty string for the
        /// caller to handle.
        /// </summary>
        public static string GetStringForFoodType(FoodTypeEnum foodType)
        {
            switch(foodType)
            {
                case FoodTypeEnum.Asian: return Localization.Instance.GetLocalizedString("enum__food_type__asian");
                case FoodTypeEnum.FastFood: return Localization.Instance.GetLocalizedString("enum__food_type__fastfood");
                case FoodTypeEnum.Healthy: return Localization.Instance.GetLocalizedString("enum__food_type__healthy");
                case FoodTypeEnum.Italian: return Localization.Instance.GetLocalizedString("enum__food_type__italian");
                case FoodTypeEnum.Mexican: return Localization.Instance.GetLocalizedString("enum__food_type__mexican");
                case FoodTypeEnum.Sweets: return Localization.Instance.GetLocalizedString("enum__food_type__sweets");
                case FoodTypeEnum.None: // NOTE: Fallthrough
                default: return string.Empty;
            }
        }
    }
}
