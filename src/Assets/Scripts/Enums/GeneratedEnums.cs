/*
 * Declares enumerations shared across the game: achievement goals and levels, card types and
 * rarities, currencies, missions, challenges, analytics events, visitor profiles, tutorial popups
 * and more. Each member's integer value comes from its position, so inserting or reordering
 * members renumbers every later member for any code or data that stores the numbers. Tutorial
 * popup members carry attributes from the tutorial namespace. Two of these enumerations have no
 * members.
 */
using Evrivik.RCTM.Tutorial;

namespace Evrivik.RCTM.GeneratedEnums {
	/// <summary>
	/// ParkValue is dispatched by SimulationManager with the park value as its argument, or 0 while
	/// the value is at its floor of 1.
	/// </summary>
	public enum AchievementGoalEnum {
		RideExperience,
		VisitParkAmount,
		ClickPark,
		SpinRoulette,
		CollectRoulette,
		CollectCard,
		UpgradeRide,
		CollectRide,
		SpentBills,
		Earn1000Coins,
		OpenBoxes,
		TournamentRanking,
		DailyGift,
		UseIceCream,
		ParkValue,
		OpeningPark,
		CloneCard,
		ItemsPlaced,
		PrintCard,
		BreakDown,
		SpendCoins,
		GatherCoins,
		PeepBubble,
		CarHonk,
		PeepCount,
		PeepSatisfaction,
		EveryCoasterType,
		EveryJuniorRides,
		EveryFamilyRides,
		EveryThrillRides,
		EveryItems,
		BathroomsCount,
		InfoBoothCount,
		MechanicalCount,
		DecoValue,
		EveryFoodType,
		BadPeepSatisfaction,
		CoasterIntensity,
		CoasterExcitement,
		CoasterNausea,
		PerfectCoaster,
		CoasterLength,
		CoasterHeight,
		CoasterSpeed,
	}
	
	
	/// <summary>
	/// Levels run from Lvl_01 = 0 to Lvl_15 = 14, and COMPLETED follows as 15.
	/// </summary>
	public enum AchievementLevelEnum {
		Lvl_01,
		Lvl_02,
		Lvl_03,
		Lvl_04,
		Lvl_05,
		Lvl_06,
		Lvl_07,
		Lvl_08,
		Lvl_09,
		Lvl_10,
		Lvl_11,
		Lvl_12,
		Lvl_13,
		Lvl_14,
		Lvl_15,
		COMPLETED
	}


	/// <summary>
	/// With no members, the only value is the unnamed default 0.
	/// </summary>
	public enum CardFamilyEnum {
	}
	
	public enum CardRarityEnum {
		None,
		Common,
		Rare,
		Epic,
		Legendary,
		Special,
	}
	
	/// <summary>
	/// SimulationManager skips Prop and Station when computing per-entity throughput. None is
	/// declared last, so its value is 26 and the default of this type is Ride, not None.
	/// </summary>
	public enum CardTypeEnum 
	{
		Ride,
		Path,
		SpecialPath,
		PathDecoration,
		PathWithProps,
		Wall,
		Fence,
		FenceDecoration,
		FenceWithProps,
		Prop,
		Entrance,
		Station,
		Courtyard,
		Lot,
		Ground,
		BaseSet,
		Blueprint,
		BYO,
		Color,
		FlatRide,
		Resto,
		Shop,
		SpecialInsert,
		TrackModifier,
		Train,
		Utilities,
		None,
	}
	
	public enum CariocaAppAnalyticsEventsEnum {
		TokenSent,
	}
	
	public enum CariocaAppAnalyticsInstallEventsEnum {
		Install,
		TokenRequest,
	}
	
	public enum CariocaAppAnalyticsKpisEnum {
		MarketingAgencyTrafficAndCtr,
		ConversionRateInterruption,
		ClientAppInstallConversionRate,
		RetainInstallAcquisitionConversionRatio,
		InterruptionDistributionByPublisherAppAndCountry,
	}
	
	public enum CariocaAppAnalyticsOfferEventsEnum {
		OfferImpression,
		OfferClick,
		VcEarned,
		OfferView,
	}
	
	public enum CariocaAppAnalyticsOffersEnum {
		AppInstallOffer,
		RetainAdsInstall,
	}
	
	public enum ChallengeGoalEnum {
		Score,
		ProximityScore,
		BestProximityScore,
		CollectCash,
		Earn1000Coins,
		ParkEarn,
		VisitPark,
		CreateParks,
		Win,
		Lose,
		ClickPark,
		SpinRoulette,
		OpenBoxes,
		CollectRide,
		OutpostStarAmount,
		UseIceCream,
		GoToEvent,
		SpentBills,
		GoToAR,
		GetAchievement,
		UseActions,	
		OfflinePlay	
	}
	
	public enum ChoiceWeightTypeEnum {
		Ipref,
		Level,
		PriceRatio,
		Recent,
	}
	
	public enum CoasterTypeEnum {
		None,
		Accelerator,
		Color,
		Dive,
		Hyper,
		Inverted,
		Metallic,
		Winged,
		Wooden,
	}
	
	public enum CollectableTypes {
		None,
		Money,
		Gems,
		Roulette,
		RouletteTicket,
		Card,
		GoldenCard,
		SilverCard,
		GemsAndMoney,
	}
	
	public enum CurrencyTypeEnum {
		None,
		Coin,
		Ticket,
		Dollar,
	}
	
	/// <summary>
	/// Has no members, so only the unnamed default 0 exists.
	/// </summary>
	public enum DifficultyEnum {
	}
	
	/// <summary>
	/// SimulationManager's status methods return None when no price bonus entry matches.
	/// </summary>
	public enum EntrancePriceBonusTypeEnum {
		None,
		VeryCheap,
		Cheap,
		GoodValue,
		Expensive,
		VeryExpensive,
		TooExpensive,
		GoodPrice,
		HardEntrance,
		FreeEntry,
	}
	
