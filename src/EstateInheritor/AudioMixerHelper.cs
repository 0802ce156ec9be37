using UnityEngine;
using UnityEngine.Audio;

namespace EstateInheritor
{
    /// <summary>
    /// Helper component for AudioMixer volume control
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioMixerHelper : MonoBehaviour
    {
        public AudioMixer mixer;
        public float zeroVolumeParameter = -50; 
        public float maxVolumeParameter = 5; 

        private const string MusicVolumeParam = "MusicVolume";


        private void Reset()
        {
            mixer = GetComponent<AudioSource>().outputAudioMixerGroup?.audioMixer;
        }

        /// <summary>
        /// Sets music volume via AudioMixer (0..1 mapped linearly to zeroVolumeParameter..maxVolumeParameter dB)
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            if (mixer != null)
            {
                // Lerp clamps volume to 0..1. Example with defaults: 0.5 gives -22.5 dB.
                float mixerVolume = Mathf.Lerp(zeroVolumeParameter, maxVolumeParameter, volume);
                mixer.SetFloat(MusicVolumeParam, mixerVolume);
            }
        }

        /// <summary>
        /// Gets current music volume from AudioMixer (normalized 0..1)
        /// </summary>
        public float GetMusicVolume()
        {
            if (mixer != null)
            {
                // If the parameter is not exposed, mixerVolume stays 0, which maps to about 0.91
                // with the defaults.
                mixer.GetFloat(MusicVolumeParam, out float mixerVolume);
                return Mathf.InverseLerp(zeroVolumeParameter, maxVolumeParameter, mixerVolume);
            }
            // With no mixer assigned, full volume is reported.
            return 1f;
        }
    }
}
