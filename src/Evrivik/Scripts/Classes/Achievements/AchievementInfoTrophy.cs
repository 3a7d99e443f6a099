/*
 * Fills one achievement panel from a data row with a localized title, a formatted objective, the
 * ticket reward and the card image. It then shows progress against the row's amount as text and a
 * scrollbar fill.
 */
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

public class AchievementInfoTrophy : MonoBehaviour
{
	[SerializeField] protected Text title;
	[SerializeField] protected Text description;
	[SerializeField] protected Scrollbar progressBar;
	[SerializeField] protected Text progressText;
	[SerializeField] protected Text rewardCountText;
	[SerializeField] protected Image rewardImage;

	protected int valueNeeded;
	
	public void SetAchievementInfo(AchievementData data)
	{
		title.text = Localization.Instance.GetLocalizedString(data.titleLoc);
		description.text = Localization.Instance.GetLocalizedString(data.objectiveLoc);
		// With two placeholders, amount fills {0} and value fills {1}. Otherwise the single
		// placeholder gets value, or amount when value is 0; for example, amount 5 and value 0
		// give 5.
		if (description.text.Contains("{0}") && description.text.Contains("{1}"))
		{
			description.text = string.Format(description.text,
				Localization.Instance.StringFormatGameCurrency(data.amount),
				Localization.Instance.StringFormatGameCurrency(data.value));
		}
		else
		{
			var goalForLocalization = data.value == 0 ? data.amount : data.value;
			description.text = string.Format(description.text, Localization.Instance.StringFormatGameCurrency(goalForLocalization));
		}

		rewardCountText.text = data.ticketReward.ToString();
		// The row's amount is the target for both the progress text and the bar.
		valueNeeded = data.amount;
        
		var cardData = CardInventory.Instance.GetCardOfAchievementUnlock(data.assetName);
		if (cardData != null)
		{
			var newSprite = cardData.GetImage("Items/ItemImages/");
			if (newSprite)
			{
				rewardImage.sprite = newSprite;
			}
		}
	}

	public void UpdateProgress(int amount)
	{
		progressText.text = string.Format("{0} / {1}", Localization.Instance.StringFormatGameCurrency(amount), Localization.Instance.StringFormatGameCurrency(valueNeeded));
		// With a zero target, the text still updates but the bar is left unchanged, which avoids
		// dividing by zero.
		if (valueNeeded == 0)
			return;
        
		// The bar fill is the fraction reached; for example, 30 of 120 gives 0.25.
		progressBar.size = (float) amount / valueNeeded;
	}
	
	public void SetCompleted()
	{
		var completedText = Localization.Instance.StringFormatGameCurrency(valueNeeded);
		progressText.text = string.Format("{0} / {1}", completedText, completedText);
		progressBar.size = 1;
	}
}
