/*
 * Plain serializable records for card rarity merge parameters, coaster-to-card recipes and build
 * menu filters.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

namespace Evrivik.RCTM.Database
{
	[Serializable]
	public class CardRarityParameterData
	{
		public int level;
		public int amountToMerge;
		public int costToMerge;
		public int xpGiven;
	}

	[Serializable]
	public class CoasterRecipe
	{
		public string coaster;
		public string card;
	}

	[Serializable]
	public class BuildMenuFilter
	{
		public string filter;
		public string subFilter;
		public bool isActive;
		public string displayName;

		/// <summary>
		/// Kept because declaring the copy constructor below removes the implicit parameterless
		/// one.
		/// </summary>
		public BuildMenuFilter()
		{
		}

		/// <summary>
		/// Copies all four fields; a null argument throws NullReferenceException.
		/// </summary>
		public BuildMenuFilter(BuildMenuFilter buildMenuFilter)
		{
			this.filter = buildMenuFilter.filter;
			this.subFilter = buildMenuFilter.subFilter;
			this.isActive = buildMenuFilter.isActive;
			this.displayName = buildMenuFilter.displayName;
		}
	}
}
