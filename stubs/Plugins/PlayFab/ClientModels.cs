// Stand-in for the PlayFab client SDK: the requests, results and records of PlayFab.ClientModels that the game uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    // Login and account links

    public class LoginWithCustomIDRequest
    {
        public string TitleId { get; set; }
        public string CustomId { get; set; }
        public bool? CreateAccount { get; set; }
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken { get; set; }
    }

    public class LoginWithGameCenterRequest
    {
        public string PlayerId { get; set; }
    }

    public class LoginWithGoogleAccountRequest
    {
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Only PlayFabId is kept here. The real LoginResult also carries SessionTicket, NewlyCreated
    /// and other fields.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId { get; set; }
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken { get; set; }
    }

    public class LinkFacebookAccountResult
    {
    }

    public class LinkGameCenterAccountRequest
    {
        public string GameCenterId { get; set; }
    }

    public class LinkGameCenterAccountResult
    {
    }

    public class LinkGoogleAccountRequest
    {
        public string AccessToken { get; set; }
    }

    public class LinkGoogleAccountResult
    {
    }

    public class UnlinkFacebookAccountRequest
    {
    }

    public class UnlinkFacebookAccountResult
    {
    }

    public class UnlinkGameCenterAccountRequest
    {
    }

    public class UnlinkGameCenterAccountResult
    {
    }

    public class UnlinkGoogleAccountRequest
    {
    }

    public class UnlinkGoogleAccountResult
    {
    }

    // User data

    public class UserDataRecord
    {
        /// <summary>
        /// Value is the only field here. Real user-data records also carry LastUpdated and
        /// Permission.
        /// </summary>
        public string Value { get; set; }
    }

    public class GetUserDataRequest
    {
        public string PlayFabId { get; set; }
        public List<string> Keys { get; set; }
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data { get; set; }
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data { get; set; }
        public List<string> KeysToRemove { get; set; }
        public UserDataPermission? Permission { get; set; }
    }

    public class UpdateUserDataResult
    {
    }

    // Statistics and leaderboards

    public class StatisticValue
    {
        public string StatisticName { get; set; }
        public int Value { get; set; }
    }

    public class StatisticUpdate
    {
        public string StatisticName { get; set; }
        public int Value { get; set; }
    }

    public class GetPlayerStatisticsRequest
    {
    }

    public class GetPlayerStatisticsResult
    {
        public List<StatisticValue> Statistics { get; set; }
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics { get; set; }
    }

    public class UpdatePlayerStatisticsResult
    {
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId { get; set; }
        public int Position { get; set; }
        public int StatValue { get; set; }
    }

    /// <summary>
    /// Real PlayFab also requires a StartPosition in this request, which this stub has no field
    /// for.
    /// </summary>
    public class GetLeaderboardRequest
    {
        public string StatisticName { get; set; }
        public int? MaxResultsCount { get; set; }
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard { get; set; }
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName { get; set; }
        public int? MaxResultsCount { get; set; }
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard { get; set; }
    }

    // Inventory and catalog

    public class ItemInstance
    {
        /// <summary>
        /// Real item instances also hold RemainingUses, CatalogVersion and other fields, which this
        /// stub leaves out.
        /// </summary>
        public string ItemId { get; set; }
        public string ItemInstanceId { get; set; }
        public string DisplayName { get; set; }
        public string Annotation { get; set; }
    }

    public class GetUserInventoryRequest
    {
    }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory { get; set; }
    }

    public class ConsumeItemRequest
    {
        public string ItemInstanceId { get; set; }
        public int ConsumeCount { get; set; }
    }

    /// <summary>
    /// This result is empty here. The real result reports the ItemInstanceId and the RemainingUses
    /// after the call.
    /// </summary>
    public class ConsumeItemResult
    {
    }

    public class CatalogItemContainerInfo
    {
        public Dictionary<string, uint> VirtualCurrencyContents { get; set; }
    }

    public class CatalogItem
    {
        public string ItemId { get; set; }
        public Dictionary<string, uint> VirtualCurrencyPrices { get; set; }
        public CatalogItemContainerInfo Container { get; set; }
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion { get; set; }
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog { get; set; }
    }

    // Title data and news

    public class GetTitleDataRequest
    {
        public List<string> Keys { get; set; }
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data { get; set; }
    }

    public class TitleNewsItem
    {
        public string NewsId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class GetTitleNewsRequest
    {
    }

    public class GetTitleNewsResult
    {
        public List<TitleNewsItem> News { get; set; }
    }

    // Friends

    public class UserFacebookInfo
    {
        public string FacebookId { get; set; }
        public string FullName { get; set; }
    }

    public class FriendInfo
    {
        public string FriendPlayFabId { get; set; }
        public UserFacebookInfo FacebookInfo { get; set; }
    }

    public class GetFriendsListRequest
    {
        public bool? IncludeFacebookFriends { get; set; }
    }

    public class GetFriendsListResult
    {
        public List<FriendInfo> Friends { get; set; }
    }

    // Cloud script and events

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName { get; set; }
        public object FunctionParameter { get; set; }
        public int? SpecificRevision { get; set; }
    }

    /// <summary>
    /// FunctionResult is the only field here. Real results also carry Error and Logs from the
    /// script run.
    /// </summary>
    public class ExecuteCloudScriptResult
    {
        public object FunctionResult { get; set; }
    }

    public class WriteClientPlayerEventRequest
    {
        public string EventName { get; set; }
        public Dictionary<string, object> Body { get; set; }
    }

    public class WriteEventResponse
    {
    }

    // Receipt validation

    public class ValidateGooglePlayPurchaseRequest
    {
        public string ReceiptJson { get; set; }
        public string Signature { get; set; }
        public string CurrencyCode { get; set; }
        public uint? PurchasePrice { get; set; }
    }

    public class ValidateGooglePlayPurchaseResult
    {
    }

    public class ValidateIOSReceiptRequest
    {
        public string ReceiptData { get; set; }
        public string CurrencyCode { get; set; }
        public int PurchasePrice { get; set; }
    }

    public class ValidateIOSReceiptResult
    {
    }
}
