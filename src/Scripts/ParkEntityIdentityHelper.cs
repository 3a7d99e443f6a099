/*
 * Static category tests for park entities and cards. Each booth, prop and influencer category has
 * a test on BaseCardData by runtime type, plus ParkEntity and Card wrappers that return false for
 * null and check parkEntityData or entityData. The coaster, flat-ride, shop and restaurant tests
 * read cardType instead. GetParkEntityTypeNameForDisplay builds a localized type label, using
 * word-order templates for flat rides and restaurants and the plain card-type name otherwise.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;

public abstract class ParkEntityIdentityHelper
{
	/// <summary>
	/// A protected constructor on an abstract class, so the class is used only through its static
	/// members.
	/// </summary>
	protected ParkEntityIdentityHelper()
	{
	}

	#region DATA

	public static bool IsParkEntityDataMaintenanceBooth( BaseCardData entityData )
	{
		// The is operator returns false for null, so the data-level tests need no null check of
		// their own.
		return entityData is MaintenanceData;
	}

	public static bool IsParkEntityMaintenanceBooth(ParkEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

		return IsParkEntityDataMaintenanceBooth(entity.parkEntityData);
	}

	public static bool IsCardMaintenanceBooth(Card card)
	{
		if (card == null)
		{
			return false;
		}

		return IsParkEntityDataMaintenanceBooth(card.entityData);
	}



	public static bool IsParkEntityDataBathroomBooth( BaseCardData entityData )
	{
		return entityData is BathroomData;
	}

	public static bool IsParkEntityBathroomBooth(ParkEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

		return IsParkEntityDataBathroomBooth(entity.parkEntityData);
	}

	public static bool IsCardBathroomBooth(Card card)
	{
		if (card == null)
		{
			return false;
		}

		return IsParkEntityDataBathroomBooth(card.entityData);
	}



	public static bool IsParkEntityDataInfoBooth( BaseCardData entityData )
	{
		return entityData is InfoBoothData;
	}

	public static bool IsParkEntityInfoBooth(ParkEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

		return IsParkEntityDataInfoBooth(entity.parkEntityData);
	}


	public static bool IsParkEntityDataJanitorBooth( BaseCardData entityData )
	{
		return entityData is JanitorBoothData;
	}

	public static bool IsParkEntityJanitorBooth(ParkEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

		return IsParkEntityDataJanitorBooth(entity.parkEntityData);
	}


	public static bool IsCardInfoBooth(Card card)
	{
		if (card == null)
		{
			return false;
		}

		return IsParkEntityDataInfoBooth(card.entityData);
	}

	public static bool IsCardJanitorBooth(Card card)
	{
		if (card == null)
		{
			return false;
		}

		return IsParkEntityDataJanitorBooth(card.entityData);
	}


	public static bool IsParkEntityDataProp( BaseCardData entityData )
	{
		return entityData is PropData;
	}

	public static bool IsParkEntityProp( ParkEntity entity )
	{
		if (entity == null)
		{
			return false;
		}

		return IsParkEntityDataProp( entity.parkEntityData );
	}

	public static bool IsCardProp( Card card )
	{
		if (card == null)
		{
			return false;
		}

		return IsParkEntityDataProp( card.entityData );
	}


	public static bool DoesParkEntityDataInfluenceOthers( BaseCardData entityData )
	{
		return entityData is InfluenceablePEData;
	}

	public static bool DoesParkEntityInfluenceOthers( ParkEntity entity )
	{
		// The extra check on parkEntityData only short-cuts what the is test would already return.
		if (entity == null || entity.parkEntityData == null)
		{
			return false;
		}

		return DoesParkEntityDataInfluenceOthers( entity.parkEntityData );
	}

	public static bool DoesCardTypeInfluenceOthers( Card card )
	{
		if (card == null)
		{
			return false;
		}

		return DoesParkEntityDataInfluenceOthers( card.entityData );
	}


	/// <summary>
	/// Props and maintenance booths count as influencing other entities, while info and janitor
	/// booths count as influencing path tiles; both tests return false for null.
	/// </summary>
	public static bool InfluencesOtherParkEntities( ParkEntity entity )
	{
		return IsParkEntityProp( entity ) || IsParkEntityMaintenanceBooth(entity);
	}

	public static bool InfluencesPathTiles( ParkEntity entity )
	{
		return IsParkEntityInfoBooth( entity ) || IsParkEntityJanitorBooth( entity );
	}

	/// <summary>
	/// These cardType checks dereference cardData, so null throws NullReferenceException; both
	/// Blueprint and BYO count as coasters.
	/// </summary>
	public static bool IsParkEntityCoaster(BaseCardData cardData)
	{
		return cardData.cardType == CardTypeEnum.Blueprint || cardData.cardType == CardTypeEnum.BYO;
	}

	public static bool IsParkEntityFlatRide(BaseCardData cardData)
	{
		return cardData.cardType == CardTypeEnum.FlatRide;
	}

	public static bool IsParkEntityShop(BaseCardData cardData)
	{
		return cardData.cardType == CardTypeEnum.Shop;
	}

	public static bool IsParkEntityResto(BaseCardData cardData)
	{
		return cardData.cardType == CardTypeEnum.Resto;
	}

	public static string GetParkEntityTypeNameForDisplay(BaseCardData entityCard)
	{
		string cardName = null;

		// cardName stays null whenever the type-specific branch cannot build a label, and the
		// fallback below fills it.
		switch (entityCard.cardType)
		{
			case CardTypeEnum.FlatRide:
			{
				// If the data is not RideData or Intensity returns false, no intensity label is
				// built.
				RideData rideData = entityCard as RideData;
				if (rideData != null)
				{
					int intensity = 0;
					if (rideData.Intensity(entityCard.GetLevel(), out intensity))
					{
						// The localized template receives three arguments: the intensity word, the
						// localized intensity label and the card-type name, and the template sets
						// their order.
						cardName = string.Format(Localization.Instance.GetLocalizedString("card__ride_i_type__word_order"),
							EnumToStringConverter.GetStringForRideIntensity(SimulationParameters.GetRideIntensityType(intensity)),
							Localization.Instance.GetLocalizedString("view__stats__name__building__intensity"),
							EnumToStringConverter.GetStringValueForCardType(entityCard.cardType));
					}
				}

				break;
			}

			case CardTypeEnum.Resto:
			{
				RestoData restoData = entityCard as RestoData;
				if (restoData != null)
				{
					// This template receives two arguments, the food-type name and the card-type
					// name.
					cardName = string.Format(Localization.Instance.GetLocalizedString("card__resto_type__word_order"),
						EnumToStringConverter.GetStringForFoodType(restoData.foodType),
						EnumToStringConverter.GetStringValueForCardType(entityCard.cardType));
				}

				break;
			}
		}

		if (cardName == null)
		{
			// Fallback for every other card type and for the cases above that could not build a
			// label.
			cardName = EnumToStringConverter.GetStringValueForCardType(entityCard.cardType);
		}

		return cardName;
	}

	#endregion
}
