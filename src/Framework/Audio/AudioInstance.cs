/*
 * Wraps one Unity AudioSource, added to a parent GameObject, around a clip that may still be
 * loading. Settings written before the source exists are kept in fields and flagged dirty, and
 * CreateAudioSource applies them once the clip data is available, either in the constructor or
 * later from the clip's OnLoaded event. A Play request made before then is remembered and replayed
 * at that point. The owning channel calls Update each frame, which raises the stop event once per
 * playback and advances any volume fade.
 */
namespace Framework.Audio
{
	using UnityEngine;

	public class AudioInstance
	{
		private GameObject _parent = null;
		private bool _playWhenReady = false;
		private float _playDelay = 0.0f;
		private AudioSource _audioSource = null;
		private AudioClipAsync _audioClip = null;
		/// <summary>
		/// When null, Volume and Loop cannot reach the source and only record their value as dirty.
		/// </summary>
		private AudioChannel _channel;	// may be null (it has been created always with it)

		// variables
		private bool _mute = false;
		private bool _muteDirty = false;
		private float _pitch = 1.0f;
		private bool _pitchDirty = false;
		/// <summary>
		/// Instance-level volume, later multiplied by the channel volume before it reaches the
		/// AudioSource.
		/// </summary>
		private float _volume = 0.0f;
		private bool _volumeDirty = false;
		private float _volumeTarget = 0.0f;
		/// <summary>
		/// Volume change per second while a fade runs; zero means no fade is active.
		/// </summary>
		private float _deltaVolumeTarget = 0.0f;
		private bool _stopAtEndFade = false;
		private bool _loop = false;
		private bool _loopDirty = false;
		
		// events
		public delegate void StopEventHandler( object sender );
		public event StopEventHandler OnStopEvent;			// must not be static
		/// <summary>
		/// Set once the stop event has fired so that it fires only once per playback; Play clears
		/// it.
		/// </summary>
		private bool _stopEventRaised = false;

		public AudioInstance( AudioClipAsync clip, AudioChannel channel, GameObject parent )
		{
			_parent = parent;
			_channel = channel;
			this.Loop = false;
			this.Mute = false;
			this.DeltaVolumeTarget = 0.0f;
			_stopEventRaised = false;
			_stopAtEndFade = false;

			// Must be assigned before CreateAudioSource, because the not-yet-loaded branch
			// subscribes through _audioClip rather than the argument.
			_audioClip = clip;

			CreateAudioSource(clip);

			// Set initial volume and volumeTarget (last volume must be taken from _channel when ready)
			this.Volume = 1.0f;
			// Starts the fade target equal to the current volume (1), so no fade runs until
			// SetFade is called.
			this.VolumeTarget = _volume;
		}
		
		public bool IsReady
		{
			get
			{
				return _audioSource != null && _audioClip != null;
			}
		}

		public void Remove()
		{
			if( _audioSource != null )
			{
				// unity cannot remove a component while updating it!
				GameObject.Destroy( _audioSource );
				_audioSource = null;
				// Dropping subscribers here means no stop event can reach listeners after removal.
				OnStopEvent = null;
			}
		}

		public void Play()
		{
			if( IsReady == true )
			{
				_stopEventRaised = false;
				_audioSource.Play();
			}
			else
			{
				// Deferred start: CreateAudioSource sees this flag and calls Play(_playDelay) once
				// the clip is loaded.
				_playWhenReady = true;
				_playDelay = 0.0f;
			}
		}

		public void Play(float delay)
		{
			// The flag stays set even when the source already exists, so IsPlaying reports true
			// until Pause or Stop clears it.
			_playWhenReady = true;
			_playDelay = delay;
			
			if( IsReady == true )
			{
				_stopEventRaised = false;
				_audioSource.PlayDelayed(delay);
			}
		}

		public void Pause()
		{
			_playWhenReady = false;
			if( _audioSource != null )
			{
				_audioSource.Pause();
				// A paused source reports isPlaying false, so pausing also raises the stop event
				// if it has not yet fired.
				CheckInvokeStopEvent();
			}
		}

		public void Stop()
		{
			_playWhenReady = false;
			if( _audioSource != null )
			{
				_audioSource.Stop();
				CheckInvokeStopEvent();
			}
		}

		public bool IsPlaying()
		{
			// A pending deferred play counts as playing even though no source exists yet.
			if( _playWhenReady == true )
			{
				return true;
			}
			if( _audioSource != null )
			{
				return _audioSource.isPlaying;
			}

			return false;
		}

		/// <summary>
		/// Updates the instance. MUST BE CALLED VIA AudioChannel
		/// </summary>
		public void Update( float deltaTime )
		{
			// Runs before the ready check; CheckInvokeStopEvent does nothing without a source.
			InvokeEvents();
			if( IsReady == true )
			{
				UpdateFade( deltaTime );
			}
		}

		public AudioClipAsync Audio
		{
			get
			{
				return _audioClip;
			}
		}

