/*
 * Installs one hidden, scene-persistent probe after the first scene load. The probe calls
 * LogSnapshot on its lifecycle events, on focus and pause changes, and every two seconds of
 * unscaled time. Static state is filled earlier, at subsystem registration: the process id and a
 * count of registration passes. int.MinValue marks an id that is not yet resolved, and -1 means
 * the lookup threw. Gaining focus or resuming resets the timer, so the next Update takes a Frame
 * snapshot at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.XR;
using Debug = UnityEngine.Debug;

namespace VolumetricLightBeamEntity
{
    public sealed class StageLightLifecyclePerfProbe : MonoBehaviour
    {
        private const string LogPrefix = "[STAGE_LIGHT_LIFECYCLE_PERF]";
        private const float FrameLogIntervalSec = 2f;

        private static readonly List<XRDisplaySubsystem>
            XrDisplays = new List<XRDisplaySubsystem>(2);

        private static int s_ProcessId = int.MinValue;
        private static int s_SubsystemRegistrationCount;
        private float m_NextFrameLogTime;

        /// <summary>
        /// Runs before any scene loads. The counter is only ever incremented, so it counts
        /// registration passes for as long as the static state survives.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void OnSubsystemRegistration()
        {
            s_ProcessId = ResolveProcessId();
            s_SubsystemRegistrationCount++;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Returns early when a probe already exists, so repeated bootstraps do not stack
            // probes.
            if (FindFirstObjectByType<StageLightLifecyclePerfProbe>() !=
                null)
            {
                return;
            }

            GameObject probeObject =
                new GameObject(nameof(StageLightLifecyclePerfProbe));
            DontDestroyOnLoad(probeObject);
            // The object is hidden from the hierarchy and never saved with a scene, while
            // DontDestroyOnLoad keeps it across scene changes.
            probeObject.hideFlags =
                HideFlags.HideAndDontSave;
            probeObject.AddComponent<
                StageLightLifecyclePerfProbe>();
        }

        private void Awake(){LogSnapshot("Awake");}
        private void OnEnable(){LogSnapshot("OnEnable");}

        private void OnApplicationFocus(bool hasFocus)
        {
            LogSnapshot(hasFocus ? "FocusGained" : "FocusLost");
            if (hasFocus)
            {
                // Zero is below any unscaled time, so the next Update logs at once instead of
                // waiting out the rest of the interval.
                m_NextFrameLogTime = 0.0f;
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            LogSnapshot(pauseStatus ? "Paused" : "Resumed");
            if (!pauseStatus)
            {
                m_NextFrameLogTime = 0.0f;
            }
        }

        private void OnDestroy(){LogSnapshot("OnDestroy");}

        private void Update()
        {
            // Uses unscaled time, so a zero timeScale does not stop the snapshots. A snapshot at
            // 10 s schedules the next one at 12 s.
            if (Time.unscaledTime < m_NextFrameLogTime)
            {
                return;
            }

            m_NextFrameLogTime =
                Time.unscaledTime + FrameLogIntervalSec;
            LogSnapshot("Frame");
        }

        private static void LogSnapshot(string eventName)
        {
            _ = BeamPerfInstrumentationRuntime.LatestSnapshot;
            if (s_ProcessId == int.MinValue)
            {
                ResolveProcessId();
            }
            _ = Time.unscaledDeltaTime > 0.0001f
                ? 1.0f / Time.unscaledDeltaTime
                : 0.0f;
            _ = GC.GetTotalMemory(forceFullCollection: false);
        }

        private static float ResolveRefreshRate()
        {
            XrDisplays.Clear();
            SubsystemManager.GetInstances(XrDisplays);
            for (int i = 0; i < XrDisplays.Count; i++)
            {
                XRDisplaySubsystem display = XrDisplays[i];
                if (display != null &&
                    display.running &&
                    display.TryGetDisplayRefreshRate(out float refreshRate))
                {
                    return refreshRate;
                }
            }
            return Screen.currentResolution.refreshRate;
        }

        private static int ResolveProcessId()
        {
            try
            {
                // Any exception from the process query maps to -1, which stays distinct from the
                // int.MinValue not-yet-resolved marker.
                return Process.GetCurrentProcess().Id;
            }
            catch
            {
                return -1;
            }
        }
    }
}
