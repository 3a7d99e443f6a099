/*
 * Turns a combined age-and-thrill profile value into separate age and ride-preference fields, and
 * bundles that category with a price tolerance and a food preference into a peep profile.
 * PeepCategory does the split once, in its constructor. PeepProfile either builds the category
 * from a profile value or takes one already built, and its operators compare profiles field by
 * field.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
	[Serializable]
	public class PeepCategory
	{
		[Serializable]
		public enum PeepAge
		{
			Kid = 0,
			Teen,
			Adult
		};
	
		[Serializable]
		public enum RidePreference
		{
			Low = 0,
			Medium,
			High,
			VeryHigh,
			Extreme
		};
		
		/// <summary>
		/// Kept alongside the split fields so that == can also compare the original profile value.
		/// </summary>
		public PeepAgeProfileTypeEnum profileType;
		public PeepCategory.PeepAge age;
		public PeepCategory.RidePreference ridePreference;
		
		public PeepCategory(PeepAgeProfileTypeEnum profileType)
		{
			this.profileType = profileType;
			
			// Only six profile values are mapped here; any other value falls to the default and
			// yields a low-preference kid, the same result as KidLow.
			switch (profileType)
			{
			case PeepAgeProfileTypeEnum.KidLow:
				age = PeepCategory.PeepAge.Kid;
				ridePreference = PeepCategory.RidePreference.Low;
				break;
				
			case PeepAgeProfileTypeEnum.KidMedium:
				age = PeepCategory.PeepAge.Kid;
				ridePreference = PeepCategory.RidePreference.Medium;
				break;
				
			case PeepAgeProfileTypeEnum.TeenHigh:
				age = PeepCategory.PeepAge.Teen;
				ridePreference = PeepCategory.RidePreference.High;
				break;
				
			case PeepAgeProfileTypeEnum.TeenVeryHigh:
				age = PeepCategory.PeepAge.Teen;
				ridePreference = PeepCategory.RidePreference.VeryHigh;
				break;
				
			case PeepAgeProfileTypeEnum.AdultMedium:
				age = PeepCategory.PeepAge.Adult;
				ridePreference = PeepCategory.RidePreference.Medium;
				break;
			
			case PeepAgeProfileTypeEnum.AdultHigh:
				age = PeepCategory.PeepAge.Adult;
				ridePreference = PeepCategory.RidePreference.High;
				break;
			
			default:
				age = PeepCategory.PeepAge.Kid;
				ridePreference = PeepCategory.RidePreference.Low;
				break;
			}
		}
	}
	
	public class PeepProfile
	{
		public PeepCategory peepCategory;
		public int priceTolerance;
		public FoodTypeEnum foodPreference;
		
		/// <summary>
		/// Leaves peepCategory null. The == and != operators read peepCategory on both sides, so a
		/// category must be set before two profiles are compared.
		/// </summary>
		public PeepProfile()
		{
			peepCategory = null;
			priceTolerance = 10;
			foodPreference = FoodTypeEnum.FastFood;
		}
		
		public PeepProfile(PeepAgeProfileTypeEnum profileType, FoodTypeEnum foodPreference, int priceTolerance = 10)
		{
			this.peepCategory = new PeepCategory(profileType);
			this.priceTolerance = priceTolerance;
			this.foodPreference = foodPreference;
		}
		
		public PeepProfile(PeepCategory peepCategory, FoodTypeEnum foodPreference, int priceTolerance = 10)
		{
			this.peepCategory = peepCategory;
			this.priceTolerance = priceTolerance;
			this.foodPreference = foodPreference;
		}
		
		/// <summary>
		/// Equals and GetHashCode keep the base object behaviour, so only == and != look at the
		/// fields.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Equal when age, profile type and price tolerance all match. Ride preference and food
		/// preference are not compared, so two profiles that differ only in food count as equal.
		/// </summary>
		public static bool operator ==(PeepProfile first, PeepProfile second)
		{
			return first.peepCategory.age == second.peepCategory.age && 
				first.peepCategory.profileType == second.peepCategory.profileType &&
					first.priceTolerance == second.priceTolerance;
		}
		
		public static bool operator !=(PeepProfile first, PeepProfile second)
		{
			return first.peepCategory.age != second.peepCategory.age || 
				first.peepCategory.profileType != second.peepCategory.profileType ||
					first.priceTolerance != second.priceTolerance;
		}
	}
}

[Serializable]
public class PeepBubbleColor
{
	public bool isPositive;
	public string color;
}
