/*
 * Singleton that attaches audio to the GUI: it registers the music, effects and UI channels,
 * creates one music entry per screen audio name, and plays UI clips bound to button action ids
 * when global input events fire. Screen transition events raise and lower each music entry's
 * reference count and set its target volume. Update then reconciles playback each frame: it starts
 * referenced music, lets a screen that overrides audio pause all other music, resumes paused music
 * when no override is active, and stops music that is no longer referenced.
 */
namespace Framework.Audio
{
	using UnityEngine;
	using UnityEngine.EventSystems;
	using Framework.GUI;
	using System.Collections.Generic;
	using Framework.Utils.Patterns;
	using Framework.GUI.Controller;

	public class AudioManagerBindings : Singleton<AudioManagerBindings>
	{
		#region Binding Class

		/// <summary>
		/// Shared state for one music track or UI clip; Controller is null for UI entries.
		/// </summary>
		private class AudioEntry
		{
			public AudioEntry( ScreenController screenController, float volume, AudioInstance audioInstance )
			{
				Controller = screenController;
				Volume = volume;
				ReferenceCount = 0;
				PreviousReferenceCount = 0;
				_audio = audioInstance;
				IsPlaying = false;
				IsPaused = false;
			}

			public ScreenController Controller { get; set; }
			public float Volume { get; set; }
			public int ReferenceCount { get; set; }
			/// <summary>
			/// The reference count from the last Update, used to keep full volume for one frame
			/// after an overlap ends.
			/// </summary>
			public int PreviousReferenceCount { get; set; }
			public AudioInstance Audio
			{
				get
				{
					return _audio;
				}
			}
			public bool IsPlaying { get; set; }
			public bool IsPaused { get; set; }
			private AudioInstance _audio = null;
		}

		#endregion Binding Class

		#region Private Methods

		private Dictionary<string, AudioEntry> _musics = null;
		private List<KeyValuePair<ButtonActionId, AudioEntry>> _uis = null;

		#endregion Private Methods
		#region <MonoBehaviour>

		private void Start()
		{
			AudioManager.Instance.AddChannel(AudioChannels.MUSIC);
			AudioManager.Instance.AddChannel(AudioChannels.SOUNDFX);
			AudioManager.Instance.AddChannel(AudioChannels.SOUNDUI);
			
			ControlInput.OnGlobalControlInputDownEvent += ControlInput_OnGlobalInputDown;
			ControlInput.OnGlobalControlInputUpEvent += ControlInput_OnGlobalInputUp;
			ControlInput.OnGlobalControlInputClickEvent += ControlInput_OnGlobalInputClick;

			// Removing before adding leaves at most one subscription of each handler on the
			// ScreenManager events.
			ScreenManager.Instance.OnScreenLoadRequest -= OnSceneLoadRequest;
			ScreenManager.Instance.OnScreenLoadRequest += OnSceneLoadRequest;
			ScreenManager.Instance.OnScreenUnloadRequest -= OnSceneUnload;
			ScreenManager.Instance.OnScreenUnloadRequest += OnSceneUnload;
			ScreenManager.Instance.OnScreenTransitionBegin -= OnTransitionBegin;
			ScreenManager.Instance.OnScreenTransitionBegin += OnTransitionBegin;
			ScreenManager.Instance.OnScreenTransitionProgress -= OnTransitionProgress;
			ScreenManager.Instance.OnScreenTransitionProgress += OnTransitionProgress;
			ScreenManager.Instance.OnScreenTransitionEnd -= OnTransitionEnd;
			ScreenManager.Instance.OnScreenTransitionEnd += OnTransitionEnd;

			_musics = new Dictionary<string, AudioEntry>();
			_uis = new List<KeyValuePair<ButtonActionId, AudioEntry>>();
		}
		
