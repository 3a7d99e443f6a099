/*
 * Drives the two trains of the train station landmark, each moving along its local Z axis between
 * a station position and a tunnel position set in the inspector. Entering the park or gaining a
 * level places them according to whether the player has reached the unlock level. A running train
 * station campaign starts a looping coroutine that swaps the trains in and out, along with a
 * looping 3D sound on each train. Pausing or stopping the campaign clears shouldSendTrains so the
 * coroutine ends after its current cycle, while leaving the park stops it at once. Tapping the
 * landmark's own collider opens the icon marker bubbles.
 */
using System;
using System.Collections;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using UnityEngine;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;

public class TrainStationLandmark : MonoBehaviour, IEventObserver 
{
	[SerializeField]
	private GameObject trainA;

	[SerializeField]
	private GameObject trainB;

	[SerializeField]
	private float trainAInStationZPos;

	[SerializeField]
	private float trainAInTunnelZPos;

	[SerializeField]
	private float trainBInStationZPos;

	[SerializeField]
	private float trainBInTunnelZPos;

	private AudioSource trainASound;
	private AudioSource trainBSound;

	IEnumerator trainAnimation;

	private bool shouldSendTrains;

	void Start () {
		InputSystem.onTap += OnTapHandler;
		// Registration and sound creation come before the dispatch below so this object's own
		// handler can react to it and play the sounds.
		EventSystem.Register(this, typeof(GameStateEvent), typeof(UIEvent), typeof(CampaignBoostEvents));
		trainASound = SetTrainSound (trainA);
		trainBSound = SetTrainSound (trainB);

		// A campaign already running when the landmark starts is replayed as a start event.
		if (MarketingCampaignsManager.Instance.IsTrainStationSent)
		{
			EventSystem.Dispatch(CampaignBoostEvents.OnTrainStationCampaignStarted, null);
		}
	}

	void OnDestroy()
	{
		InputSystem.onTap -= OnTapHandler;
		EventSystem.Unregister(this, typeof(GameStateEvent), typeof(UIEvent), typeof(CampaignBoostEvents));
	}

	private void OnTapHandler(Vector2 tapPosition)
	{
		Collider collider = CameraUtils.RaycastFromInput(tapPosition);

		// Taps that hit nothing or hit another object are ignored.
		if (collider == null || !collider.gameObject.Equals(gameObject))
		{
			return;
		}
		TrainStationIconMarkerManager.Instance.OpenIconMarkerBubbles();
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			switch ((GameStateEvent) gameEvent)
			{
				case GameStateEvent.ParkBeingEntered:
					PositionTrainsAccordingToPlayerLevel();
					break;

				case GameStateEvent.ParkExited:
					shouldSendTrains = false;

					if (trainAnimation != null)
					{
						CoroutineRunner.StopCoroutine(trainAnimation);
					}
					break;
			}
		}

		else if (gameEvent is UIEvent)
		{
			switch ((UIEvent) gameEvent)
			{
				case UIEvent.AddLevelEvent:
					PositionTrainsAccordingToPlayerLevel();
					break;
			}
		}

