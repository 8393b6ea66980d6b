/*
 * Central audio singleton that caches async-loaded clips by path, owns named channels, and each
 * frame advances the clip loaders and then the channels using Time.smoothDeltaTime. CreateAudio
 * loads or reuses the clip, gets or creates the channel, and counts instances of that clip playing
 * across all channels against a per-sound instance limit before asking the channel for a new
 * AudioInstance. Localized sounds have the current Language inserted as a folder before the file
 * name. Every method that queries or removes a sound also goes through LoadAudio, so naming an
 * uncached sound starts loading it and caches it.
 */
namespace Framework.Audio
{
	using UnityEngine;
	using System.Collections.Generic;
	using System.IO;
	using Utils;
	using Utils.Patterns;
	
	/// <summary>
	/// Channel names used when registering and addressing channels.
	/// </summary>
	public class AudioChannels
	{
		public static readonly string MUSIC   = "Music";
		public static readonly string SOUNDFX = "FX";
		public static readonly string SOUNDUI = "UI";
	}

	public class AudioManager : Singleton<AudioManager>
	{
		private Dictionary<string, AudioClipAsync> _audioData = null;
		private Dictionary<string, AudioManager.AudioSettings> _audioSettings = null;
		private Dictionary<string, AudioChannel> _channels = null;

		private string _language = string.Empty;
		
		#region <MonoBehaviour>

		public override void Awake()
		{
			// The dictionaries are created here, so the API below can only be used after Awake has
			// run.
			base.Awake();

			// Singleton way of life
			_audioData = new Dictionary<string, AudioClipAsync>(16);
			_channels = new Dictionary<string, AudioChannel>(2);
			_audioSettings = new Dictionary<string, AudioSettings>(16);
		}
		
		protected void Update()
		{
			foreach( AudioClipAsync a in _audioData.Values )
			{
				a.Update();
			}

			// update AudioChannel?
			if( _channels != null )
			{
				foreach( AudioChannel c in _channels.Values )
				{
					// Channels receive the smoothed frame time, which they pass on to their
					// instances' fades.
					c.Update( Time.smoothDeltaTime );
				}
			}
		}

		#endregion
		#region Internal API

		public void PreLoadAudio(string bundleName, string soundId, bool locale = false)
		{
			LoadAudio (bundleName, soundId, locale);
		}

		public void SetAudioSettings(string soundId, int maximunInstance)
		{
			// AudioSettings is a struct, so the value obtained below is a copy; it is changed and
			// then written back under the same key.
			AudioManager.AudioSettings audioSetting;
			if(_audioSettings.TryGetValue(soundId, out audioSetting))
			{
				_audioSettings.Remove(soundId);
				audioSetting.MaximunInstances = maximunInstance;
			}
			else
			{
				audioSetting = new AudioSettings();
				audioSetting.MaximunInstances = maximunInstance;
			}
			_audioSettings.Add(soundId, audioSetting);

		}

		public AudioInstance CreateAudioFromResources( string soundId, string channelName )
		{
			// A null bundle name makes LoadAudio read from the Resources folder.
			return CreateAudio( null, soundId, channelName, false, true, null );
		}

		public AudioInstance CreateAudio( string bundleName, string soundId, string channelName )
		{
			return CreateAudio( bundleName, soundId, channelName, false, true, null );
		}
		
		public AudioInstance CreateAudio( string bundleName, string soundId, string channelName, bool locale )
		{
			return CreateAudio( bundleName, soundId, channelName, locale, true, null );
		}

		public AudioInstance CreateAudio( string bundleName, string soundId, string channelName, bool locale, GameObject parent )
		{
			return CreateAudio(bundleName, soundId, channelName, locale, true, parent );
		}

		public AudioInstance CreateAudio( string bundleName, string soundId, string channelName, bool locale, bool autoDiscard, GameObject parent )
		{
			AudioClipAsync clip = LoadAudio( bundleName, soundId, locale );
			if( clip != null )
			{
				AudioChannel channel = GetChannel( channelName, true );
				if( channel != null )
				{
					int numInstPlaying = GetInstancesPlaying( clip );
					bool createNew = true;
					AudioSettings	audioSettings;
					if(_audioSettings.TryGetValue(soundId, out audioSettings))
					{
						// A limit of 0 means unlimited. Example: a limit of 2 with 2 instances
						// already playing on any channel returns null.
						createNew = (audioSettings.MaximunInstances == 0 || numInstPlaying < audioSettings.MaximunInstances);
					}

					if( createNew == true )
					{
						// Only this overload passes autoDiscard through; the shorter overloads
						// always pass true.
						AudioInstance instance = channel.CreateAudio( clip, parent, autoDiscard );
						return instance;
					}
				}
			}
			return null;
		}

		public void CreateAudioAndPlay( string bundleName, string soundId, string channelName, bool locale = false, GameObject parent = null )
		{
			AudioInstance instance = CreateAudio( bundleName, soundId, channelName, locale, true, parent );
			if( instance != null )
			{
				instance.Play();
			}
		}

		public AudioInstance GetAudioInstance( string bundleName, string soundId, string channelName, bool locale )
		{
			AudioClipAsync clip = LoadAudio( bundleName, soundId, locale );
			if( clip != null )
			{
				// Lookups pass false, so asking about an unknown channel returns null rather than
				// creating the channel.
				AudioChannel channel = GetChannel( channelName, false );
				if( channel != null )
				{
					return channel.GetAudioInstance( clip );
				}
			}
			return null;
		}

