/*
 * Listens for screen taps, projects each tap onto the ground, and when a car collider on the
 * detection layer is near that point, plays a random horn and reports a CarHonk achievement goal.
 */
using UnityEngine;
using Evrivik.RCTM;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Utils;

public class CarHornEasterEgg : MonoBehaviour {

	[SerializeField]
	private LayerMask DetectionLayer;

	const float DetectionRadius = 0.1f;

	private AudioClip[] hornSounds;

	void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so a destroyed object gets no further
		// taps.
		InputSystem.onTap += OnTapHandler;

		hornSounds = new AudioClip[]{
			Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.CarHorn01,
			Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.CarHorn02,
			Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.CarHorn03,
		};
	}
	
	void OnDestroy()
	{
		InputSystem.onTap -= OnTapHandler;
	}

	private void OnTapHandler(Vector2 tapPosition)
	{
		Vector3 tapPos = CameraUtils.ScreenToGround(tapPosition, 0f);

		if(Physics.CheckSphere(tapPos, DetectionRadius, DetectionLayer.value))
		{
			// The float Range can return its maximum, which casts to 3, so the check below keeps
			// the index within the array.
			int randIdx = (int)UnityEngine.Random.Range(0f, 3f);

			if(randIdx < hornSounds.Length)
			{
				SoundManager.Instance.PlaySoundFX(hornSounds[randIdx]);
			}

			// The honk counts toward the achievement even if no clip was played.
			EventSystem.Dispatch(
				AchievementEvents.AchievementGoal,
				new object[]{AchievementGoalEnum.CarHonk, 1});
		}
	}
}
