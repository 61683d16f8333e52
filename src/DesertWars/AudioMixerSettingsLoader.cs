/*
 * Applies saved volume settings once at start: the mixer's Sounds and Music parameters come from
 * player prefs, and the MasterAudio master level defaults to full.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;

namespace DesertWars
{
    public partial class AudioMixerSettingsLoader : MonoBehaviour
    {
        [SerializeField] private AudioMixer _audioMixer;

        private void Start()
        {
            _audioMixer.SetFloat("Sounds", PlayerPrefs.GetFloat("Sounds"));
            _audioMixer.SetFloat("Music", PlayerPrefs.GetFloat("Music"));
            MasterAudio.MasterVolumeLevel = PlayerPrefs.GetFloat("SoundsNormalized", 1f);
        }
    }
}
