/*
 * Crossfades crowd and wind ambience by camera zoom every frame, so zooming out makes the wind
 * louder and the crowd quieter.
 */
using UnityEngine;

using Evrivik.RCTM.Sound;

namespace Evrivik.RCTM.Sound {
	public class AmbiencePlayer : MonoBehaviour {

		private AudioSource parkAmbience;
		private AudioSource windAmbience;

		private ParkCamera parkCamera;

		void Start()
		{
			parkAmbience = Evrivik.RCTM.Sound.SoundManager.Instance.AddAmbience(SoundManager.Instance.SoundBank.ParkCrowdAmbience);
			windAmbience = Evrivik.RCTM.Sound.SoundManager.Instance.AddAmbience(SoundManager.Instance.SoundBank.WindAmbience);

			parkCamera = UnityEngine.Camera.main.GetComponent<ParkCamera>();

			SetVolume();
		}

		void Update()
		{
			SetVolume();
		}

		private void SetVolume()
		{
			// Skips adjustment if either source was never created.
			if(parkAmbience != null && windAmbience != null)
			{
				float zoomRatio = parkCamera.ZoomRatio;
				
				// A zoom ratio of 0.25 gives crowd volume 0.75 and wind volume 0.25.
				parkAmbience.volume = 1 - zoomRatio;
				windAmbience.volume = zoomRatio;
			}
		}

	}
}
