/*
 * Flattens the card inventory into parallel lists, where parkIDs[i], amounts[i] and levels[i] come
 * from the same card, and also stores a single total for upgraded cards.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.SaveManager;
using System.Collections.Generic;

public class CardInventorySaveData : SaveData<CardInventory, CardInventorySaveData>
{

	public override string SAVE_PATH => "CardInventory.gd";
	public float upgradedCardsTotalValue;
	public List<string> parkIDs = new List<string>();
	public List<int> amounts = new List<int>();
	public List<int> levels = new List<int>();
	public override bool SaveToPlayfab => true;

	public CardInventorySaveData() { }

	protected override CardInventorySaveData CompileSaveData(CardInventory cardInventoryToSave)
	{
		// The cards are copied into an array before the lists are rebuilt, and the three lists are
		// cleared so that a repeat compile starts from empty.
		var cards = cardInventoryToSave.Cards.ToArray();

		parkIDs.Clear();
		amounts.Clear();
		levels.Clear();

		for (int i = 0, length = cards.Length; i < length; i++)
		{
			parkIDs.Add(cards[i].entityData.identificationName);
			amounts.Add(cards[i].amount);
			levels.Add(cards[i].Level);
		}

		upgradedCardsTotalValue = cardInventoryToSave.UpgradedCardsTotalValue;

		return this;
	}

}
