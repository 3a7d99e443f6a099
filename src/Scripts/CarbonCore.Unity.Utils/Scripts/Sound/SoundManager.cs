/*
 * Wraps a single lazily created manager around a SoundPlayer that lives in a prefab. The prefab is
 * loaded from Resources or, failing that, fetched asynchronously through ResourceLoader. Until
 * OnSoundManagerPrefabLoaded has run, soundPlayer is null, so every playback member, the mute
 * setters and SetSettingsFromPrefs depend on Initialize having completed. Mute choices are
 * persisted in PlayerPrefs as 0 or 1 and pushed to the player's mixer. Once loaded, the manager
 * listens for game-state and UI events and mutes or restores mixer groups as the game enters
 * building, heatmap, park, card-pack or Tapjoy placement states.
 */
using System;
using System.Collections;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;
using Copper.Utils;

namespace Evrivik.RCTM.Sound
{
	public class SoundManager : IEventObserver
	{
		public const string PrefabName = "SoundManager";
		private const string PrefabPath = "Sounds/SoundManager";
		private const string SoundPref = "IsSfxMuted";
		private const string MusicPref = "IsMusicMuted";
		/// <summary>
		/// Music level applied while a card pack opens, in the same units as the mixer's exposed
		/// volume parameters.
		/// </summary>
		private const float CardPackVolume = -20f;

		private SoundPlayer soundPlayer;

		bool isSfxMuted;
		bool isMusicMuted;
		/// <summary>
		/// Set while an asset-bundle load is pending, so repeated Initialize calls do not start a
		/// second load.
		/// </summary>
		bool isLoadingInstance;

		private static SoundManager instance;

		/// <summary>
		/// Time the last menu or popup open sound started; PlaySoundFX and PlayClose use it to hold
		/// back close sounds within 0.1 s of an open.
		/// </summary>
		private DateTime? lastOpenSound;

		private SoundManager ()
		{}

		public static SoundManager Instance
		{
			get
			{
				// Created on first access; the constructor is private, so this property is the
				// only way to obtain the instance.
				if(instance == null) { instance = new SoundManager(); }
				return instance;
			}
		}

		public bool IsSfxMuted
		{
			get { return isSfxMuted; }
			// Writing the property both persists the choice and applies it to the mixer, which
			// needs soundPlayer to exist.
			set 
			{ 
				isSfxMuted = value;
				PlayerPrefs.SetInt(SoundPref, isSfxMuted ? 1 : 0);
				soundPlayer.MuteSfx(isSfxMuted); 
			}
		}

		public bool IsMusicMuted
		{
			get { return isMusicMuted; }
			set 
			{ 
				isMusicMuted = value;
				PlayerPrefs.SetInt(MusicPref, isMusicMuted ? 1 : 0);
				soundPlayer.MuteMusic(isMusicMuted);
			}
		}

		public SoundBank SoundBank { get { return soundPlayer.SoundBank; } }

		public void Initialize()
		{
			if(isLoadingInstance) { return; }

			Debug.Log("NOW ATTEMPTING TO INIT SOUND MANAGER");
			// If the soundplayer object has not been initialized
			if(soundPlayer == null)
			{
				// Attempt to find it in Resources
				GameObject prefab = Resources.Load (PrefabPath) as GameObject;

				// If it was not found in resources, will need to load it from the AB
				if(prefab == null && !isLoadingInstance)
				{
					// The Resources lookup failed, so the prefab is requested from the asset
					// bundle, with OnSoundManagerPrefabLoaded as the callback.
					isLoadingInstance = true;
					Debug.Log("COULD NOT FIND THE RESOURCE, LOADING FROM AB");
					ResourceLoader.GetPrefabFromAsset(PrefabName, null, OnSoundManagerPrefabLoaded);
				}
				else
				{
					// Found in Resources, so the same completion path runs synchronously.
					OnSoundManagerPrefabLoaded(null, prefab);
				}
			}
		}

