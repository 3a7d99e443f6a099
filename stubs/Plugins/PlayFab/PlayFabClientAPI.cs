// Stand-in for the PlayFab client SDK: PlayFabClientAPI, the calls the game makes, answered on the next frame from the
// local store of the one local player. A call made before login answers NotAuthenticated; a restart of the engine
// ends the login. No address is ever called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        sealed class Failure : Exception
        {
            public readonly PlayFabError Error;

            public Failure(PlayFabErrorCode code, string message) : base(message)
            {
                Error = new PlayFabError(code, message);
            }
        }

        // The plugin runner's object at login: an engine restart destroys it, and so ends the login.
        static GameObject session;

        public static bool IsClientLoggedIn()
        {
            return session != null;
        }

        // Login and account links

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // Every custom ID reaches the one local account and is only stored as a link, and
            // TitleId is ignored. Real PlayFab finds, or creates, the account that belongs to that
            // custom ID.
            Answer(store => Login(store, request.CreateAccount == true, request.CustomId), resultCallback, errorCallback, false);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // This login and the Game Center and Google logins ignore the credential and never
            // create an account. So they fail with AccountNotFound until a custom-ID login with
            // CreateAccount has made the local account. Real PlayFab finds or creates the account
            // linked to that credential.
            Answer(store => Login(store, false, null), resultCallback, errorCallback, false);
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Login(store, false, null), resultCallback, errorCallback, false);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Login(store, false, null), resultCallback, errorCallback, false);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "Facebook", request.AccessToken ?? string.Empty, new LinkFacebookAccountResult()), resultCallback, errorCallback);
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "GameCenter", request.GameCenterId ?? string.Empty, new LinkGameCenterAccountResult()), resultCallback, errorCallback);
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "Google", request.AccessToken ?? string.Empty, new LinkGoogleAccountResult()), resultCallback, errorCallback);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "Facebook", null, new UnlinkFacebookAccountResult()), resultCallback, errorCallback);
        }

        public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "GameCenter", null, new UnlinkGameCenterAccountResult()), resultCallback, errorCallback);
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => Link(store, "Google", null, new UnlinkGoogleAccountResult()), resultCallback, errorCallback);
        }

        // User data

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                var data = new Dictionary<string, UserDataRecord>();
                // The store holds only the local player, so another player's ID gives an empty
                // Data here. Real PlayFab returns that player's Public records.
                if (string.IsNullOrEmpty(request.PlayFabId) || request.PlayFabId == store.PlayFabId)
                {
                    foreach (var pair in store.UserData)
                    {
                        if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(pair.Key))
                        {
                            data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
                        }
                    }
                }
                return new GetUserDataResult { Data = data };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                if (request.Data != null)
                {
                    foreach (var pair in request.Data)
                    {
                        if (pair.Value == null)
                        {
                            store.UserData.Remove(pair.Key);
                        }
                        else
                        {
                            store.UserData[pair.Key] = new PlayFabLocalStore.DataRecord { Value = pair.Value, Permission = request.Permission ?? UserDataPermission.Private };
                        }
                    }
                }
                if (request.KeysToRemove != null)
                {
                    foreach (string key in request.KeysToRemove) store.UserData.Remove(key);
                }
                store.Save();
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        // Statistics and leaderboards

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                if (request.Statistics != null)
                {
                    // Each value simply replaces the stored one. Real PlayFab applies the
                    // statistic's configured aggregation (last, minimum, maximum or sum) and keeps
                    // versions.
                    foreach (StatisticUpdate update in request.Statistics) store.Statistics[update.StatisticName] = update.Value;
                }
                store.Save();
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => new GetPlayerStatisticsResult
            {
                Statistics = store.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => new GetLeaderboardResult { Leaderboard = Leaderboard(store, request.StatisticName, request.MaxResultsCount) }, resultCallback, errorCallback);
        }

        /// <summary>
        /// Neighbouring players are never listed and Position stays 0. Real PlayFab gives the
        /// player's true rank together with the players ranked around it.
        /// </summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // the player is always around themself, at 0 while the statistic was never sent, as PlayFab answers
            Answer(store => new GetLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry> { new PlayerLeaderboardEntry { PlayFabId = store.PlayFabId, StatValue = store.Statistics.GetValueOrDefault(request.StatisticName ?? "") } } }, resultCallback, errorCallback);
        }

        // Inventory and catalog

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => new GetUserInventoryResult
            {
                Inventory = store.Inventory.Select(i => new ItemInstance { ItemId = i.ItemId, ItemInstanceId = i.ItemInstanceId, DisplayName = i.DisplayName, Annotation = i.Annotation }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                PlayFabLocalStore.StoredItem item = store.Inventory.FirstOrDefault(i => i.ItemInstanceId == request.ItemInstanceId);
                if (item == null) throw new Failure(PlayFabErrorCode.ItemNotFound, "Item instance " + request.ItemInstanceId + " not found");
                item.RemainingUses -= Math.Max(request.ConsumeCount, 1);
                if (item.RemainingUses <= 0) store.Inventory.Remove(item);
                store.Save();
                return new ConsumeItemResult();
            }, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // CatalogVersion is ignored and the one title list named Catalog is always returned.
            // Real PlayFab returns the named catalog version, or the primary catalog when none is
            // given.
            Answer(store => new GetCatalogItemsResult { Catalog = PlayFabLocalStore.TitleList<CatalogItem>("Catalog") }, resultCallback, errorCallback);
        }

        // Title data, news and friends

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                Dictionary<string, string> data = PlayFabLocalStore.TitleData();
                if (request.Keys != null && request.Keys.Count > 0)
                {
                    data = data.Where(p => request.Keys.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
                }
                return new GetTitleDataResult { Data = data };
            }, resultCallback, errorCallback);
        }

        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => new GetTitleNewsResult { News = PlayFabLocalStore.TitleList<TitleNewsItem>("News") }, resultCallback, errorCallback);
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store => new GetFriendsListResult { Friends = store.Friends }, resultCallback, errorCallback);
        }

        // Cloud script and events

        /// <summary>The cloud-script functions the game calls: GetDateTime answers { messageValue: UTC milliseconds since
        /// 1970 as a string }; GiftCardPack records the gift to FunctionParameter.friendID. Any other name is an error.</summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                // SpecificRevision is ignored here. Real PlayFab runs that revision of the title's
                // cloud script.
                switch (request.FunctionName)
                {
                    case "GetDateTime":
                        string now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
                        return new ExecuteCloudScriptResult { FunctionResult = new JsonObject { { "messageValue", now } } };
                    case "GiftCardPack":
                        string parameter = request.FunctionParameter == null ? "{}" : JsonSerializer.Serialize(request.FunctionParameter);
                        store.GiftsSent.Add(new PlayFabLocalStore.Record { Name = "GiftCardPack", Body = parameter, Timestamp = DateTime.UtcNow });
                        store.Save();
                        return new ExecuteCloudScriptResult();
                    default:
                        throw new Failure(PlayFabErrorCode.CloudScriptNotFound, "No cloud-script function named " + request.FunctionName);
                }
            }, resultCallback, errorCallback);
        }

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer(store =>
            {
                string body = request.Body == null ? "{}" : JsonSerializer.Serialize(request.Body);
                store.Events.Add(new PlayFabLocalStore.Record { Name = request.EventName, Body = body, Timestamp = DateTime.UtcNow });
                store.Save();
                return new WriteEventResponse();
            }, resultCallback, errorCallback);
        }

        // Receipt validation: there is no billing backend, so no receipt is ever valid.

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer<ValidateGooglePlayPurchaseResult>(store => throw new Failure(PlayFabErrorCode.InvalidReceipt, "receipt not valid"), resultCallback, errorCallback);
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Answer<ValidateIOSReceiptResult>(store => throw new Failure(PlayFabErrorCode.InvalidReceipt, "receipt not valid"), resultCallback, errorCallback);
        }

        // The work behind the calls

        /// <summary>Answers on the next frame with the work's result, or with the error it failed with. Whether the
        /// player is logged in is decided when the call is made.</summary>
        static void Answer<TResult>(Func<PlayFabLocalStore, TResult> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, bool needsLogin = true)
        {
            bool allowed = !needsLogin || IsClientLoggedIn();
            PluginRunner.NextFrame(() =>
            {
                TResult result;
                try
                {
                    if (!allowed) throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                    result = work(PlayFabLocalStore.Load());
                }
                catch (Failure failure)
                {
                    errorCallback?.Invoke(failure.Error);
                    return;
                }
                resultCallback?.Invoke(result);
            });
        }

        static LoginResult Login(PlayFabLocalStore store, bool createAccount, string customId)
        {
            if (store.PlayFabId == null)
            {
                if (!createAccount) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                store.PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            }
            if (!string.IsNullOrEmpty(customId)) store.Links["CustomId"] = customId;
            store.Save();
            PluginRunner runner = Object.FindObjectOfType<PluginRunner>();
            session = runner != null ? runner.gameObject : null;
            return new LoginResult { PlayFabId = store.PlayFabId };
        }

        static TResult Link<TResult>(PlayFabLocalStore store, string kind, string id, TResult result)
        {
            if (id == null)
            {
                store.Links.Remove(kind);
            }
            else
            {
                // Any id, even an empty string, is stored and replaces an earlier link of the same
                // kind. Real PlayFab checks the credential with the provider and refuses one that
                // is already linked to another account.
                store.Links[kind] = id;
            }
            store.Save();
            return result;
        }

        static List<PlayerLeaderboardEntry> Leaderboard(PlayFabLocalStore store, string statisticName, int? maxResultsCount)
        {
            var entries = new List<PlayerLeaderboardEntry>();
            // Only the local player can appear, at position 0, and only once the statistic has a
            // value. Real PlayFab ranks every player who has a value for the statistic, starting
            // from the request's start position.
            if (statisticName != null && store.Statistics.TryGetValue(statisticName, out int value) && (maxResultsCount ?? 1) > 0)
            {
                entries.Add(new PlayerLeaderboardEntry { PlayFabId = store.PlayFabId, Position = 0, StatValue = value });
            }
            return entries;
        }
    }
}
