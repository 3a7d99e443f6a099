/*
 * Wraps PlayFab calls for the social gifting flow: it loads and caches the item catalog, reads the
 * currency contents and prices of catalog items, fetches the player's inventory, gifts a card pack
 * through cloud script and consumes gift items with retries. One lazily created instance holds the
 * cached catalog and the gifting data. GetCatalog must succeed before GetItemContent,
 * RetrieveItemContent or GetItemCost are called, because those three walk the cached list
 * directly.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Player;
using UnityEngine;
using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;
using DG.Tweening;

namespace Evrivik.RCTM.Social
{
    public class SocialInventoryManager
    {
        /// <summary>
        /// Backing field for Instance; created on first access and kept for the rest of the run.
        /// </summary>
        static SocialInventoryManager instance;
        /// <summary>
        /// Null until GetCatalog succeeds; it stays null after a failed fetch, so the next
        /// GetCatalog call asks PlayFab again.
        /// </summary>
        List<CatalogItem> catalogItems;

        public PlayerGiftingInfo PlayerGiftingInfo = new PlayerGiftingInfo();
        public GiftingData giftingData = new GiftingData();

        public static SocialInventoryManager Instance {
            get {
                if (instance == null) {
                    instance = new SocialInventoryManager();
                }
                return instance;
            }
        }

        private SocialInventoryManager () {
            // Replaces the GiftingData created by the field initializer with the one stored under
            // "Gifting" in the game database.
            giftingData = GameDataManager.GetInstanceFromDatabase<GiftingData>("Gifting");
        }

        ~SocialInventoryManager () {
        }

        public void Initialize()
        {
            PlayerGiftingInfo.Load();
        }
            
        public void GetCatalog (Action OnSuccessAction = null, Action OnFailAction = null) {
            // Once cached, the catalog is never refetched and the success callback runs
            // synchronously, before GetCatalog returns.
            if (catalogItems != null) {
                if (OnSuccessAction != null)
                    OnSuccessAction ();
            } else {
                GetCatalogItemsRequest request = new GetCatalogItemsRequest();
                request.CatalogVersion = "0.1";
                PlayFabClientAPI.GetCatalogItems(request, (result) =>
                    {
                        catalogItems = result.Catalog;
                        if (OnSuccessAction != null)
                            OnSuccessAction ();
                    },
                    (error) =>
                    {
                        if (OnFailAction != null)
                            OnFailAction ();
                    },
                    null);
            }
        }

        /// <summary>
        /// Returns 2 with the amount for a "CO" currency entry, 1 for a "TK" entry and 0 with
        /// amount 0 when the item or either key is missing. The first of those keys met in the
        /// dictionary's enumeration order decides the result. Items whose id matches but hold
        /// neither key do not stop the search, so a later item with the same id can still match.
        /// </summary>
        public int GetItemContent(string itemID, out int giftAmount)
        {
            for (int i = 0; i < catalogItems.Count; i++) {
                if (catalogItems [i].ItemId == itemID) {
                    Dictionary<string, uint> currencyContents = catalogItems [i].Container.VirtualCurrencyContents;
                    if (currencyContents != null) {
                        foreach (var current in currencyContents) {
                            if (current.Key == "CO") {
                                giftAmount = (int)current.Value;
                                return 2;
                            } else if (current.Key == "TK") {
                                giftAmount = (int)current.Value;
                                return 1;
                            }
                        }
                    }
                }
            }
            giftAmount = 0;
            return 0;
        }

        /// <summary>
        /// Unlike GetItemContent, this adds every "CO" and "TK" entry of every item with a matching
        /// id to the Wallet: "CO" as soft currency, "TK" as hard currency.
        /// </summary>
        public void RetrieveItemContent(string itemID)
        {
            for (int i = 0; i < catalogItems.Count; i++) {
                if (catalogItems [i].ItemId == itemID) {
                    Dictionary<string, uint> currencyContents = catalogItems [i].Container.VirtualCurrencyContents;
                    if (currencyContents != null) {
                        foreach (var current in currencyContents) {
                            if (current.Key == "CO") {
                                Wallet.Instance.AddSoftCurrency((int)current.Value);
                            } else if (current.Key == "TK") {
                                Wallet.Instance.AddHardCurrency((int)current.Value, true);
                            }
                        }
                    }
                }
            }
        }

        public bool GetItemCost (string itemID, out int price) {
            // Default when no price is found, so an unknown item reads as price 1 and the method
            // returns true.
            price = 1;
            for (int i = 0; i < catalogItems.Count; i++) {
                if (catalogItems [i].ItemId == itemID) {
                    Dictionary<string, uint> dic = catalogItems [i].VirtualCurrencyPrices;
                    if (dic != null) {
                        foreach (var current in dic) {
                            // Returns true with the amount for a "CO" price and false for a "TK"
                            // price; only the first of the two keys met in enumeration order
                            // counts.
                            if (current.Key == "CO") {
                                price = (int)current.Value;
                                return true;
                            } else if (current.Key == "TK") {
                                price = (int)current.Value;
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        public void GetUserInventory (Action<List<ItemInstance>> OnSuccessAction = null, Action OnFailAction = null) {
            GetUserInventoryRequest request = new GetUserInventoryRequest ();
            PlayFabClientAPI.GetUserInventory(request, 
                (result) => {
                    if (OnSuccessAction != null)
                        OnSuccessAction(result.Inventory);
                },
                (error) => {
                    if (OnFailAction != null)
                        OnFailAction();
                },
                null);
        }

        public void GiftCardPack (string targetPlayerID, System.Action onSuccessAction = null) {
            try {
                // Runs the "GiftCardPack" cloud script pinned to revision 20, passing the target
                // player as friendID.
                var request = new ExecuteCloudScriptRequest {
                    FunctionName = "GiftCardPack",
                    FunctionParameter = new { friendID = targetPlayerID },
                    SpecificRevision = 20
                };
                // The success callback runs for any result PlayFab reports as success, without
                // reading the script's return value.
                Action<ExecuteCloudScriptResult> resultCallback = (result) => {
                    if (onSuccessAction != null)
                        onSuccessAction();
                };
                PlayFabClientAPI.ExecuteCloudScript(request, resultCallback, GiftCardPackError);
            } catch(Exception e) {}
        }

        private void GiftCardPackError(PlayFabError error)
        {
            // Gathers the main error message plus one "key: message" line for each entry in
            // ErrorDetails.
            string errorToLog = error.ErrorMessage;
            if(error.ErrorDetails != null)
            {
                foreach(var kvp in error.ErrorDetails)
                {
                    foreach(var otherError in kvp.Value)
                    {
                        errorToLog += "\n" + kvp.Key + ": " + otherError;
                    }
                }
            }
        }

        /// <summary>
        /// numberOfRetries caps the total number of consume attempts, not the retries after the
        /// first. For example, with 2: the first call fails and recurses with 1, the second fails
        /// and recurses with 0, and then OnFailAction runs. A value of 0 or less calls OnFailAction
        /// without sending any request.
        /// </summary>
        public void OpenGift(string itemInstanceID, int numberOfRetries, Action OnFailAction = null) {
            ConsumeItemRequest request = new ConsumeItemRequest () {
                ItemInstanceId = itemInstanceID,
                ConsumeCount = 1
            };
            if (numberOfRetries > 0) {
                try {
                    PlayFabClientAPI.ConsumeItem (request, 
                        (result) => {
                        }, 
                        (error) => {
                            // Each failure, whether reported by PlayFab or thrown, recurses with
                            // one attempt fewer until the count reaches zero.
                            OpenGift(itemInstanceID, --numberOfRetries, OnFailAction);
                        }, 
                        null);
                } catch(Exception e) {
                    OpenGift(itemInstanceID, --numberOfRetries, OnFailAction);
                }
            } else {
                if (OnFailAction != null)
                    OnFailAction();
            }
        }
    }
}