		private void Update()
		{
			// Update music entries
			AudioEntry overridingAudioEntry = null;
			int pausedAudioEntries = 0;
			int playingAudioEntries = 0;
			foreach( KeyValuePair<string, AudioEntry> pair in _musics )
			{
				if(pair.Value.ReferenceCount>0)
				{
					// Starts each referenced entry once; IsPlaying stays true until the stop pass
					// at the end of Update.
					if( pair.Value.Audio != null && pair.Value.IsPlaying == false  )
					{
						pair.Value.Audio.Play();
						pair.Value.IsPlaying = true;
						pair.Value.IsPaused = false;
					}
					// If several playing entries override audio, the last one met in dictionary
					// order wins.
					if(pair.Value.IsPlaying == true && pair.Value.Controller.AudioOverrides == true)
					{
						overridingAudioEntry = pair.Value;
					}

					// Example: two screens sharing one music name hold a count of 2 during a
					// crossover, so the track stays at 1 instead of following either transition;
					// the previous-count test keeps it there for the frame after the count drops
					// back to 1.
					if( pair.Value.ReferenceCount > 1 || pair.Value.PreviousReferenceCount > 1 )
					{
						// Fading music or loading music at the same time, dont control it, full volume
						pair.Value.Audio.Volume = 1.0f;
						pair.Value.Volume = 1f;
					}
					else if( pair.Value.ReferenceCount == 1 && pair.Value.Audio!=null)
					{
						// Full scene music, volume controled by transitions
						pair.Value.Audio.Volume = pair.Value.Volume;
					}
				}

				if( pair.Value.IsPaused == true )
				{
					pausedAudioEntries++;
				}
				else
				{
					playingAudioEntries++;
				}
			}

			// update music states
			if( overridingAudioEntry != null )
			{
				foreach( KeyValuePair<string, AudioEntry> pair in _musics )
				{
					if( pair.Value != overridingAudioEntry && pair.Value.IsPaused == false )
					{
						pair.Value.Audio.Pause();
						pair.Value.IsPaused = true;
					}
					// The overriding entry is resumed if an earlier frame paused it.
					if( pair.Value == overridingAudioEntry && pair.Value.IsPaused )
					{
						pair.Value.Audio.Play();
						pair.Value.IsPaused = false;
					}
				}
			}
			// There's no paused music, but an entry is paused, resume then
			else if( pausedAudioEntries > 0 )
			{
				foreach( KeyValuePair<string, AudioEntry> pair in _musics )
				{
					if( pair.Value != overridingAudioEntry && pair.Value.IsPaused && pair.Value.ReferenceCount > 0 )
					{
						pair.Value.Audio.Play();
						pair.Value.IsPaused = false;
					}
				}
			}
			
			// stop all others that are not referenced
			foreach( KeyValuePair<string, AudioEntry> pair in _musics )
			{
				// Entries are never removed from _musics; an unreferenced entry is only stopped
				// and can be started again when referenced.
				if( pair.Value.ReferenceCount == 0 && pair.Value.IsPlaying == true && pair.Value.Audio != null )
				{
					pair.Value.Audio.Stop();
					pair.Value.IsPlaying = false;
					pair.Value.IsPaused = false;
				}

				// Update previous value
				pair.Value.PreviousReferenceCount = pair.Value.ReferenceCount;
			}

			// uis do automatically fire and play
		}

		#endregion
		#region Internal API

		public void AddButtonActionBind( ButtonActionId id, string bundle, string audioName, float volume = 1.0f )
		{
			// Only the first binding for an id is kept; later calls with the same id are ignored.
			AudioEntry uiSound = GetUIAudio( id );
			if( uiSound == null )
			{
				// autoDiscard is false so the instance survives between plays and can be replayed
				// on every matching input.
				AudioInstance instance = AudioManager.Instance.CreateAudio( bundle, audioName, AudioChannels.SOUNDUI, false, false, null );
				if( instance != null )
				{
					instance.Loop = false;
					uiSound = new AudioEntry( null, volume, instance );
					_uis.Add( new KeyValuePair<ButtonActionId, AudioEntry>(id, uiSound ) );
				}
			}
		}

