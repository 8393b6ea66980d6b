using Framework.Audio;
using Framework.Utils.Patterns;

namespace Framework.Sound
{
    /// <summary>
    /// Plays a one-shot sound effect from the resources through the AudioManager's FX channel.
    /// </summary>
    public class SoundManager : Singleton<SoundManager>
    {
        public void PlaySound(string soundName, float volume)
        {
            AudioInstance audio = Singleton<AudioManager>.Instance.CreateAudioFromResources(soundName, AudioChannels.SOUNDFX);
            if (audio != null)
            {
                audio.Volume = volume;
                audio.Play();
            }
        }
    }
}
