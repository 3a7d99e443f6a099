/// <summary>
/// This is a class that holds the strings of all the Analytics events that we will support in the game using Analytics.Custom.
/// </summary>
public class AnalyticsConstants {

    // Analytic Events.
    public static readonly string PurchaseEventName = "purchase";
    /// <summary>
    /// Like PurchaseEventName above, each name here reaches an SDK only if the trackingEvents table
    /// holds it with eventActive true. SendTransactionEvent uses PurchaseEventName both as its gate
    /// and as the name of the custom event carrying purchaseProductID, purchaseCurrency and
    /// purchasePrice.
    /// </summary>
    public static readonly string PurchaseLookEventName = "purchaseLook";
    public static readonly string PurchaseClickEventName = "purchaseClick";
    public static readonly string PurchaseFailEventName = "purchaseFail";
    /// <summary>
    /// Used as the name of the DeltaDNA Transaction built in SendTransactionEvent. That call is
    /// gated by PurchaseEventName, not by this string, so turning this name off in trackingEvents
    /// does not stop transactions.
    /// </summary>
    public static readonly string TransactionEventName = "transaction";
    /// <summary>
    /// These are keys for event parameters; the payloads built in AnalyticsWrapper use their own
    /// literal keys, such as purchaseProductID.
    /// </summary>
    public static readonly string ProductIdEventParameter = "productID";
    public static readonly string ReceiptEventParameter = "transactionReceipt";
    public static readonly string SignatureEventParameter = "transactionReceiptSignature";

    // "Event Transaction" contante values
    public static readonly string TransactionTypeEventValue = "PURCHASE";
    /// <summary>
    /// SendTransactionEvent picks GOOGLE only when Application.platform is Android, and APPLE for
    /// every other platform, the editor included.
    /// </summary>
    public static readonly string TransactionServerEventApple = "APPLE";
    public static readonly string TransactionServerEventGoogle = "GOOGLE";

    /// <summary>
    /// Names are matched case-sensitively against the eventName keys that EventDatabase loads into
    /// a Dictionary with the default string comparer. A name that is missing there, or spelled with
    /// other casing, is silently dropped by ShouldSendEvent.
    /// </summary>
    public static readonly string CheckStoreEventName = "checkStore";
    public static readonly string InsufficientFundsEventName = "insufficientFunds";
    public static readonly string ParkGenerationEventName = "parkGeneration";
    public static readonly string ParkLaunchEventName = "parkLaunch";
    public static readonly string AchievementCompleteEventName = "achievementComplete";
    public static readonly string CoasterChallengeEventName = "coasterChallenge";
    public static readonly string MissionCompletedEventName = "missionIsCompleted";
    public static readonly string TutoSkipEventName = "tutoSkip";
    public static readonly string UserAcceptsNotificationsEventName = "userAcceptsNotifications";
    public static readonly string CardPackOpeningEventName = "cardPackOpening";
    public static readonly string VisualQualitySettingsEventName = "visualQualitySettings";
    public static readonly string CheckHeatmapsEventName = "checkHeatmaps";
    public static readonly string CoasterCompletedEventName = "coasterCompleted";
    public static readonly string BuildingRepairEventName = "buildingRepair";
    public static readonly string ParkExpansionEventName = "parkExpansion";
    public static readonly string CardLevelUpEventName = "cardLevelUp";
    public static readonly string PlayerLevelUpEventName = "playerLevelUp";
    public static readonly string VideoAdSeenEventName = "videoAdSeen";
    public static readonly string UserAcceptVideoAdEventName = "userAcceptVideoAd";
    public static readonly string VideoAdErrorEventName = "videoAdError";
    public static readonly string GamingCenterConnectedEventName = "gamingCenterConnected";
    public static readonly string GooglePlayConnectedEventName = "googlePlayConnected";
    public static readonly string FacebookConnectedEventName = "facebookConnected";
    public static readonly string SocialFriendsEventName = "socialFriends";
    public static readonly string UserAcceptFacebookEventName = "userAcceptFacebook";
    public static readonly string PushNotePopupEventName = "pushNotePopup";
    public static readonly string UserRatesAppEventName = "userRatesApp";
    public static readonly string GiftSentEventName = "giftIsSent";
    public static readonly string GiftReceivedEventName = "giftIsReceived";
    public static readonly string ToggleSeasonEventName = "toggleSeason";
    public static readonly string CheckHelpEventName = "checkHelp";
    public static readonly string CheckCreditsEventName = "checkCredits";
    public static readonly string ChangeLanguageEventName = "changeLanguage";
    public static readonly string MarketingCampaignEventName = "marketingCampaign";
    public static readonly string PeepTrainEventName = "peepTrain";
    /// <summary>
    /// SendCorruptedSaveEvent sends this at once when sending is enabled, or queues it per file id
    /// for StartSendingEvents to flush, with the fields corruptedFileName, corruptedPlayerLevel and
    /// corruptedCase.
    /// </summary>
    public static readonly string CorruptedSaveEventName = "corruptedSave";
    /// <summary>
    /// Unlike the names around them, these are event values. A case string passed to
    /// SendCorruptedSaveEvent lands unchanged in the corruptedCase payload field.
    /// </summary>
    public static readonly string NoBackupEventValue = "No Backup";
    public static readonly string BackupRecoveredEventValue = "Backup Recovered";
    public static readonly string BackupCorruptedEventValue = "Backup Corrupted";
    public static readonly string MergeMissingPartEventValue = "Merge Missing Part";
    public static readonly string LeaderboardCheckEventName = "leaderboardCheck";
    public static readonly string LeaderboardTopRankEventName = "leaderboardTopRank";

    /// <summary>
    /// Converts an event into a string that is compatible with DeltaDNA Events.
    /// </summary>
    /// <returns>The event that was converted.</returns>
    /// <param name="eventName">Event name.</param>
    public static string GetDeltaDnaAnalyticFormat(string eventName) {
        // We need to begin the with lower case.
        char firstUpper = char.ToLower(eventName[0]);
        // Only the first character changes: "ParkLaunch" becomes 'p' + "arkLaunch" = "parkLaunch",
        // "PARK" becomes "pARK", and an already lowercase name comes back equal. An empty string
        // throws at eventName[0], and null throws before any work is done.
        string rest = eventName.Remove(0, 1);

        rest = firstUpper + rest;
        
        return rest;
    }
}
