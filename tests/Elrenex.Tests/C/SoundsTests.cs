using System.IO;
using System.Text.Json.Nodes;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;
using UnityEngine;
using UnityEngine.Audio;
using VContainer;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class SoundsTests
    {
        // J70: in the host's client, channel volumes reach the scene's mixer as decibels (each setting when it changes
        // in the settings manager), a UI click plays its clip on the UI channel's source, routed to its mixer group,
        // and a sound type past the clip list plays nothing; a background sound (BGM), set up, downloaded by its
        // resource key and played as an environment does, plays on its channel's source.
        [Fact]
        public void VolumesReachTheMixerAndUiSoundsPlay() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var scope = ClientRootLifetimeScope.Instance.Container;
            var sounds = scope.Resolve<SoundsManager>();
            var mixer = UiFixture.Field<AudioMixer>(sounds, "_audioMixer");
            var settings = scope.Resolve<GlobalSettingsManager>().GetSoundSettings();

            settings.MusicVolume = 0.5f;
            settings.NotificationVolume = 0.2f;
            settings.NotifyChanged();
            Assert.True(mixer.GetFloat("Music", out var db));
            Assert.Equal(-30f, db, 3);
            mixer.GetFloat("Notifications", out db);
            Assert.Equal(-60f, db, 3);

            scope.Resolve<RenderSoundController>().PlaySoundUI(UISoundType.BTN_CLICK);
            var uiSource = sounds.transform.Find(AudioMixerType.UISoundEffects.ToString()).GetComponent<AudioSource>();
            Assert.Equal(nameof(UISoundType.BTN_CLICK), uiSource.clip.name);
            Assert.True(uiSource.isPlaying);
            Assert.Equal("UISoundEffects", uiSource.outputAudioMixerGroup.name);

            uiSource.clip = null;
            sounds.PlayOneShot((UISoundType)99, AudioMixerType.UISoundEffects);
            Assert.Null(uiSource.clip);

            File.WriteAllBytes(Path.Combine(ui.Folder, "theme.mp3"), new byte[4096]);
            lock (ui.Backend.Store.Lock)
                ui.Backend.Store.Resources.Add(new JsonObject { ["key"] = "theme", ["version"] = "1", ["fileName"] = "theme.mp3" });
            var bgm = new BgSoundSettings { Resource = new ResourceData { key = "theme", version = "1" } };
            sounds.SetupAudioSource(AudioMixerType.BackgroundSound);
            ui.Await(sounds.DownloadSoundBg(bgm.Resource));
            sounds.OnPlaySound(AudioMixerType.BackgroundSound, bgm, 0);
            var bgmSource = sounds.transform.Find(AudioMixerType.BackgroundSound.ToString()).GetComponent<AudioSource>();
            Assert.True(bgmSource.isPlaying);
            Assert.Equal("BackgroundSound", bgmSource.outputAudioMixerGroup.name);
        });
    }
}