		public void OnSoundManagerPrefabLoaded(object callbackParameter, GameObject prefab)
		{
			Debug.Log("AB LOADING DONE");
			// If the prefab was not null
			if(prefab != null)
			{
				Debug.Log("PREFAB WAS NOT NULL");
				// Clearing the flag lets later Initialize calls through; they then do nothing,
				// because soundPlayer is now set.
				isLoadingInstance = false;
				// Instantiate the prefab
				GameObject go = GameObject.Instantiate(prefab) as GameObject;
				// Retreive the SoundPlayer component 					
				soundPlayer = go.GetComponent<SoundPlayer>();
				// Prevent the object to be destroyed
				GameObject.DontDestroyOnLoad(soundPlayer);

				// Registration happens only after the player exists, since HandleEvent calls into
				// it.
				EventSystem.Register(this, new Type[] { typeof(GameStateEvent), typeof(UIEvent) });
			}
		}

		public void SetSettingsFromPrefs()
		{
			// Missing keys default to 0, meaning unmuted; going through the setters writes the
			// values back and applies them to the mixer.
			IsMusicMuted = (PlayerPrefs.GetInt(MusicPref, 0) != 0);
			IsSfxMuted = (PlayerPrefs.GetInt(SoundPref, 0) != 0);
		}

		public void PlaySoundFX (AudioClip clip, float volumeScale = 1)
		{
			// A menu or popup close sound is dropped when another effect is already playing; other
			// clips always pass this first test.
			if ((!soundPlayer.IsSoundFXPlaying () || (clip != SoundBank.MenuClose && clip != SoundBank.PopupClose))
				&& (clip != SoundBank.MenuClose || clip != SoundBank.PopupClose
				|| lastOpenSound == null || (DateTime.Now - lastOpenSound.Value).TotalSeconds > 0.1))
			{
				// A close sound that is still playing is cut off, so the new clip is not layered
				// over it.
				if (soundPlayer.IsSoundFXPlaying () && (soundPlayer.GetSoundFXPlaying () == SoundBank.MenuClose || soundPlayer.GetSoundFXPlaying () == SoundBank.PopupClose))
				{
					soundPlayer.StopSoundFXPlaying ();
				}

				if (clip == SoundBank.MenuOpen || clip == SoundBank.PopupOpen)
				{
					lastOpenSound = DateTime.Now;
				}

				if (clip == SoundBank.MenuClose || clip == SoundBank.PopupClose)
				{
					// Close sounds are deferred to a coroutine rather than played now, so an open
					// sound that follows right after can suppress them.
					CoroutineRunner.RunCoroutine(PlayClose(clip, volumeScale));
				}
				else
				{
					soundPlayer.PlaySoundFX (clip, volumeScale);
				}
			}
		}

		IEnumerator PlayClose (AudioClip clip, float volumeScale)
		{
			yield return new WaitForSeconds (0.1f);

			// After the 0.1 s wait, the close sound plays only if nothing is playing and no open
			// sound started in the last 0.1 s. For example, a close at t=0 followed by an open at
			// t=0.05 is checked at t=0.1 and dropped.
			if (!soundPlayer.IsSoundFXPlaying () && (lastOpenSound == null || (DateTime.Now - lastOpenSound.Value).TotalSeconds > 0.1))
			{
				soundPlayer.PlaySoundFX (clip, volumeScale);
			}
		}

		public bool IsSoundFXPlaying ()
		{
			return soundPlayer.IsSoundFXPlaying ();
		}

		public void PlaySound3D (AudioClip clip, Vector3 position, int maxDistance = 100, float volume = 1)
		{
			// The argument order differs: SoundPlayer takes volume before maxDistance.
			soundPlayer.PlaySound3D (clip, position, volume, maxDistance);
		}

		public AudioSource AddAmbience (AudioClip clip)
		{
			return soundPlayer.AddAmbience(clip);
		}

