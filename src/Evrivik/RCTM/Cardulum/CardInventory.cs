using System;
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrivik.RCTM.Cardulum
{
    /// <summary>
    /// The cards the player owns, with their amounts and levels, and the value added to the park by upgrading them.
    /// Opens the packs the game hands out and plays their ceremony. Kept in CardInventory.gd through CardInventorySaveData.
    /// </summary>
    public class CardInventory : IEventObserver
    {
        private static readonly string CARD_OPENING_PREFAB_PATH = "CardOpening";

        #region Class variable
        private List<Card> cards = new List<Card>();
        private Dictionary<string, Card> cardsById = new Dictionary<string, Card>();
        private float upgradedCardsTotalValue = 0f;

        private CardOpening cardOpening;

        public bool isLoaded = false;
        #endregion

        #region Properties
        public List<Card> Cards { get { return cards; } }

        /// <summary>Coins spent upgrading cards; they count in the park value.</summary>
        public float UpgradedCardsTotalValue { get { return upgradedCardsTotalValue; } }
        #endregion

        #region Singleton and constructor
        static CardInventory instance = null;

        public static CardInventory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CardInventory();
                }
                return instance;
            }
        }

        CardInventory()
        {
            EventSystem.Register(this, typeof(UIEvent), typeof(ParkEditorEvent));
        }

        public void Dispose()
        {
            EventSystem.Unregister(this, typeof(UIEvent), typeof(ParkEditorEvent));
            instance = null;
        }
        #endregion

        #region Save and load
        /// <summary>
        /// Reads CardInventory.gd; cards no longer in the card database are left out.
        /// </summary>
        public void Load()
        {
            isLoaded = true;
            cards.Clear();
            cardsById.Clear();
            upgradedCardsTotalValue = 0f;

            CardInventorySaveData data = SaveData<CardInventory, CardInventorySaveData>.LoadSaveData();
            if (data == null)
            {
                return;
            }

            upgradedCardsTotalValue = data.upgradedCardsTotalValue;
            for (int i = 0, length = data.parkIDs.Count; i < length; i++)
            {
                int amount = i < data.amounts.Count ? data.amounts[i] : 0;
                int level = i < data.levels.Count ? data.levels[i] : 1;
                Card card = new Card(data.parkIDs[i], amount, level);
                if (card.entityData == null)
                {
                    continue;
                }
                AddCard(card);
            }
        }

        public void SaveCardInventory()
        {
            if (!isLoaded)
            {
                string error = Localization.Instance.GetLocalizedString("error_save_before_load");
                ParkManager.currentParkManager.CloseGame(error, "CardInventory:SaveCardInventory");
                return;
            }
            SaveData<CardInventory, CardInventorySaveData>.CreateSaveDataObject(this).Save();
        }
        #endregion

        #region Cards
        /// <summary>
        /// Adds a card to the inventory, or its amount to the card already owned.
        /// </summary>
        public void AddCard(Card card)
        {
            if (card == null || card.entityData == null)
            {
                return;
            }

            string id = card.entityData.identificationName;
            Card owned;
            if (cardsById.TryGetValue(id, out owned))
            {
                owned.amount += card.amount;
                return;
            }

            cards.Add(card);
            cardsById.Add(id, card);
        }

        public Card GetOwnedCardById(string identificationName)
        {
            Card card;
            if (identificationName != null && cardsById.TryGetValue(identificationName, out card))
            {
                return card;
            }
            return null;
        }

        /// <summary>
        /// Returns the card that the achievement of the given asset name unlocks.
        /// </summary>
        public BaseCardData GetCardOfAchievementUnlock(string achievementAssetName)
        {
            if (string.IsNullOrEmpty(achievementAssetName))
            {
                return null;
            }

            List<BaseCardData> allCards = CardDatabase.AllCardDatabase;
            for (int i = 0, length = allCards.Count; i < length; i++)
            {
                if (allCards[i].achievementUnlock == achievementAssetName)
                {
                    return allCards[i];
                }
            }
            return null;
        }
        #endregion

        #region Pack opening
        /// <summary>
        /// Shows the cards of an opened pack, one by one, in the card opening ceremony.
        /// </summary>
        public void StartOpenPackCeremony(CardPack pack)
        {
            if (pack == null)
            {
                return;
            }

            if (cardOpening == null)
            {
                cardOpening = Object.FindObjectOfType<CardOpening>();
            }
            if (cardOpening == null)
            {
                GameObject cardOpeningObject = Object.Instantiate(Resources.Load<GameObject>(CARD_OPENING_PREFAB_PATH));
                Object.DontDestroyOnLoad(cardOpeningObject);
                cardOpening = cardOpeningObject.GetComponent<CardOpening>();
            }
            else if (cardOpening.gameObject.activeSelf)
            {
                // a ceremony is playing
                return;
            }

            cardOpening.StartOpenPackCeremony(pack);
        }

        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is UIEvent)
            {
                switch ((UIEvent)gameEvent)
                {
                    case UIEvent.OpenPackPressed:
                        OnOpenPackPressed(data);
                        break;
                }
            }
            else if (gameEvent is ParkEditorEvent)
            {
                switch ((ParkEditorEvent)gameEvent)
                {
                    case ParkEditorEvent.CardUpgraded:
                        if (data is Card.CardUpgradedEventCommandStruct)
                        {
                            upgradedCardsTotalValue += ((Card.CardUpgradedEventCommandStruct)data).upgradeCost;
                            SaveCardInventory();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A pack handed to the player (shop, daily reward, mission, challenge, gift) comes as { pack, isAlreadyOpened }:
        /// its cards go into the inventory and the HUD plays its ceremony when nothing else is on screen.
        /// </summary>
        private void OnOpenPackPressed(object data)
        {
            object[] parameters = data as object[];
            CardPack pack = parameters != null && parameters.Length > 0 ? parameters[0] as CardPack : data as CardPack;
            if (pack == null)
            {
                return;
            }

            bool isAlreadyOpened = parameters != null && parameters.Length > 1 && parameters[1] is bool && (bool)parameters[1];
            if (!isAlreadyOpened)
            {
                pack.OpenPack();
            }

            if (TutorialManager.Instance.IsInSequence)
            {
                StartOpenPackCeremony(pack); // the HUD holds packs back while a tutorial runs: the tutorial's pack opens at once
                return;
            }
            MainHUDView.triggerOpenPackCeremony = pack;
        }
        #endregion
    }
}
