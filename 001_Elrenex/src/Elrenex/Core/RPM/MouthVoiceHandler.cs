/*
 * Animates an avatar's mouth from audio. At Start it looks up the "mouthOpen" blend shape on the
 * head and teeth meshes, and if no mesh has it the component disables itself. Each frame it
 * measures the mean absolute amplitude of the AudioSource clip at the playhead and writes it as
 * the blend shape weight on every mesh that has the shape.
 */
using ReadyPlayerMe.Core;
using System.Collections.Generic;
using System.Threading;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Core.RPM
{
    public class MouthVoiceHandler : MonoBehaviour
    {
        /// <summary>
        /// Scales together with the constant AMPLITUDE_MULTIPLIER, which makes it the inspector
        /// knob for mouth sensitivity.
        /// </summary>
        [SerializeField] private float AMPLITUDE_MULTIPLIER_PUBLIC = 20;

        private const string MOUTH_OPEN_BLEND_SHAPE_NAME = "mouthOpen";
        private const int AMPLITUDE_MULTIPLIER = 30;
        private const int AUDIO_SAMPLE_LENGTH = 4096;
        private const int MICROPHONE_FREQUENCY = 44100;
        private const string MISSING_BLENDSHAPE_MESSAGE = "The \'mouthOpen\' morph target is required for VoiceHandler.cs but it was not found on Avatar mesh. Use an AvatarConfig to specify the blendshapes to be included on loaded avatars.";
        private const string MICROPHONE_IS_NOT_SUPPORTED_IN_WEBGL = "Microphone is not supported in WebGL.";

        private readonly MeshType[] faceMeshTypes = new MeshType[] { MeshType.HeadMesh, MeshType.TeethMesh };

        public AudioSource AudioSource;
        /// <summary>
        /// Maps each found face mesh to its mouthOpen index, or to -1 when that mesh lacks the
        /// shape; -1 entries stay in the map and are skipped.
        /// </summary>
        private Dictionary<SkinnedMeshRenderer, int> blendshapeMeshIndexMap;
        private CancellationTokenSource ctxSource;
        private float[] audioSample = new float[AUDIO_SAMPLE_LENGTH];

        private bool CanGetAmplitude => AudioSource != null && AudioSource.clip != null && AudioSource.isPlaying;

        private void Start()
        {
            CreateBlendshapeMeshMap();

            // One mesh with the shape is enough to keep the component running.
            if (!HasMouthOpenBlendshape())
            {
                LogHelper.LogWarning(MISSING_BLENDSHAPE_MESSAGE);
                enabled = false;
                return;
            }

            ctxSource = new CancellationTokenSource();
        }

        private bool HasMouthOpenBlendshape()
        {
            foreach (var blendshape in blendshapeMeshIndexMap)
            {
                if (blendshape.Value >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void CreateBlendshapeMeshMap()
        {
            blendshapeMeshIndexMap = new Dictionary<SkinnedMeshRenderer, int>();

            foreach (var meshType in faceMeshTypes)
            {
                var skinMesh = gameObject.GetMeshRenderer(meshType);
                if (skinMesh)
                {
                    TryAddSkinMesh(skinMesh);
                }
            }
        }

        private void TryAddSkinMesh(SkinnedMeshRenderer skinMesh)
        {
            if (skinMesh != null)
            {
                var blendShapeIndex = skinMesh.sharedMesh.GetBlendShapeIndex(MOUTH_OPEN_BLEND_SHAPE_NAME);
                blendshapeMeshIndexMap.Add(skinMesh, blendShapeIndex);
            }
        }

        private void Update()
        {
            var amplitude = GetAmplitude();
            SetBlendShapeWeights(amplitude);
        }

        private float GetAmplitude()
        {
            if (CanGetAmplitude)
            {
                var amplitude = 0f;
                // Reads a block of 4096 samples starting at the current playback position of the
                // clip.
                AudioSource.clip.GetData(audioSample, AudioSource.timeSamples);

                foreach (var sample in audioSample)
                {
                    amplitude += Mathf.Abs(sample);
                }

                // The mean is scaled by 30 × 20 = 600 by default and clamped to 0–1. For example,
                // a mean of 0.001 gives 0.6, and any mean above about 0.00167 gives 1.
                return Mathf.Clamp01(amplitude / audioSample.Length * AMPLITUDE_MULTIPLIER * AMPLITUDE_MULTIPLIER_PUBLIC);
            }

            // When nothing is playing, the weight drops to 0 and the mouth closes.
            return 0f;
        }

        private void SetBlendShapeWeights(float weight)
        {
            foreach (var blendshape in blendshapeMeshIndexMap)
            {
                if (blendshape.Value >= 0)
                {
                    blendshape.Key.SetBlendShapeWeight(blendshape.Value, weight);
                }
            }
        }

        private void OnDestroy()
        {
            audioSample = null;
        }
    }
}
