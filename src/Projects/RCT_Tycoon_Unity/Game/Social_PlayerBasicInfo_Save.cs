/*
 * Takes a snapshot of the player's level, park value, coins, tickets and name; the save key comes
 * from PlayerBasicInfo.PlayerBasicInfoSaveKey, and the constructor registers the object with the
 * server save system.
 */
using Evrivik.RCTM.Social;
using Evrivik.RCTM.SaveManager;

public class PlayerBasicInfoSaveData : SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>
{

	public override string SAVE_PATH => PlayerBasicInfo.PlayerBasicInfoSaveKey;
	public override bool SaveToPlayfab => true;
	public override bool IsPrivate => false;

	public PlayerBasicInfoSaveData()
	{
		AddToServerSaveSystem();
	}

	public int playerLevel;
	public float parkValue;
	public float coins;
	public int tickets;
	public string playerName;

	protected override PlayerBasicInfoSaveData CompileSaveData(PlayerBasicInfo playerBasicInfoToSave)
	{
		// Each compile overwrites all five fields, so nothing needs to be cleared first.
		this.playerLevel = playerBasicInfoToSave.Level;
		this.parkValue = playerBasicInfoToSave.ParkValue;
		this.coins = playerBasicInfoToSave.Coins;
		this.tickets = playerBasicInfoToSave.Tickets;
		this.playerName = playerBasicInfoToSave.PlayerName;
		return this;
	}

}