		#endregion Internal API
		#region Private Methods

		private void ControlInput_OnGlobalInputClick(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			// Click, up and down handlers differ only in which action id they read from the
			// control.
			ButtonActionId Id = controlInput.ActionOnClick;
			AudioEntry uiSound = GetUIAudio( Id );
			if( uiSound != null && uiSound.Audio != null )
			{
				uiSound.Audio.Play();
			}
		}

		private void ControlInput_OnGlobalInputUp(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			ButtonActionId Id = controlInput.ActionOnUp;
			AudioEntry uiSound = GetUIAudio( Id );
			if( uiSound != null && uiSound.Audio != null )
			{
				uiSound.Audio.Play();
			}
		}

		private void ControlInput_OnGlobalInputDown(IControlInput controlInput, UnityEngine.EventSystems.PointerEventData eventData)
		{
			ButtonActionId Id = controlInput.ActionOnDown;
			AudioEntry uiSound = GetUIAudio( Id );
			if( uiSound != null && uiSound.Audio != null )
			{
				uiSound.Audio.Play();
			}
		}

		private void OnSceneLoadRequest( ScreenController controller )
		{
			// Entries are keyed by audio name, so screens sharing a name share one entry, and the
			// first screen's controller decides AudioOverrides.
			if( string.IsNullOrEmpty( controller.AudioName ) == false && _musics.ContainsKey( controller.AudioName ) == false )
			{
				AudioInstance instance = AudioManager.Instance.CreateAudio( controller.AudioBundleName, controller.AudioName, AudioChannels.MUSIC, false, false, null );
				if( instance != null )
				{
					instance.Loop = controller.AudioLoop;
					// Starts at volume 0; the transition events set the real level.
					_musics.Add( controller.AudioName, new AudioEntry( controller, 0, instance ) );
				}
			}
		}

		private void OnSceneUnload( ScreenController controller )
		{
		}

		public void OnTransitionBegin( ScreenController screenController, bool isTransitionIn )
		{
			// Transition in and start reference count
			if( string.IsNullOrEmpty( screenController.AudioName ) == false )
			{
				if( _musics.ContainsKey(screenController.AudioName) == true )
				{
					if( isTransitionIn == true )
					{
						// Only a transition in adds a reference; OnTransitionEnd removes one when
						// a transition out finishes.
						_musics[screenController.AudioName].ReferenceCount++;
					}
					_musics[screenController.AudioName].Volume = isTransitionIn == true ? 0.0f : 1.0f;
				}
			}
		}

		public void OnTransitionProgress( ScreenController screenController, bool isTransitionIn, float t )
		{
			if( string.IsNullOrEmpty( screenController.AudioName ) == false )
			{
				if( _musics.ContainsKey( screenController.AudioName ) == true )
				{
					// The transition progress t is used directly as the entry volume.
					_musics[screenController.AudioName].Volume = t;
				}
			}
		}

		public void OnTransitionEnd( ScreenController screenController, bool isTransitionIn )
		{
			if( string.IsNullOrEmpty( screenController.AudioName ) == false )
			{
				if( _musics.ContainsKey( screenController.AudioName ) == true )
				{
					if( isTransitionIn == false )
					{
						// Once this brings the count to 0, the next Update stops the track.
						_musics[screenController.AudioName].ReferenceCount--;
					}
					_musics[screenController.AudioName].Volume = isTransitionIn == true ? 1.0f : 0.0f;
				}
			}
		}

		private AudioEntry GetUIAudio( ButtonActionId id )
		{
			int index = -1;
			// Linear scan that returns the first entry bound to the id, or null if there is none.
			for(int a = 0; a < _uis.Count; ++a )
			{
				if( _uis[a].Key == id )
				{
					index = a;
					break;
				}
			}

			if( index >= 0 )
			{
				return _uis[index].Value;
			}
			return null;
		}

		#endregion Private Methods
	}
}
