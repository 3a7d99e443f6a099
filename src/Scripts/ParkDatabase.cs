/*
 * Loads park limits, expansion areas and starting currency from the game database into static
 * fields. InitParkDatabase must run before these are read, and before GetParkExpansionDataByID can
 * find anything.
 */
using Evrivik.RCTM.Social;
using System.Collections.Generic;

namespace Evrivik.RCTM.Database
{
	public class ParkDatabase
	{
		public static int maxNumberOfEntities;

		public static List<ParkExpansionData> parkExpansions;

		public static int startingSoftCurrency;

		public static int startingHardCurrency;

		public static void InitParkDatabase()
		{
			ParkDatabase.maxNumberOfEntities = GameDataManager.GetInstanceFromDatabase<ParkEntitiesLimitation>("ParkLimitation").maxEntities;
			ParkDatabase.parkExpansions = GameDataManager.GetListFromDatabase<ParkExpansionData>("ParkExpansion");
			List<ParkStartingResources> startingResourcesList = GameDataManager.GetListFromDatabase<ParkStartingResources>("GameStartResources");
			// Only the first row is used; an empty list throws ArgumentOutOfRangeException.
			ParkDatabase.startingSoftCurrency = startingResourcesList[0].softCurrency;
			ParkDatabase.startingHardCurrency = startingResourcesList[0].hardCurrency;
		}

		public static ParkExpansionData GetParkExpansionDataByID(int idNumber)
		{
			// A linear search that returns the first expansion with the given ID, or null when
			// nothing is loaded or none matches.
			if (ParkDatabase.parkExpansions == null)
			{
				return null;
			}
			int count = ParkDatabase.parkExpansions.Count;
			for (int i = 0; i < count; i++)
			{
				if (ParkDatabase.parkExpansions[i].parkExpansionID == idNumber)
				{
					return ParkDatabase.parkExpansions[i];
				}
			}
			return null;
		}
	}
}
