/*
 * Holds a serializable copy of the player's account state. CompileSaveData fills it from an
 * Account, and it is stored through the SaveData base.
 */
using UnityEngine;

using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.SaveManager;


public class AccountSaveData : SaveData<Evrivik.RCTM.Player.Account, AccountSaveData> 
{
	public int playerLevel;
	public int playerExperience;
	public string lastDailyRewardDateTime;
	public string lastVideoRewardDateTime;
	public bool dailyRewardVideoShown;
	public bool hasConnectedToFacebook;
	public bool hasConnectedToGamingNetwork;
    public bool hasAskedForPushNotifications;
    public bool hasDismissedNotifications;
    public bool hasRescheduledNotifPopup;
    public string lastAnnouncementTypeShown;
    public int lastAnnouncementVersionShown;
	public string allUnlockedFencesID;
    public int globalRank;
    public int localRank;

	/// <summary>
	/// The same name is used in the save folder and the backup folder, so BackupManager restores
	/// this record by a plain file copy.
	/// </summary>
	public override string SAVE_PATH 
	{
		get
		{
			return "Account.gd";
		}
	}

	/// <summary>
	/// Unlike the base default, this record is flagged for PlayFab saving.
	/// </summary>
	public override bool SaveToPlayfab 
	{
		get {
			return true;
		}
	}

	/// <summary>
	/// Overwrites every field from the account and returns this same instance, which is what
	/// CreateSaveDataObject hands back.
	/// </summary>
	protected override AccountSaveData CompileSaveData (Evrivik.RCTM.Player.Account accountToSave) 
	{
		playerLevel = accountToSave.PlayerLevel;
		playerExperience = accountToSave.PlayerXP;
		// Date-times are kept as strings produced by JsonUtilityX.DateTime2String rather than as
		// DateTime values.
		lastDailyRewardDateTime = JsonUtilityX.DateTime2String(accountToSave.LastDailyRewardDateTime);
		lastVideoRewardDateTime = JsonUtilityX.DateTime2String(accountToSave.LastVideoRewardDateTime);
		dailyRewardVideoShown = accountToSave.DailyRewardVideoShown;
		hasConnectedToFacebook = accountToSave.HasConnectedToFacebook;
		hasConnectedToGamingNetwork = accountToSave.HasConnectedToGamingNetwork;
        hasAskedForPushNotifications = accountToSave.HasAskedForPushNotifications;
        hasDismissedNotifications = accountToSave.HasDismissedNotifications;
        hasRescheduledNotifPopup = accountToSave.HasRescheduledNotifPopup;
        lastAnnouncementTypeShown = accountToSave.GetLastAnnouncementTypeSeen();
        lastAnnouncementVersionShown = accountToSave.GetLastAnnouncementVersionSeen();
		allUnlockedFencesID = accountToSave.UnlockedFences;
        globalRank = accountToSave.GlobalRank;
        localRank = accountToSave.LocalRank;

		return this;
	}

}
