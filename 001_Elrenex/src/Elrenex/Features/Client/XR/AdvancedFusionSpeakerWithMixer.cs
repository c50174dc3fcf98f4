/*
 * Photon Voice Speaker that, on Start, replaces its serialized AudioSource reference with the
 * AudioSource on the same GameObject.
 */
using Elrenex.Core.Ioc;
using Photon.Voice.Unity;
using UnityEngine;

namespace Elrenex.Features.Client.XR
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class AdvancedFusionSpeakerWithMixer : Speaker
    {
        [SerializeField] private AudioSource _audioSource;

        private void Start()
        {
            _audioSource = GetComponent<AudioSource>();
        }
    }
}
