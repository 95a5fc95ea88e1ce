/*
 * Drives wind ambience and background music from scene startup notifications, and plays a click
 * sound on UI click notifications. Both handlers are subscribed in Awake. On each scene startup,
 * wind starts or fades only when the snapshot's wind flag differs from the tracked state. The
 * music type then picks a clip, and that choice either keeps the current track, fades it out, or
 * crossfades it into a new one.
 */
using DG.DeAudio;
using UnityEngine;
using DG.OBSARIX.Data;

// <summary>
// Attach to a GameObject in a Scene to start music and ambient related audios
// </summary>
namespace DG.OBSARIX
{
	public class AudioManager : MonoBehaviour
	{
		/// <summary>
		/// Static, so it is shared by every AudioManager instance and outlives a destroyed one; it
		/// is compared by reference to tell whether the chosen track is already playing.
		/// </summary>
		static DeAudioClipData _currPlayingMusic;
		bool _isPlayingWind;

		#region Unity + Init

		void Awake()
		{
			Notifier.OnSceneStartup += OnSceneStartupHandler;
			Notifier.OnUIClick += OnUIClickHandler;
		}

		void Start( )
		{
		}

		#endregion

		#region Callbacks

		void OnSceneStartupHandler( SceneSnapshot sceneSnapshot )
		{
			// When the flag matches the current state, nothing happens, so the wind continues
			// uninterrupted across scenes.
			if (sceneSnapshot.hasWind && !_isPlayingWind) {
				_isPlayingWind = true;
				DeAudioManager.Play(AppSettings.I.wind);
			} else if (!sceneSnapshot.hasWind && _isPlayingWind) {
				_isPlayingWind = false;
				DeAudioManager.FadeOut(AppSettings.I.wind.clip, 1.5f, true, FadeBehaviour.StopAndRewind);
			}

			DeAudioClipData data = null;
			switch (sceneSnapshot.musicType) {
			case Enums.MusicType.Melancholic:
				data = AppSettings.I.melancholicMusic;
				break;
			case Enums.MusicType.Ambient:
				data = AppSettings.I.ambientMusic;
				break;
			case Enums.MusicType.Chamber:
				data = AppSettings.I.chamberMusic;
				break;
			}
			// A music type with no case here, or a null settings entry, fades out the current
			// track over 2 seconds and starts nothing.
			if (data == null) {
				if (_currPlayingMusic != null) DeAudioManager.FadeOut(_currPlayingMusic.clip, 2, true, FadeBehaviour.StopAndRewind);
				_currPlayingMusic = null;
				return;
			}
			// The same clip data as the current track leaves the music running without restarting
			// it.
			if (_currPlayingMusic == data) return;

			// A new music needs to be started
			if (_currPlayingMusic != null) DeAudioManager.FadeOut(_currPlayingMusic.clip, 2, true, FadeBehaviour.StopAndRewind);
			DeAudioSource musicSource = DeAudioManager.Play(data);
			if (AppSettings.I.startMusicAtRandomPoint) {
				// Start from a random time point between 0 and 75% of song
				musicSource.audioSource.time = UnityEngine.Random.Range(0, musicSource.audioSource.clip.length * 0.75f);
			}
			// The new track starts silent and rises to its configured volume over 1.5 seconds
			// while the old one fades over 2 seconds, giving an overlapping crossfade.
			musicSource.volume = 0;
			musicSource.FadeTo(data.volume, 1.5f, true);
			_currPlayingMusic = data;
		}

		void OnUIClickHandler( )
		{
			DeAudioManager.Play(AppSettings.I.uiClick);
		}
		#endregion
	}
}
