/*
 * Keeps the reticle objects of both ray interactors alive across scene loads by marking them
 * DontDestroyOnLoad when this component starts.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.XR.Interaction.Toolkit;

namespace Elrenex.Core.XR.Retilce
{
    public class ReticleKeeper : MonoBehaviour
    {
        [SerializeField] XRInteractorLineVisual _leftRay;
        [SerializeField] XRInteractorLineVisual _rightRay;

        private void Start()
        {
            DontDestroyOnLoad(_leftRay.reticle);
            DontDestroyOnLoad(_rightRay.reticle);
        }
    }
}
