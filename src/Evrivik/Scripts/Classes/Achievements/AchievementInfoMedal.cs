/*
 * A trophy view with three medal images added, where the enabled images show the tiers reached so
 * far.
 */
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

public class AchievementInfoMedal : AchievementInfoTrophy
{
	[SerializeField] private Image bronzeMedal;
	[SerializeField] private Image silverMedal;
	[SerializeField] private Image goldMedal;
	
	/// <summary>
	/// Medals build up: bronze alone, then bronze and silver, and gold enables all three. Any other
	/// value changes nothing.
	/// </summary>
	public void SetActiveMedal(AchievementMedalType type)
	{
		if(type == AchievementMedalType.Bronze)
		{
			bronzeMedal.enabled = true;
			silverMedal.enabled = false;
			goldMedal.enabled = false;
		}
		else if(type == AchievementMedalType.Silver)
		{
			bronzeMedal.enabled = true;
			silverMedal.enabled = true;
			goldMedal.enabled = false;
		}
		else if(type == AchievementMedalType.Gold)
		{
			SetAllMedals();
		}
	}

	public void SetAllMedals()
	{
		bronzeMedal.enabled = true;
		silverMedal.enabled = true;
		goldMedal.enabled = true;
	}
	
	public void ResetMedals()
	{
		bronzeMedal.enabled = false;
		silverMedal.enabled = false;
		goldMedal.enabled = false;
	}

}
