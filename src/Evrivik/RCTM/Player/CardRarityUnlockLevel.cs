using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// A row of the CardRarityUnlockLevel database: the player level from which cards of a rarity come out of packs.
    /// </summary>
    [System.Serializable]
    public class CardRarityUnlockLevel
    {
        public CardRarityEnum cardRarity;
        public int levelUnlock;
    }
}
