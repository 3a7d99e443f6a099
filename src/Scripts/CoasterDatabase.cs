/*
 * Caches coaster tables from the game database in static fields: limitations keyed by coaster
 * type, the EIN value list and one speed faking record. InitializeDatabase loads all three on
 * first use and does nothing once every one is set. The properties return null before that.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using System.Collections.Generic;

namespace Evrivik.RCTM.Database
{
	public class CoasterDatabase
	{
		private static Dictionary<CoasterTypeEnum, CoasterLimitationData> coasterLimitationsDatabase;
		private static List<CoasterSimulationEINValuesData> coasterEINValues;
		private static SpeedFakingData speedFakingData;

		public static Dictionary<CoasterTypeEnum, CoasterLimitationData> CoasterLimitationsDatabase
		{
			get
			{
				return CoasterDatabase.coasterLimitationsDatabase;
			}
		}

		public static List<CoasterSimulationEINValuesData> CoasterEINValues
		{
			get
			{
				return CoasterDatabase.coasterEINValues;
			}
		}

		public static SpeedFakingData SpeedFakingData
		{
			get
			{
				return CoasterDatabase.speedFakingData;
			}
		}

		public static void InitializeDatabase()
		{
			// If even one of the three is still null, all three are reloaded, replacing any that
			// were already loaded.
			if (CoasterDatabase.CoasterLimitationsDatabase != null && CoasterDatabase.CoasterEINValues != null && CoasterDatabase.SpeedFakingData != null)
			{
				return;
			}
			CoasterDatabase.InitCoasterLimitationsDatabase();
			CoasterDatabase.InitCoasterEINValuesDatabase();
			CoasterDatabase.InitCoasterSpeedFakingDatabase();
		}

		private static void InitCoasterLimitationsDatabase()
		{
			CoasterDatabase.coasterLimitationsDatabase = new Dictionary<CoasterTypeEnum, CoasterLimitationData>();
			List<CoasterLimitationData> coasterLimitationList = GameDataManager.GetListFromDatabase<CoasterLimitationData>("CoasterLimitation");
			int i = 0;
			int count = coasterLimitationList.Count;
			while (i < count)
			{
				// When several rows share a coaster type, the first one in the list is kept and
				// later ones are skipped.
				if (!CoasterDatabase.coasterLimitationsDatabase.ContainsKey(coasterLimitationList[i].coasterType))
				{
					CoasterDatabase.coasterLimitationsDatabase.Add(coasterLimitationList[i].coasterType, coasterLimitationList[i]);
				}
				i++;
			}
		}

		private static void InitCoasterEINValuesDatabase()
		{
			CoasterDatabase.coasterEINValues = GameDataManager.GetListFromDatabase<CoasterSimulationEINValuesData>("SimulationEINValues");
		}

		private static void InitCoasterSpeedFakingDatabase()
		{
			// Reads a single record rather than a list, unlike the other two tables.
			CoasterDatabase.speedFakingData = GameDataManager.GetInstanceFromDatabase<SpeedFakingData>("SpeedFaking");
		}
	}
}
