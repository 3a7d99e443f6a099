/*
 * Holds the player's PlayFab id, name and a summary of level, park value and currencies. Save
 * copies the live values from SimulationManager, Account and Wallet into the object and writes it
 * through SaveData; Load restores only level and park value. The object saves itself whenever the
 * player comes back from the store.
 */
using System;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;

namespace Evrivik.RCTM.Social
{
	public class PlayerBasicInfo : IEventObserver
	{
		#region Variables

		public static readonly string PlayerBasicInfoSaveKey = "PlayerBasicInfoSaveData.gd";
		/// <summary>
		/// Key under which LeaderboardsManager reads other players' stored info from PlayFab user
		/// data.
		/// </summary>
		public static readonly string PlayerBasicInfoKeyPlayfab = "PlayerBasicInfoSaveData.gd0";

		public static readonly string UnknownPlayerId = "N/A";

		[NonSerialized]
		private string playfabId = UnknownPlayerId;

		private string playerName = string.Empty;

		public Action<string, string> OnPlayfabIdChanged;

		public float Coins;
		public int Tickets;

		#endregion

		#region Getters

		/// <summary>
		/// A null or empty id is stored as "N/A". OnPlayfabIdChanged receives the old and new ids
		/// on every set, even when they match.
		/// </summary>
		public string PlayfabId
		{
			get
			{
				return playfabId;
			}
			set
			{	
				string oldId = playfabId;

				if(value == null || value.Length == 0 )
				{
					playfabId = UnknownPlayerId;
				}
				else
				{
					playfabId = value;
				}

				if(OnPlayfabIdChanged != null)
				{
					OnPlayfabIdChanged(oldId, playfabId);
				}
			}
		}

		public int Level { get; set; }
		public float ParkValue { get; set; }

		public string PlayerName
		{
			get
			{
				return playerName;
			}
		}

		#endregion

		#region Public Methods

		public void SetPlayerName(string name, bool shouldSave = false)
		{
			playerName = name;

			if(shouldSave)
			{
				Save();
			}
		}

		#endregion

		#region IEventObserver implementation

		~PlayerBasicInfo()
		{
			EventSystem.Unregister(this, typeof(UIEvent));
		}

		public PlayerBasicInfo()
		{
			EventSystem.Register(this, typeof(UIEvent));
		}

		public void HandleEvent(IComparable gameEvent, System.Object data)
		{	
			if(gameEvent is UIEvent && ((UIEvent)gameEvent) == UIEvent.onBackFromStore)
			{
				Save();
			}

		}
		#endregion

		/// <summary>
		/// Needs simulation, account and wallet loaded first; otherwise the game closes with a
		/// localized error and nothing is written.
		/// </summary>
		public void Save()
		{	
			if(SimulationManager.Instance.isLoaded == false || Account.Instance.isLoaded == false || Wallet.Instance.isLoaded == false)
			{
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerBasicInfo:Save");
				return;
			}

			ParkValue = SimulationManager.Instance.ParkValue;
			Level = Account.Instance.PlayerLevel;
			Coins = Wallet.Instance.SoftCurrency;
			Tickets = Wallet.Instance.HardCurrency;	

			SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>.CreateSaveDataObject(this).Save();
		}

		/// <summary>
		/// When no save data is found, nothing changes.
		/// </summary>
		public void Load()
		{
			PlayerBasicInfoSaveData info = SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>.LoadSaveData();
			if(info == null)
			{
				return;
			}

			Level = info.playerLevel;
			ParkValue = info.parkValue;
		}

		/// <summary>
		/// The id goes through the PlayfabId setter, so copying also fires OnPlayfabIdChanged.
		/// </summary>
		public void Copy(PlayerBasicInfo original)
		{	
			PlayfabId = original.PlayfabId;
			Level = original.Level;
			ParkValue = original.ParkValue;
			Coins = original.Coins;
			Tickets = original.Tickets;
			playerName = original.PlayerName;
		}
	}
}
