/*
 * Groups sounds into named channels that share a mute state and a volume, and wraps clips that
 * load asynchronously from an asset bundle or a Resources request. A channel creates AudioInstance
 * objects for AudioClipAsync clips and keeps them in a list for updates, queries, fades and
 * stopping. Auto-discard instances are tracked separately so that Update can remove them once they
 * stop playing. Update must be called every frame, and End destroys the channel's holder object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Framework.Audio
{
	public class AudioChannel {
		private string _name;
		private bool _isMute;
		private float _volume;
		private GameObject _sourcesGO;
		private List<AudioInstance> _instances;
		/// <summary>
		/// Holds instances created with autoDiscard; these instances are also in _instances.
		/// </summary>
		private List<AudioInstance> _discardables;

		public AudioChannel(string name) {
			_name = name;
			_isMute = false;
			_volume = 1.0F;

			_instances = new List<AudioInstance>(8);
			_discardables = new List<AudioInstance>(8);

			// Default parent for instances created without one; it survives scene loads until End
			// destroys it.
			_sourcesGO = new GameObject(name);
			GameObject.DontDestroyOnLoad(_sourcesGO);
		}

		public void End() {
			GameObject.Destroy(_sourcesGO);
		}

		public AudioInstance CreateAudio(AudioClipAsync audioClip, GameObject parent, bool autoDiscard) {
			// A null or destroyed Unity object counts as false, so in that case the sound is
			// placed on the channel's holder object.
			AudioInstance instance = new AudioInstance(audioClip, this, parent ? parent : _sourcesGO);
			if (instance != null) {
				if (autoDiscard)
					_discardables.Add(instance);

				// New instances take the channel's current mute state.
				instance.Mute = Mute;
				_instances.Add(instance);
			}
			return instance;
		}

		public AudioInstance GetAudioInstance(AudioClipAsync audioClip) {
			int idx = 0;
			AudioInstance audioResult = null;
			while(idx < _instances.Count && audioResult == null) {
				AudioInstance instance = _instances[idx];
				if (instance.Audio == audioClip) {
					audioResult = instance;
					break;
				}
				idx++;
			}
			return audioResult;
		}

		public bool RemoveAudio(AudioClipAsync audioClip) {
			int count = 0;
			// Stops every instance of the clip but leaves them in the list, and returns whether
			// any instance matched.
			foreach(AudioInstance instance in _instances) {
				if (instance.Audio == audioClip) {
					instance.Stop();
					count++;
				}
			}
			return count > 0;
		}

		public int GetInstancesPlaying(AudioClipAsync clip) {
			int count = 0;
			foreach(AudioInstance instance in _instances) {
				if (instance.Audio == clip && instance.IsPlaying()) {
					count++;
				}
			}
			return count;
		}

		public bool IsAudioPlaying(AudioClipAsync audioClip) {
			bool isReady = true;
			// The loop stops at the first playing instance of the clip; a true result means at
			// least one such instance is playing.
			for(int i = 0; isReady && i < _instances.Count; i++) {
				if (_instances[i].Audio == audioClip && _instances[i].IsPlaying()) {
					isReady = false;
				}
			}
			return !isReady;
		}

		public void StopSounds(bool remove) {
			// Every instance is stopped and removed; the remove flag only decides whether the list
			// is cleared afterwards.
			foreach(AudioInstance instance in _instances) {
				instance.Stop();
				instance.Remove();
			}
			if (remove) 			_instances.Clear();
		}

		public void SetFade(float volumeTarget, float fadeTime, bool stopAtEnd) {
			foreach(AudioInstance instance in _instances) {
				instance.SetFade(volumeTarget, fadeTime, stopAtEnd);
			}
		}

		public void Update(float deltaTime) {
			// update all instances
			foreach(AudioInstance instance in _instances) {
				instance.Update(deltaTime);
			}
			// Runs after all instances have been updated, so finished auto-discard instances are
			// removed in the same frame.
			PurgeDiscardables();
		}

		public string Name {
			get { return _name; }
		}

		public float Volume {
			get { return _volume; }
			set {
				_volume = value;
				foreach(AudioInstance instance in _instances) {
					instance.Volume = instance.Volume;
				}
			}
		}

		public bool Mute {
			get { return _isMute; }
			set {
				_isMute = value;
				foreach(AudioInstance instance in _instances) {
					instance.Mute = value;
				}
			}
		}

		private void PurgeDiscardables() {
			// Walks the list backwards so that RemoveAt does not shift entries that have not been
			// visited yet.
			for(int i = _discardables.Count - 1; i >= 0; i--) {
				AudioInstance instance = _discardables[i];
				if (!instance.IsPlaying()) {
					instance.Remove();
					_discardables.RemoveAt(i);
				}
			}
		}
	}

	public class AudioClipAsync {
		public delegate void LoadedDelegate(AudioClip clip);

		public event LoadedDelegate OnLoaded;

		private AudioClip _audioClip;
		private Framework.IO.AssetBundleAsync _bundleRequest;
		private ResourceRequest _resourceRequest;

		public AudioClipAsync(Framework.IO.AssetBundleAsync clip) {
			_bundleRequest = clip;
			_resourceRequest = null;

			// Bundle-backed clips are filled in by the bundle's OnDone callback; resource-backed
			// clips must instead be polled through Update.
			clip.OnDone += Clip_OnDone;
		}

		public AudioClipAsync(ResourceRequest request) {
			_bundleRequest = null;
			_resourceRequest = request;
		}

		public AudioClip AudioData {
			get { return _audioClip; }
		}

		public string Name {
			get {
				return _audioClip != null ? _audioClip.name : string.Empty;
			}
		}

		public void Update() {
			// Acts only while no clip is stored, so once a clip has been read, later calls do
			// nothing.
			if (_resourceRequest != null && _audioClip == null && _resourceRequest.isDone) {
				_audioClip = _resourceRequest.asset as AudioClip;

				if (OnLoaded != null)
					OnLoaded(_audioClip);

			}
		}

		private void Clip_OnDone(Framework.IO.AssetBundleAsync obj, object param) {
			// The clip is read from the finished bundle before listeners are notified, so OnLoaded
			// receives it.
			_audioClip = obj.GetAsset<AudioClip>();

			if (OnLoaded != null)
				OnLoaded(_audioClip);
		}
	}
}
