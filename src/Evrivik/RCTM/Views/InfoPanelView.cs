/*
 * Hosts three info panels (small, large and park entrance) and activates one of them for a
 * selected park entity, driven by command structs passed to UpdateView. INITIALIZE picks the panel
 * from the entity's card type, SHOW_PARK_ENTRANCE opens the entrance panel, REFRESH_VIEW refreshes
 * the panel that was last chosen, and CLOSE_VIEW tears the view down. The view also closes itself
 * on the terraform editor game state and on build, open-pack or debug button UI events. Every
 * teardown path goes through Dispose, which unregisters the event listener and disposes all three
 * panels.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;

namespace Evrivik.RCTM.Views
{
	public class InfoPanelView : BaseView, IEventObserver
	{
		public enum INFO_PANEL_VIEW_COMMAND
		{
			INITIALIZE,
			REFRESH_VIEW,
			SHOW_PARK_ENTRANCE,
			CLOSE_VIEW
		}

		public struct InfoPanelViewCommandStruct
		{
			public INFO_PANEL_VIEW_COMMAND command;
			public ParkEntity parkEntity;
		}

		/// <summary>
		/// Set only by INITIALIZE or SHOW_PARK_ENTRANCE. REFRESH_VIEW and the move button act on
		/// this panel, so one of those two commands has to come first.
		/// </summary>
		private InfoPanel currentActiveInfoPanel;

		/// <summary>
		/// Set only by the move button, so that TransitionOut leaves focus off the main HUD while
		/// an entity is being moved.
		/// </summary>
		private bool isMovingEntity;

		[SerializeField]
		private InfoPanelSmall infoPanelSmall;

		[SerializeField]
		private InfoPanelCollectableEntities infoPanelLarge;

		[SerializeField]
		private InfoPanelParkEntrance infoPanelParkEntrance;

		/// <summary>
		/// Start's Register and Dispose's Unregister share this array, so subscribe and unsubscribe
		/// always cover the same event types.
		/// </summary>
		private readonly System.Type[] eventsToListen = new System.Type[2]
		{
			typeof(GameStateEvent),
			typeof(UIEvent)
		};

		protected void Start()
		{
			EventSystem.Register(this, eventsToListen);
			EventSystem.Dispatch(CampaignBoostEvents.OnCloseMarketingCampaignFeedBack, null);
		}

		public void HandleEvent(System.IComparable gameEvent, object data)
		{
			// Game-state events close the view only for the terraform editor state. Among UI
			// events, only the build, open-pack and debug buttons close it, and everything else is
			// ignored.
			if (!(gameEvent is GameStateEvent))
			{
				if (gameEvent is UIEvent)
				{
					switch ((UIEvent)gameEvent)
					{
					case UIEvent.BuildButtonPressed:
					case UIEvent.OpenPackPressed:
					case UIEvent.DebugButtonPressed:
						RemoveThisView();
						break;
					}
				}
			}
			else if ((GameStateEvent)gameEvent == GameStateEvent.TerraformEditorState)
			{
				RemoveThisView();
			}
		}

		private void RemoveThisView()
		{
			// A collectable panel has its own price panel, which is closed before the view is
			// disposed and removed from the view manager.
			if (currentActiveInfoPanel is InfoPanelCollectable)
			{
				((InfoPanelCollectable)currentActiveInfoPanel).ClosePricePanel();
			}
			Dispose();
			ViewManager.Instance.RemoveView(viewID);
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			// The back button uses the same teardown as CLOSE_VIEW.
			OnBackButtonPressed = RemoveThisView;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			// Focus is not given back to the main HUD when the view is leaving because of the move
			// button.
			if (!isMovingEntity)
			{
				ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewID.MainHUDView).ViewGainedFocus();
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			Dispose();
			base.TransitionOut(onOutComplete);
		}

		private void Dispose()
		{
			EventSystem.Unregister(this, eventsToListen);
			infoPanelSmall.Dispose();
			infoPanelLarge.Dispose();
			infoPanelParkEntrance.Dispose();
		}

		public override void UpdateView(object data)
		{
			base.UpdateView(data);
			// Null data and any object that is not an InfoPanelViewCommandStruct are ignored after
			// the base update.
			if (data == null)
			{
				return;
			}
			if (data is InfoPanelViewCommandStruct)
			{
				InfoPanelViewCommandStruct infoPanelViewCommandStruct = (InfoPanelViewCommandStruct)data;
				switch (infoPanelViewCommandStruct.command)
				{
				case INFO_PANEL_VIEW_COMMAND.INITIALIZE:
					ShowInfoPanelForParkEntity(infoPanelViewCommandStruct.parkEntity);
					break;
				case INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW:
					RefreshInfoPanel();
					break;
				case INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW:
					RemoveThisView();
					break;
				case INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE:
					// The entrance panel needs no entity, so parkEntity is not read for this
					// command.
					CloseAllInfoPanels();
					infoPanelParkEntrance.gameObject.SetActive(true);
					currentActiveInfoPanel = infoPanelParkEntrance;
					break;
				}
			}
		}

		private void ShowInfoPanelForParkEntity(ParkEntity parkEntity)
		{
			CloseAllInfoPanels();
			// Prop and Utilities use the small panel, while Blueprint, BYO, FlatRide, Resto, Shop
			// and Station use the large one. Any other card type activates no panel and leaves
			// currentActiveInfoPanel unchanged, but the open sound still plays.
			switch (parkEntity.parkEntityData.cardType)
			{
			case CardTypeEnum.Prop:
			case CardTypeEnum.Utilities:
				infoPanelSmall.SetParkEntity(parkEntity);
				infoPanelSmall.gameObject.SetActive(true);
				currentActiveInfoPanel = infoPanelSmall;
				break;
			case CardTypeEnum.Blueprint:
			case CardTypeEnum.BYO:
			case CardTypeEnum.FlatRide:
			case CardTypeEnum.Resto:
			case CardTypeEnum.Shop:
			case CardTypeEnum.Station:
				infoPanelLarge.SetParkEntity(parkEntity);
				infoPanelLarge.gameObject.SetActive(true);
				currentActiveInfoPanel = infoPanelLarge;
				// Ride data fires the ride-specific tutorial step before the general large-panel
				// step.
				if (parkEntity.parkEntityData is RideData)
				{
					EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenRideInfoPanel");
				}
				EventSystem.Dispatch(TutorialEvent.Tutorial, "OpenLargeInfoPanel");
				break;
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
		}

		private void RefreshInfoPanel()
		{
			currentActiveInfoPanel.RefreshInfoPanel();
		}

		private void CloseAllInfoPanels()
		{
			// The else-if chain closes only the first active panel, checking in the order small,
			// large, entrance.
			if (infoPanelSmall.gameObject.activeSelf)
			{
				infoPanelSmall.CloseInfoPanel();
			}
			else if (infoPanelLarge.gameObject.activeSelf)
			{
				infoPanelLarge.CloseInfoPanel();
			}
			else if (infoPanelParkEntrance.gameObject.activeSelf)
			{
				infoPanelParkEntrance.CloseInfoPanel();
			}
		}

		public void UI_MoveButtonPressed()
		{
			// The flag is set before teardown so that TransitionOut sees it. The panel handles the
			// move before the view is removed.
			isMovingEntity = true;
			currentActiveInfoPanel.MoveEntityButtonPressed();
			RemoveThisView();
		}
	}
}