	public enum EventsGoalEnum {
		Score,
		CollectCash,
		CollectCard,
		SpinRoulette,
		Earn1000Coins,
		OpenBoxes,
		VisitPark,
		ParkEarn,
		GoToEvent,
		ParkValue,
		OfflinePlay,
		Win,
		Lose,
	}
	
	public enum FoodTypeEnum {
		None,
		Asian,
		FastFood,
		Healthy,
		Italian,
		Mexican,
		Sweets,
	}
	
	public enum MarkerDetection {
		None,
		Plane,
		Extras,
		Marker,
		ExtrasWithoutPlane,
		MarkerWithoutPlane,
	}


	public enum MissionActionEnum {
		Place,
		Upgrade,
		AcquireCard,
		CollectBuilding,
		FixRide,
		ConnectPath,
		OpenPack,
		Reach,
		Expand,
		Send,
		Tap,
	}
	
	public enum MissionGoalEnum {
		Any,
		Specific,
		Common,
		Rare,
		Epic,
		Legendary,
		Blueprint,
		BYO,
		FlatRide,
		Prop,
		Resto,
		Shop,
		SpecialInsert,
		Station,
		Train,
		Utilities,
		BaseSet,
		Color,
		Decoration,
		Revenue,
		PeepLoad,
		Satisfaction,
		Influence,
		ParkValue,
		PeepCount,
		PlayerLevel,
		RideCount,
		PeepSatisfaction,
		Coins,
		Friend,
		ThoughtBubble,
	}
	
	public enum MissionTypeEnum {
		Tutorial,
	}
	
	public enum PackTypeEnum {
		Reward,
		Tutorial,
		Daily,
	}
	
	public enum PeepAgeProfileTypeEnum {
		None,
		KidLow,
		KidMedium,
		TeenHigh,
		TeenVeryHigh,
		AdultMedium,
		AdultHigh,
	}
	
	public enum PeepMeterEnum {
		Meter1_0,
		Meter2_0,
		Meter3_0,
		Meter4_0,
		Meter5_0,
		Meter6_0,
		Meter7_0,
		Meter8_0,
		Meter9_0,
		Meter10_0,
	}
	
	public enum RewardIconEnums {
		Money,
		Gem,
		RouletteTicket,
		GoldenCard,
		SilverCard,
	}
	
	/// <summary>
	/// There is no member for zero rotation; Rotation90 has the value 0.
	/// </summary>
	public enum RideRotationEnum {
		Rotation90,
		Rotation180,
		Rotation270,
	}
	
	public enum ShopCategoryEnum {
		None,
		Coins,
		Tickets,
		CardsPack,
		Bundle,
	}
	
	public enum SkinAndWallTypeEnum {
		Gray,
		Nature,
		Desert,
		Ice,
		Ocean,
		Nature2,
		Moon,
		Outpost,
		Lava,
		Mars,
	}
	
	public enum SocialPlatformsEnum {
		Cache,
		Facebook,
		Sapo,
		AndroidGoogle,
		AndroidGoogleP,
	}
	
	public enum TagTypeEnum {
		Fire,
		Water,
		Earth,
		Speed,
		Silver,
		Gold,
		Green,
		Purple,
		Darknes,
		Light,
	}
	
	/// <summary>
	/// Each attribute lists one or two popup names for its member; Default and
	/// MagnifierBoosterPrevious both name Introduction.
	/// </summary>
	public enum TutorialPopupTypeEnum {
		[LinkedTutorialPopups("Introduction")]
		Default,
		[LinkedTutorialPopups("EarnCoinsAndGems","Proximity")]
		Coins,
		[LinkedTutorialPopups("ChallengesEnd")]
		ParkEarn,
		[LinkedTutorialPopups("Introduction")]
		MagnifierBoosterPrevious,
		[LinkedTutorialPopups("NewWorldScore","NewWorldRecord")]
		MagnifierBoosterBestScore,
		[LinkedTutorialPopups("BreakdownExplanation")]
		BrokenRide,
		[LinkedTutorialPopups("CollectCardsExplanation")]
		CardCashCollection,
		[LinkedTutorialPopups("CardExtrasExplanation")]
		Extras,
		[LinkedTutorialPopups("MegaIceCreamExplanation")]
		MultiplierBooster,
		[LinkedTutorialPopups("PeepSatisfactionExplanation")]
		PeepStats,
		[LinkedTutorialPopups("EventsScreenIntroduction")]
		EventIntroduction,
		[LinkedTutorialPopups("Roulette")]
		RouletteIntroduction,
		[LinkedTutorialPopups("RouletteTicket")]
		RouletteTicket,
		[LinkedTutorialPopups("RouletteTicketPack")]
		RouletteTicketPack,
		[LinkedTutorialPopups("AchievementScreenIntroduction")]
		AchievementIntroduction,
		[LinkedTutorialPopups("CollectAchievementPoints")]
		CollectAchievementPoints,
		[LinkedTutorialPopups("DailyReward")]
		CollectDailyReward,
		[LinkedTutorialPopups("DailyRewardPopUp","CollectDailyReward")]
		DailyRewardPopUp,
		[LinkedTutorialPopups("ScanMarkersIntroduction","ScanMarkersIntroduction2")]
		ChallengeTutorial,
		[LinkedTutorialPopups("StationOverviewExplanation")]
		StationOverviewExplanation,
	}
	
	/// <summary>
	/// None is 0, so an unset field of this type reads as None.
	/// </summary>
	public enum UtilityTypeEnum {
		None,
		Toilet,
		Maintenance,
		Info,
	}
}
