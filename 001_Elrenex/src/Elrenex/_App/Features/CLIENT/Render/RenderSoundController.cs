/*
 * Forwards UI one-shot sounds and background sound requests to the injected SoundsManager.
 */
using Elrenex.Core.Settings.Sound;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Features.CLIENT.Render
{
    public class RenderSoundController : MonoBehaviour
    {
        [Inject] private readonly SoundsManager _soundsManager;

        /// <summary>
        /// When no mixer is given, the UI sound plays on the SFX_UI mixer.
        /// </summary>
        public void PlaySoundUI(UISoundType uiSoundType, AudioMixerType audioMixerType = AudioMixerType.SFX_UI)
        {
            _soundsManager.PlayOneShot(uiSoundType, audioMixerType);
        }

        public void OnPlaySound(AudioMixerType audioMixerType,
            BgSoundSettings bgSoundSettings)
        {
            _soundsManager.OnPlaySound(audioMixerType, bgSoundSettings, -1);
        }
    }
}