		else if (gameEvent is CampaignBoostEvents)
		{
			switch ((CampaignBoostEvents) gameEvent)
			{
				case CampaignBoostEvents.OnTrainStationCampaignStarted:
				case CampaignBoostEvents.OnTrainShouldResume:
					shouldSendTrains = MarketingCampaignsManager.Instance.IsTrainStationSent;
					if (shouldSendTrains == true)
					{
						// Any previous loop is stopped first so only one animation drives the
						// trains.
						if (trainAnimation != null)
						{
							CoroutineRunner.StopCoroutine(trainAnimation);
						}
						trainAnimation = AnimateTrainsOnCampaignStarted();
						CoroutineRunner.RunCoroutine(trainAnimation);
						if (trainASound != null) {
							trainASound.Play ();
						}
						if (trainBSound != null) {
							trainBSound.Play ();
						}
					}
					break;

				case CampaignBoostEvents.OnTrainStationCampaignStopped:
				case CampaignBoostEvents.OnTrainShouldPause:
					// Sounds are stopped only if trains were being sent, since they are started
					// only in that state.
					if (shouldSendTrains == true) {
						if (trainASound != null) {
							trainASound.Stop ();
						}
						if (trainBSound != null) {
							trainBSound.Stop ();
						}
					}
					shouldSendTrains = false;
					break;
			}
		}
	}

	private void PositionTrainsAccordingToPlayerLevel()
	{
		// Below the unlock level both trains wait in the tunnel; otherwise train A sits in the
		// station and B in the tunnel, the state the animation loop starts from.
		if (Account.Instance.PlayerLevel < MarketingCampaignsManager.Instance.GetLevelToUnlockTrainStation)
		{
			if (trainA != null)
			{
				Vector3 oldPos = trainA.transform.localPosition;
				trainA.transform.localPosition = new Vector3(oldPos.x,
				                                             oldPos.y,
				                                             trainAInTunnelZPos);
			}

			if (trainB != null)
			{
				Vector3 oldPos = trainB.transform.localPosition;
				trainB.transform.localPosition = new Vector3(oldPos.x,
				                                             oldPos.y,
				                                             trainBInTunnelZPos);
			}
		}
		else
		{
			if (trainA != null)
			{
				Vector3 oldPos = trainA.transform.localPosition;
				trainA.transform.localPosition = new Vector3(oldPos.x,
				                                             oldPos.y,
				                                             trainAInStationZPos);
			}

			if (trainB != null)
			{
				Vector3 oldPos = trainB.transform.localPosition;
				trainB.transform.localPosition = new Vector3(oldPos.x,
				                                             oldPos.y,
				                                             trainBInTunnelZPos);
			}
		}
	}

	public IEnumerator AnimateTrainsOnCampaignStarted()
	{
		WaitForSeconds waitFor1_7SecondsInstance = new WaitForSeconds(1.7f);
		WaitForSeconds waitFor3SecondsInstance = new WaitForSeconds(3.0f);

		// The flag is checked once per cycle, so clearing it lets the current cycle finish with
		// train A back in the station.
		while (shouldSendTrains)
		{
			// One cycle: A leaves over 1.5 s, B arrives 1.7 s later and stays 3 s, then leaves,
			// and A returns 1.7 s after that, giving 1.7 + 3 + 1.7 + 3 = 9.4 s per cycle.
			if (trainA != null)
			{
				trainA.transform.DOLocalMoveZ(trainAInTunnelZPos, 1.5f).SetEase(Ease.InSine);
			}

			yield return waitFor1_7SecondsInstance;

			if (trainB != null)
			{
				trainB.transform.DOLocalMoveZ(trainBInStationZPos, 1.5f).SetEase(Ease.OutSine);
			}

			yield return waitFor3SecondsInstance;

			if (trainB != null)
			{
				trainB.transform.DOLocalMoveZ(trainBInTunnelZPos, 1.5f).SetEase(Ease.InSine);
			}

			yield return waitFor1_7SecondsInstance;

			if (trainA != null)
			{
				trainA.transform.DOLocalMoveZ(trainAInStationZPos, 1.5f).SetEase(Ease.OutSine);
			}

			yield return waitFor3SecondsInstance;
		}
	}

	/// <summary>
	/// Creates a looping sound attached at the train's origin so it follows the train, fully 3D
	/// with linear falloff out to 100 units and no Doppler shift.
	/// </summary>
	private AudioSource SetTrainSound(GameObject train) {
		AudioSource sound = SoundManager.Instance.AddSfxObject (true);
		sound.transform.SetParent (train.transform);
		sound.transform.localPosition = Vector3.zero;
		sound.spatialBlend = 1.0f;
		sound.rolloffMode = AudioRolloffMode.Linear;
		sound.maxDistance = 100.0f;
		sound.dopplerLevel = 0.0f;
		sound.loop = true;
		sound.volume = 1;
		sound.clip = SoundManager.Instance.SoundBank.TrainStation;
		return sound;
	}
}
