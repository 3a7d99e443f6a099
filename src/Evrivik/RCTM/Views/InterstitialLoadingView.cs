/*
 * Loading screen that shows a progress bar, a stage or tip message, and the player's PlayFab id
 * once a connection exists. Progress arrives as floats through UpdateView. Stage changes arrive as
 * LoadingEvents while the view is registered, between TransitionIn and TransitionOut. Update keeps
 * polling until a player id is known. Entering dispatches the park-loading game state, and leaving
 * unloads the logo texture and the background sprite through Resources.
 */
using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Views
{
	public class InterstitialLoadingView : BaseView, IEventObserver
	{
		/// <summary>
		/// These are localization keys for each loading stage. HandleEvent repeats the same strings
		/// as literals, so a key change must be made in both places.
		/// </summary>
		private const string LOADING_MESSAGE_GAMEDATA_ID = "view__loading__expl__gamedata";

		private const string LOADING_MESSAGE_DOWLOAND_ASSETS_ID = "view__loading__expl__download_assets";

		private const string LOADING_MESSAGE_ACCOUNT_ID = "view__loading__expl__account";

		private const string LOADING_MESSAGE_SAVEGAME_ID = "view__loading__expl__savegame";

		private const string LOADING_MESSAGE_PREPARING_ID = "view__loading__expl__preparing";

		/// <summary>
		/// A tip key is this prefix followed by a number, for example
		/// view__loading__tip_message_12.
		/// </summary>
		private const string LOADING_TIP_ID_PREFIX = "view__loading__tip_message_";

		/// <summary>
		/// Upper bound passed to the random generator when picking a tip number.
		/// </summary>
		private const int LAST_LOADING_MESSAGE_NUMBERED_VALUE = 47;

		[SerializeField]
		private Text tipMessage;

		[SerializeField]
		private Slider loadingBar;

		[SerializeField]
		private Text buildNumber;

		[SerializeField]
		private Text playerId;

		[SerializeField]
		private Text playerIdLabel;

		[SerializeField]
		private RawImage logo;

		[SerializeField]
		private Image bg;

		private string playfabId = string.Empty;

		public override void UpdateView(object data)
		{
			// A value of exactly 1 fills the bar, and any other float is added as an increment.
			// For example, the 0.05 set in Awake plus 0.25 gives 0.30. Slider.normalizedValue
			// clamps to the range 0 to 1, so an overshoot stops at full.
			if (data is float)
			{
				float percentage = (float)data;
				if (percentage != 1f)
				{
					AddToLoadedPercentage(percentage);
				}
				else
				{
					SetLoadComplete();
				}
			}
		}

		private void AddToLoadedPercentage(float percentage)
		{
			loadingBar.normalizedValue += percentage;
		}

		private void SetLoadComplete()
		{
			loadingBar.normalizedValue = 1f;
		}

		private void Awake()
		{
			// Starts the bar at 5% so that it is not empty when first shown.
			loadingBar.normalizedValue = 0.05f;
			SetPlayerIdValue();
			buildNumber.gameObject.SetActive(false);
		}

		public void Update()
		{
			// Polls every frame while the id is blank or the unknown placeholder, so the id
			// appears as soon as PlayFab connects after the view has opened.
			if (playerId.text.Length == 0 || playerId.text == PlayerBasicInfo.UnknownPlayerId)
			{
				SetPlayerIdValue();
			}
		}

		private void SetPlayerIdValue()
		{
			// Without a PlayFab connection the id is empty, and both the id text and its label are
			// hidden.
			string shownPlayerId = (!SocialPlatformsManager.Instance.IsPlayfabConnected()) ? string.Empty : SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId;
			playerId.text = shownPlayerId;
			playerId.gameObject.SetActive(shownPlayerId != string.Empty);
			playerIdLabel.gameObject.SetActive(shownPlayerId != string.Empty);
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			// A random tip is shown first, and stage messages from LoadingEvents replace it later.
			RandomizeLoadingMessageTip();
			EventSystem.Register(this, typeof(LoadingEvents));
			EventSystem.Dispatch(GameStateEvent.ParkLoading);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			Resources.UnloadAsset(logo.texture);
			Resources.UnloadAsset(bg.sprite);
			EventSystem.Unregister(this, typeof(LoadingEvents));
			base.TransitionOut(onOutComplete);
		}

		public void HandleEvent(System.IComparable gameEvent, object data)
		{
			if (gameEvent is LoadingEvents)
			{
				// Known stages show their fixed message, and any other LoadingEvents value picks a
				// new random tip. The message object is reactivated after every case.
				switch ((LoadingEvents)gameEvent)
				{
				case LoadingEvents.GameDataChecking:
					tipMessage.text = Localization.Instance.GetLocalizedString("view__loading__expl__gamedata");
					break;
				case LoadingEvents.GameAssetsDownloading:
					tipMessage.text = Localization.Instance.GetLocalizedString("view__loading__expl__download_assets");
					break;
				case LoadingEvents.AccountLoading:
					tipMessage.text = Localization.Instance.GetLocalizedString("view__loading__expl__account");
					break;
				case LoadingEvents.SaveGameLoading:
					tipMessage.text = Localization.Instance.GetLocalizedString("view__loading__expl__savegame");
					break;
				case LoadingEvents.PreparingPark:
					tipMessage.text = Localization.Instance.GetLocalizedString("view__loading__expl__preparing");
					break;
				default:
					RandomizeLoadingMessageTip();
					break;
				}
				tipMessage.gameObject.SetActive(true);
			}
		}

		private void RandomizeLoadingMessageTip()
		{
			// The tip key is built from a number drawn by the generator's Range between 0 and
			// LAST_LOADING_MESSAGE_NUMBERED_VALUE.
			int tipNumber = RandomNumberGenerator.Instance.Range(0, LAST_LOADING_MESSAGE_NUMBERED_VALUE);
			string localizedString = Localization.Instance.GetLocalizedString("view__loading__tip_message_" + tipNumber.ToString());
			// A result that still starts with the key prefix is treated as having no translation,
			// so the message is hidden instead of showing a key-like string.
			if (!localizedString.StartsWith("view__loading__tip_message_"))
			{
				tipMessage.text = localizedString;
			}
			else
			{
				tipMessage.gameObject.SetActive(false);
			}
		}
	}
}
