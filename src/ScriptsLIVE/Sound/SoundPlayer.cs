/*
 * Owns the audio sources and the AudioMixer behind SoundManager. There is one source each for
 * one-shot effects, looped effects, ambience and music, plus a fixed pool of 3D sources reused in
 * turn. Looping 3D sounds get instantiated objects tracked by id. Muting sets an exposed mixer
 * parameter to MutedVolume, and unmuting restores the value that parameter had in Awake, so those
 * baselines are the levels every restore returns to.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace Evrivik.RCTM.Sound
{
	public class SoundPlayer : MonoBehaviour
	{
		/// <summary>
		/// -80 is the bottom of the Unity mixer's decibel range and is used here as silence.
		/// </summary>
		private const float MutedVolume = -80;
		private const string AmbienceVolumeParamName = "ambienceVolume";
		private const string MusicVolumeParamName = "musicVolume";
		private const string SfxVolumeParamName = "sfxVolume";
		private const string Sfx3DVolumeParamName = "sfx3DVolume";

		/// <summary>
		/// Static, so ids are unique across all SoundPlayer instances; it starts at 0 and is
		/// pre-incremented, so the first id is 1 and 0 is never handed out.
		/// </summary>
		private static int loopingSoundIdGenerator = 0;

		[SerializeField]
		private SoundBank soundBank;

		[SerializeField] AudioSource sfxPlayer;
		[SerializeField] AudioSource sfxLooper;
		[SerializeField] AudioSource ambiencePlayer;
		[SerializeField] AudioSource musicPlayer;
		[SerializeField] AudioSource[] sfx3DPlayerPool;
		[SerializeField] GameObject looping3DSoundTemplate;

		[SerializeField] AudioMixer mixer;
		[SerializeField] AudioMixerGroup sfx3DMixer;

		/// <summary>
		/// Next pool slot that PlayClipAtPoint will use.
		/// </summary>
		private int currentIndexInPool;

		private float musicVolume;
		private float ambienceVolume;
		private float sfxVolume;
		private float sfx3DVolume;

		/// <summary>
		/// Looping 3D sources, keyed by the id returned from PlayLoopingClipAtPoint.
		/// </summary>
		private Dictionary<int, AudioSource> loopingSoundCache = new Dictionary<int, AudioSource>();

		public SoundBank SoundBank { get { return soundBank; } }

		/// <summary>
		/// Captures the mixer's authored levels once; later SetFloat calls never update these
		/// fields.
		/// </summary>
		void Awake()
		{
			mixer.GetFloat(MusicVolumeParamName, out musicVolume);
			mixer.GetFloat(AmbienceVolumeParamName, out ambienceVolume);
			mixer.GetFloat(SfxVolumeParamName, out sfxVolume);
			mixer.GetFloat(Sfx3DVolumeParamName, out sfx3DVolume);
		}

		public void PlaySoundFX (AudioClip clip, float volumeScale)
		{
			if(clip != null)
			{
				// PlayOneShot does not use the clip property; assigning it is what lets
				// GetSoundFXPlaying report the most recent clip.
				sfxPlayer.clip = clip;
				sfxPlayer.PlayOneShot(clip, volumeScale);
			}
		}

		public bool IsSoundFXPlaying ()
		{
			return sfxPlayer.isPlaying;
		}

		public AudioClip GetSoundFXPlaying ()
		{
			if (IsSoundFXPlaying ())
			{
				return sfxPlayer.clip;
			}
			else
			{
				return null;
			}
		}

		public void StopSoundFXPlaying ()
		{
			if (IsSoundFXPlaying())
			{
				sfxPlayer.Stop ();
			}
		}

		public void PlaySound3D (AudioClip clip, Vector3 position, float volume, int maxDistance)
		{
			if(clip != null)
			{
				PlayClipAtPoint(clip, position, volume, maxDistance);
			}
		}

		public int PlayLoopingSound3D(AudioClip clip, Vector3 position, float volume, int maxDistance)
		{
			if (clip != null)
			{
				return PlayLoopingClipAtPoint(clip, position, volume, maxDistance);
			}

			// 0 means nothing was started and is never a valid id, so passing it to
			// StopLoopingSound3D does nothing.
			return 0;
		}

		public AudioSource AddAmbience( AudioClip clip)
		{
			if(clip != null)
			{
				// Each call adds another looping AudioSource on the ambience object, routed to the
				// same mixer group. The caller holds the returned source, since StopAmbience stops
				// only ambiencePlayer itself.
				AudioSource clone = ambiencePlayer.gameObject.AddComponent<AudioSource>();
				clone.outputAudioMixerGroup = ambiencePlayer.outputAudioMixerGroup;
				clone.loop = true;
				clone.clip = clip;
				clone.Play();

				return clone;
			}
			return null;
		}

		public void StopAmbience ()
		{
			ambiencePlayer.Stop();
		}

		public void PlayBGMusic (AudioClip clip, float volume)
		{
			if(clip != null)
			{
				musicPlayer.clip = clip;
				// Volume is clamped to the AudioSource range, so 1.5 becomes 1 and -0.2 becomes 0.
				musicPlayer.volume = Mathf.Clamp(volume, 0, 1);
				musicPlayer.Play();
			}
		}

		public void StopBGMusic ()
		{
			musicPlayer.Stop();
		}

		public void PlayLoopingSoundFX (AudioClip clip, float volume)
		{
			if(clip != null)
			{
				sfxLooper.clip = clip;
				sfxLooper.volume = Mathf.Clamp(volume, 0, 1);
				sfxLooper.Play();
			}
		}

		public void StopLoopingSoundFX ()
		{
			sfxLooper.Stop();
		}

		public void StopLoopingSound3D (int soundId)
		{
			if (loopingSoundCache.ContainsKey(soundId))
			{
				AudioSource source = loopingSoundCache[soundId];
				if(source != null)
				{
					source.Stop();
					// The entry is removed and the instantiated object destroyed, so each id can
					// be stopped once.
					loopingSoundCache.Remove(soundId);
					Destroy(source.gameObject);
				}
			}
		}

		public void SetMusicVolume (float volume)
		{
			mixer.SetFloat(MusicVolumeParamName, volume);
		}

		public void RestoreMusicVolume ()
		{
			mixer.SetFloat(MusicVolumeParamName, musicVolume);
		}

		public void MuteMusic (bool mute)
		{
			mixer.SetFloat(MusicVolumeParamName, mute ? MutedVolume : musicVolume);
		}

		public void MuteSfx (bool mute)
		{
			mixer.SetFloat(SfxVolumeParamName, mute ? MutedVolume : sfxVolume);
		}

		public void MuteAmbience (bool mute)
		{
			mixer.SetFloat(AmbienceVolumeParamName, mute ? MutedVolume : ambienceVolume);
		}

		public void Mute3D (bool mute)
		{
			mixer.SetFloat(Sfx3DVolumeParamName, mute ? MutedVolume : sfx3DVolume);
		}

		public AudioSource AddSfxObject (bool is3D)
		{
			// The new object is created at the scene root with no parent and is owned by the
			// caller.
			AudioSource clone = new GameObject("New AudioSource").AddComponent<AudioSource>();
			clone.playOnAwake = false;
			clone.outputAudioMixerGroup = is3D ? sfx3DMixer : sfxPlayer.outputAudioMixerGroup;
			return clone;
		}

		private void PlayClipAtPoint (AudioClip clip, Vector3 position, float volume, int maxDistance)
		{
			// Round-robin over the pool: with four sources, slot 3 is used and the index wraps to
			// (3+1)%4 = 0, so a fifth overlapping sound stops the oldest. The pool must not be
			// empty.
			AudioSource source = sfx3DPlayerPool[currentIndexInPool];
			source.Stop();
			source.clip = clip;
			source.transform.position = position;
			source.volume = volume;
			source.maxDistance = maxDistance;
			source.Play();
			currentIndexInPool = ++currentIndexInPool % sfx3DPlayerPool.Length;
		}

		private int PlayLoopingClipAtPoint(AudioClip clip, Vector3 position, float volume, int maxDistance)
		{
			// Each looping 3D sound gets its own instance of the template, which must carry an
			// AudioSource.
			GameObject go = Instantiate(looping3DSoundTemplate);
			AudioSource source = go.GetComponent<AudioSource>();
			source.clip = clip;
			source.transform.position = position;
			source.volume = volume;
			source.maxDistance = maxDistance;
			source.loop = true;
			int soundId = ++loopingSoundIdGenerator;
			loopingSoundCache[soundId] = source;
			source.Play();
			return soundId;
		}
	}
}