		public bool RemoveAudio( string bundleName, string soundId, string channelName, bool locale, GameObject parent )
		{
			AudioClipAsync clip = LoadAudio( bundleName, soundId, locale );
			if( clip != null )
			{
				// Unlike the query methods, removal creates the channel if it does not yet exist.
				AudioChannel channel = GetChannel( channelName, true );
				if( channel != null )
				{
					return channel.RemoveAudio( clip );
				}
			}
			return false;
		}

		public bool IsAudioPlaying( string bundleName, string soundId, string channelName, bool locale )
		{
			AudioClipAsync clip = LoadAudio( bundleName, soundId, locale );
			if( clip != null )
			{
				AudioChannel channel = GetChannel( channelName, false );
				if( channel != null )
				{
					return channel.IsAudioPlaying( clip );
				}
			}
			return false;
		}

		public bool AddChannel( string channelName )
		{
			if( _channels.ContainsKey( channelName ) == false )
			{
				_channels.Add( channelName, new AudioChannel( channelName ) );
				return true;
			}

			return false;
		}

		public bool RemoveChannel( string name )
		{
			AudioChannel channel;
			if( _channels.TryGetValue( name, out channel ) == true )
			{
				// The channel is ended before it is dropped from the dictionary.
				channel.End();
				_channels.Remove( name );
				return true;
			}

			return false;
		}

		public bool IsChannelMuted( string name )
		{
			AudioChannel channel;
			if( _channels.TryGetValue( name, out channel ) == true )
			{
				return channel.Mute;
			}
			
			return false;
		}

		public void StopChannel( string channelName, bool remove )
		{
			AudioChannel channel = GetChannel( channelName, false );
			if( channel != null )
			{
				channel.StopSounds( remove );
			}
		}

		public void SetChannelMute( string channelName, bool mute )
		{
			AudioChannel channel;
			if( _channels.TryGetValue( channelName, out channel ) == true )
			{
				channel.Mute = mute;
			}
		}

		public void SetFadeChannel( string channelName, float volumeTarget, float fadeTime, bool stopAtEnd )
		{
			AudioChannel channel;
			if( _channels.TryGetValue( channelName, out channel ) == true )
			{
				channel.SetFade( volumeTarget, fadeTime, stopAtEnd );
			}
		}

		public void SetChannelVolume( string channelName, float volume )
		{
			AudioChannel channel = GetChannel( channelName, false );
			if( channel != null )
			{
				channel.Volume = volume;
			}
		}

		public float GetChannelVolume( string channelName )
		{
			AudioChannel channel = GetChannel( channelName, false );
			if( channel != null )
			{
				return channel.Volume;
			}
			return 0.0f;
		}

		public float Volume
		{
			get
			{
				return AudioListener.volume;
			}
			set
			{
				// Global listener volume, applied on top of every channel and instance volume.
				AudioListener.volume = value;
			}
		}

		public string Language
		{
			get
			{
				return _language;
			}
			set
			{
				_language = value;
			}
		}

		#endregion Internal API
		#region Private Methods
		
		private AudioChannel GetChannel( string channelName, bool createIfNotExist )
		{
			AudioChannel channel;
			if( _channels.TryGetValue( channelName, out channel ) == false )
			{
				if( createIfNotExist == true )
				{
					channel = new AudioChannel( channelName );
					_channels.Add( channelName, channel );
				}
			}

			// TryGetValue leaves channel null on a miss, so a missing channel is returned as null
			// when creation is not requested.
			return channel;
		}

		private AudioClipAsync LoadAudio( string bundleName, string audioName,  bool locale )
		{
			// Check if the audio is localized and exists in the current langauge
			string path = audioName;

			if( locale == true )
			{
				string directory = Path.GetDirectoryName( audioName );
				string file = Path.GetFileName( audioName );
				// Example: "sfx/hello" with Language "en" becomes "sfx/en/hello"; this path is the
				// cache key.
				path = string.Format( "{0}/{1}/{2}", directory, _language, file );
			}
			
			AudioClipAsync audio;
			if( _audioData.TryGetValue( path, out audio ) == false )
			{
				if( string.IsNullOrEmpty( bundleName ) )
				{
					// Not use bundle + use from Resources folder
					ResourceRequest request = Resources.LoadAsync<AudioClip>(audioName);
					if(request!=null)
					{
						audio = new AudioClipAsync(request);
					}
				}
				else
				{
					Framework.IO.AssetBundleAsync asset = Singleton<AssetBundleManager>.Instance.LoadAssetAsync<AudioClip>( bundleName, path, this );
					if( asset != null )
					{
						audio = new AudioClipAsync(asset);
					}
				}
				// A failed request leaves audio null, so nothing is cached and null is returned to
				// the caller.
				if( audio != null )
				{
					_audioData.Add( path, audio );

					// Default settings are stored under the unlocalized name with a limit of 0
					// (unlimited), and existing settings are left alone.
					if(_audioSettings.ContainsKey(audioName)==false)
					{
						// add default audio settings;
						AudioSettings setting = new AudioSettings();
						setting.MaximunInstances = 0;
						_audioSettings.Add(audioName, setting);
					}
				}
			}

			return audio;
		}

		private int GetInstancesPlaying( AudioClipAsync clip )
		{
			int totalCount = 0;
			foreach( AudioChannel channel in _channels.Values )
			{
				totalCount += channel.GetInstancesPlaying( clip );
			}
			return totalCount;
		}
		
		#endregion Private Methods

		#region AudioSettings

		/// <summary>
		/// Per-sound settings; MaximunInstances caps simultaneous playing instances and 0 means no
		/// cap.
		/// </summary>
		struct AudioSettings
		{
			int _maximunInstances;

			public int MaximunInstances
			{
				get
				{
					return _maximunInstances;
				}
				set
				{
					_maximunInstances = value;
				}
			}
		};
		#endregion
	}
}
