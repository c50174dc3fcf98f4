/*
 * Checks that GlobalSettingsManager applies, saves, resets and reloads settings per user, keyed by
 * the "userId" entry in PlayerPrefs. A counter subscribed to sound changes tracks how many change
 * notices fire. The finally block unsubscribes and destroys the manager so later tests start
 * without them.
 */
using System;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class SettingsTests
    {
        // J100: the user's settings are applied, saved for the current user, reset, and read back for that user only.
        [Fact]
        public void SettingsAreSavedAndLoadedPerUser()
        {
            EngineLoop.Reset();
            var manager = new GameObject("settings").AddComponent<GlobalSettingsManager>();
            // GUID suffixes make the user ids unique, so no earlier saved data can match them.
            var userA = "user-a-" + Guid.NewGuid().ToString("N");
            var userB = "user-b-" + Guid.NewGuid().ToString("N");
            var sound = manager.GetSoundSettings();
            var told = 0;
            Action<SoundSettings> onChanged = _ => told++;
            manager.SubscribeSoundSettingsOnChanged(onChanged);
            try
            {
                // No current user yet: nothing is stored.
                PlayerPrefs.DeleteKey("userId");
                // With no user id stored, saving has no user to save for.
                GlobalSettingsManager.SaveSettingsForCurrentUser();

                PlayerPrefs.SetString("userId", userA);
                sound.MasterVolume = 0.3f;
                sound.MicIconVisibility = MicIconVisibility.WHEN_MUTED;
                manager.GetControlSettings().InvertMouseLook = true;
                // Two sound changes give two notices; the control change is not counted.
                Assert.Equal(2, told);
                GlobalSettingsManager.SaveSettingsForCurrentUser();
                // Only userA has saved settings; userB is still new.
                Assert.False(UserSettingsIO.CheckNewUserId(userA));
                Assert.True(UserSettingsIO.CheckNewUserId(userB));

                manager.ResetToDefault();
                // Reset brings the master volume back to 0.8 and clears the inverted look.
                Assert.Equal(0.8f, sound.MasterVolume);
                Assert.False(manager.GetControlSettings().InvertMouseLook);

                // The graphics choice is applied to the screen at once.
                manager.GetGraphicSettings().VSync = false;
                manager.GetGraphicSettings().FPSLimit = 90;
                // An FPS limit of 90 becomes the target frame rate, and turning VSync off sets
                // vSyncCount to 0.
                Assert.Equal(90, Application.targetFrameRate);
                Assert.Equal(0, QualitySettings.vSyncCount);

                manager.LoadSettings(userA);
                // Loading refills the existing SoundSettings object, so references taken earlier
                // stay valid.
                Assert.Same(sound, manager.GetSoundSettings());
                Assert.Equal(0.3f, sound.MasterVolume);
                Assert.Equal(MicIconVisibility.WHEN_MUTED, sound.MicIconVisibility);
                Assert.True(manager.GetControlSettings().InvertMouseLook);
                // Reset and load each add one notice: 2 + 2 = 4.
                Assert.Equal(4, told);
            }
            finally
            {
                manager.UnSubscribeSoundSettingsOnChanged(onChanged);
                UnityEngine.Object.DestroyImmediate(manager.gameObject);
            }
        }
    }
}
