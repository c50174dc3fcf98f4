using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Host;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class SoundsTests
    {
        // J70: channel volumes reach the mixer as decibels (defaults at start, each setting when it changes),
        // the UI channel plays its one-shot clip, and a sound type past the clip list plays nothing.
        [Fact]
        public void VolumesReachTheMixerAndUiSoundsPlay()
        {
            var mixer = new AudioMixer();
            foreach (var name in new[] { "Master", "UISoundEffects", "World", "Avatars", "Voices", "BackgroundSound", "Environments", "Notifications", "Music" })
                mixer.groups.Add(new AudioMixerGroup { name = name, audioMixer = mixer });
            var settings = ScriptableObject.CreateInstance<SoundSettings>();
            settings.AudioSourcePrefab = new GameObject("source").AddComponent<AudioSource>();
            var click = AudioClip.Create("click", 100, 1, 44100, false);
            settings.AudioClips.Add(click);

            var go = new GameObject("sounds");
            go.SetActive(false);
            var sounds = go.AddComponent<SoundsManager>();
            SceneBuilder.Set(sounds, "_soundSettings", settings);
            SceneBuilder.Set(sounds, "_audioMixer", mixer);
            try
            {
                go.SetActive(true);
                sounds.SetVolumeDefault();
                Assert.True(mixer.GetFloat("Notifications", out var db));
                Assert.Equal(0f, db, 3);

                settings.MusicVolume = 0.5f;
                settings.NotificationVolume = 0.2f;
                settings.NotifyChanged();
                mixer.GetFloat("Music", out db);
                Assert.Equal(-30f, db, 3);
                mixer.GetFloat("Notifications", out db);
                Assert.Equal(-60f, db, 3);

                sounds.PlayOneShot((UISoundType)0, AudioMixerType.UISoundEffects);
                var uiSource = go.transform.Find(AudioMixerType.UISoundEffects.ToString()).GetComponent<AudioSource>();
                Assert.Same(click, uiSource.clip);
                Assert.Equal("UISoundEffects", uiSource.outputAudioMixerGroup.name);

                uiSource.clip = null;
                sounds.PlayOneShot((UISoundType)1, AudioMixerType.UISoundEffects);
                Assert.Null(uiSource.clip);
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(settings.AudioSourcePrefab.gameObject);
            }
        }
    }
}