		public void StopAmbience ()
		{
			soundPlayer.StopAmbience();
		}

		public void PlayBGMusic (AudioClip clip, float volume = 1)
		{
			soundPlayer.PlayBGMusic (clip, volume);
		}

		public void StopBGMusic ()
		{
			soundPlayer.StopBGMusic();
		}

		public void PlayLoopingSoundFX (AudioClip clip, float volumeScale = 1)
		{
			soundPlayer.PlayLoopingSoundFX(clip, volumeScale);
		}

		public void StopLoopingSoundFX ()
		{
			soundPlayer.StopLoopingSoundFX();
		}

		public int PlayLoopingSound3D (AudioClip clip, Vector3 position, int maxDistance = 100, float volume = 1)
		{
			return soundPlayer.PlayLoopingSound3D(clip, position, volume, maxDistance);
		}

		public void StopLoopingSound3D (int soundId)
		{
			soundPlayer.StopLoopingSound3D (soundId);
		}

		public AudioSource AddSfxObject (bool is3D)
		{
			return soundPlayer.AddSfxObject(is3D);
		}

		/// <summary>
		/// GameStateEvent and UIEvent are the two event types registered in
		/// OnSoundManagerPrefabLoaded.
		/// </summary>
		public void HandleEvent(IComparable gameEvent, object data)
		{
			if(gameEvent is GameStateEvent)
			{
				switch((GameStateEvent)gameEvent)
				{
					// Leaving the builder or heatmap views brings back 3D effects and ambience,
					// skipped when the user has muted effects.
					case GameStateEvent.QuitCoasterBuildingState: case GameStateEvent.QuitHeatmapsState:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(false);
							soundPlayer.MuteAmbience(false);
						}
						break;
					case GameStateEvent.CoasterBuildingState: case GameStateEvent.HeatmapsState:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(true);
							soundPlayer.MuteAmbience(true);
						}
						break;
					// Park loading and exit mute 3D sound and ambience regardless of the user
					// setting, and entering the park unmutes them the same way.
					case GameStateEvent.ParkLoading: case GameStateEvent.ParkExited:
						soundPlayer.Mute3D(true);
						soundPlayer.MuteAmbience(true);
						break;
					case GameStateEvent.ParkBeingEntered: case GameStateEvent.ParkEntered:
						soundPlayer.Mute3D(false);
						soundPlayer.MuteAmbience(false);
						break;
				}
			}
			else if(gameEvent is UIEvent)
			{
				switch((UIEvent)gameEvent)
				{
					case UIEvent.OpenPackPressed:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(true);
							soundPlayer.MuteAmbience(true);
						}
						if(!IsMusicMuted)
						{
							// Lowers music to CardPackVolume while the pack opens; OpenPackEnded
							// restores the level captured by SoundPlayer.Awake.
							soundPlayer.SetMusicVolume (CardPackVolume);
						}
						break;
					case UIEvent.OpenPackEnded:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(false);
							soundPlayer.MuteAmbience(false);
						}
						if(!IsMusicMuted)
						{
							soundPlayer.RestoreMusicVolume ();
						}
						break;
					// During the placement, every mixer group the user has not already muted is
					// silenced.
					case UIEvent.TapjoyPlacementEntered:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(true);
							soundPlayer.MuteAmbience(true);
							soundPlayer.MuteSfx (true);
						}
						if(!IsMusicMuted)
						{
							soundPlayer.MuteMusic (true);
						}
						break;
					case UIEvent.TapjoyPlacementExited:
						if(!IsSfxMuted)
						{
							soundPlayer.Mute3D(false);
							soundPlayer.MuteAmbience(false);
							soundPlayer.MuteSfx (false);
						}
						if(!IsMusicMuted)
						{
							// RestoreMusicVolume writes the same baseline as MuteMusic(false), so
							// it also ends the music mute set on entry.
							soundPlayer.RestoreMusicVolume();
						}
						break;
				}
			}
		}
	}
}