		public void SetFade( float volumeTarget, float fadeTime, bool stopAtEnd = false )
		{
			// Calls with a non-positive time or a target outside [0, 1] are ignored and leave any
			// current fade running.
			if( fadeTime > 0.0f && volumeTarget >= 0.0f && volumeTarget <= 1.0f )
			{
				// fade in time fadeTime = (targetVolume-volume) / deltaTarget
				// => deltaTarget = (targetVolume-volume) / fadeTime				
				VolumeTarget = volumeTarget;
				// Example: volume 1, target 0, fadeTime 2 gives -0.5 per second; with deltaTime
				// 0.1 each Update lowers the volume by 0.05.
				DeltaVolumeTarget = ( volumeTarget - _volume ) / fadeTime;
				StopAtEndFade = stopAtEnd;
			}
		}

		public void SetRandomPitch( float minValue, float maxValue )
		{
			if( _audioSource != null )
			{
				// Writes the source directly and leaves _pitch unchanged, so the Pitch getter does
				// not report this value.
				float newRndPitch = Random.Range( minValue, maxValue );
				_audioSource.pitch = newRndPitch;
			}
		}
		
		#region Public Variables

		public float Pitch
		{
			get
			{
				return _pitch;
			}
			set
			{
				_pitch = value;
				if( _audioSource != null )
				{
					_audioSource.pitch = value;
				}
				else
				{
					_pitchDirty = true;
				}
			}
		}

		public float Volume
		{
			get
			{
				return _volume;
			}
			set
			{
				_volume = value;
				if( _channel != null && _audioSource != null )
				{
					// Example: instance volume 0.5 on a channel at 0.8 sets the source to 0.4.
					_audioSource.volume = value * _channel.Volume;
				}
				else
				{
					_volumeDirty = true;
				}
			}
		}

		public bool Loop
		{
			get
			{
				return _loop;
			}
			set
			{
				_loop = value;
				if( _channel != null && _audioSource != null )
				{
					_audioSource.loop=value;
				}
				else
				{
					_loopDirty = true;
				}
			}
		}

		public bool Mute
		{
			get
			{
				return _mute;
			}
			set
			{
				_mute = value;
				if( _audioSource != null )
				{
					_audioSource.mute = value;
				}
				else
				{
					_muteDirty = true;
				}
			}
		}

		private float VolumeTarget
		{
			get
			{
				return _volumeTarget;
			}
			set 
			{
				_volumeTarget = value;
			}
		}

		private float DeltaVolumeTarget
		{
			get
			{
				return _deltaVolumeTarget;
			}
			set
			{
				_deltaVolumeTarget = value;
			}
		}
		
		private bool StopAtEndFade
		{
			get
			{
				return _stopAtEndFade;
			}
			set
			{
				_stopAtEndFade = value;
			}
		}

		#endregion Public Variables

		#region Private Methods

		private void UpdateFade( float deltaTime )
		{
			if( DeltaVolumeTarget != 0.0f )
			{
				// Update volume
				float newVolume = _volume+DeltaVolumeTarget * deltaTime;

				// Check for maximun and minimus
				if( DeltaVolumeTarget > 0.0f && newVolume > VolumeTarget )
				{
					// Clamping to the target and zeroing the delta ends the fade; later Updates
					// skip this method body.
					newVolume = VolumeTarget;
					DeltaVolumeTarget = 0.0f;
				}
				else if( DeltaVolumeTarget < 0.0f && newVolume < VolumeTarget )
				{
					newVolume = VolumeTarget;
					DeltaVolumeTarget = 0.0f;
					if( StopAtEndFade == true )
					{
						// Only a downward fade can stop the sound; an upward fade ignores
						// StopAtEndFade.
						Stop();
					}
				}
				
				if( _audioSource != null )
				{
					// Going through the property re-applies the channel multiplier on every fade
					// step.
					Volume = newVolume;
				}
			}
		}

		private void InvokeEvents()
		{
			CheckInvokeStopEvent();
		}

		private void CheckInvokeStopEvent()
		{
			// isPlaying becomes false when a non-looping clip ends, so the next Update after the
			// end fires the event.
			if( _audioSource != null && _stopEventRaised == false && _audioSource.isPlaying == false )
			{
				_stopEventRaised = true;
				if( OnStopEvent != null )
				{
					OnStopEvent( this );
				}
			}
		}

		private void AudioClip_OnLoaded( AudioClip clip )
		{
			CreateAudioSource( _audioClip );
		}

		private void CreateAudioSource( AudioClipAsync clip )
		{
			if( clip.AudioData != null )
			{
				// The source goes onto _parent, so a null parent fails here once clip data is
				// available.
				_audioSource = _parent.AddComponent<AudioSource>();
				// Zero is the highest priority Unity assigns to an AudioSource.
				_audioSource.priority = 0;
				_audioSource.clip = clip.AudioData;
				
				// readjust variables
				if( _volumeDirty == true )
				{
					Volume = _volume;
				}
				
				if( _pitchDirty == true )
				{
					Pitch = _pitch;
				}
				
				if( _muteDirty == true )
				{
					Mute = _mute;
				}

				if( _loopDirty == true )
				{
					Loop = _loop;
				}
			}
			else
			{
				// Removing before adding keeps a single subscription when this branch runs more
				// than once.
				_audioClip.OnLoaded -= AudioClip_OnLoaded;
				_audioClip.OnLoaded += AudioClip_OnLoaded;
			}

			if( _playWhenReady == true )
			{
				Play( _playDelay );
			}
		}		
		
		#endregion Private Methods		
	}
}
