/*
 * Polls XR head tracking at a fixed interval and raises events when the headset changes between
 * worn and removed. Start checks once whether an XR loader and a device are active. If they are
 * not, Update never polls, because nothing else sets isOpenXRActive. Each poll tries the head-node
 * check first and the fallback second, and records which one answered in detectionMethod. Only a
 * change from the previous result fires the inspector UnityEvents and the static event. Because
 * the starting state is "not worn", a first reading of "removed" fires nothing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;
using UnityEngine.XR.Management;

namespace Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.HeadSetStatus
{
    /// <summary>
    /// A concrete subclass of the generic UnityEvent, so Unity can serialize the bool event and
    /// show it in the inspector.
    /// </summary>
    [Serializable]
    public class HeadsetPresenceEvent : UnityEvent<bool> {}
    public class OpenXRHeadsetPresenceDetector : MonoBehaviour
    {
        [Header("Events")]
        [SerializeField] private HeadsetPresenceEvent onHeadsetPresenceChanged;
        [SerializeField] private UnityEvent onHeadsetWorn;
        [SerializeField] private UnityEvent onHeadsetRemoved;
        
        [Header("Settings")]
        [SerializeField] private float checkInterval = 0.1f;
        [SerializeField] private bool enableDebugLogs = true;
        /// <summary>
        /// These two flags select which detection paths DetectHeadsetPresence may use. With both
        /// off, every poll returns false.
        /// </summary>
        [SerializeField] private bool useUserPresenceAPI = true;
        [SerializeField] private bool useFallbackDetection = true;
        
        [Header("Debug Info")]
        [SerializeField] [ReadOnly] private bool currentPresenceState;
        [SerializeField] [ReadOnly] private string detectionMethod;
        [SerializeField] [ReadOnly] private bool isOpenXRActive;
        
        /// <summary>
        /// Starts as false, so the first event fires only once a poll reports the headset as worn.
        /// </summary>
        private bool lastPresenceState = false;
        private float lastCheckTime = 0f;
        private XRInputSubsystem inputSubsystem;
        
        // Static events cho global access
        public static event Action<bool> OnHeadsetPresenceChanged;
        
        // Properties
        public bool IsHeadsetWorn => currentPresenceState;
        public HeadsetPresenceEvent OnPresenceChanged => onHeadsetPresenceChanged;
        
        private void Start()
        {
            InitializeOpenXR();
        }
        
        private void InitializeOpenXR()
        {
            try
            {
                var xrGeneralSettings = XRGeneralSettings.Instance;
                if (xrGeneralSettings?.Manager != null && xrGeneralSettings.Manager.activeLoader != null)
                {
                    inputSubsystem = xrGeneralSettings.Manager.activeLoader.GetLoadedSubsystem<XRInputSubsystem>();
                    // XR counts as active only when XR is enabled and a device name is loaded. A
                    // loader without a loaded device leaves polling off.
                    isOpenXRActive = XRSettings.enabled && !string.IsNullOrEmpty(XRSettings.loadedDeviceName);
                    
                    if (enableDebugLogs)
                    {
                        Debug.Log($"[OpenXRHeadsetDetector] Initialized - XR Active: {isOpenXRActive}");
                        Debug.Log($"[OpenXRHeadsetDetector] Device: {XRSettings.loadedDeviceName}");
                        Debug.Log($"[OpenXRHeadsetDetector] Input Subsystem: {(inputSubsystem != null ? "Available" : "Not Available")}");
                    }
                }
                else
                {
                    isOpenXRActive = false;
                    if (enableDebugLogs)
                    {
                        Debug.LogWarning("[OpenXRHeadsetDetector] XR not initialized or not available");
                    }
                }
            }
            catch (Exception e)
            {
                // A failure during initialization leaves isOpenXRActive false, so Update never
                // polls.
                isOpenXRActive = false;
                if (enableDebugLogs)
                {
                    Debug.LogError($"[OpenXRHeadsetDetector] Initialization failed: {e.Message}");
                }
            }
        }
        
        private void TryInitializeUserPresenceFeature()
        {
            if (enableDebugLogs)
            {
                Debug.Log("[OpenXRHeadsetDetector] User presence feature initialization attempted");
            }
        }
        
        private void Update()
        {
            if (!isOpenXRActive) return;
            // Because the check runs once per frame, the interval is a minimum. For example, with
            // an interval of 0.1 and a last check at 5.00, a frame at 5.05 is skipped and the next
            // frame at or after 5.10 polls.
            if (Time.time - lastCheckTime < checkInterval) return;
            
            lastCheckTime = Time.time;
            CheckHeadsetPresence();
        }
        
        private void CheckHeadsetPresence()
        {
            bool isPresent = DetectHeadsetPresence();
            
            // Only trigger events when state changes
            if (isPresent != lastPresenceState)
            {
                // Stores the new state before the events fire, so a handler that reads
                // IsHeadsetWorn sees the new value.
                lastPresenceState = isPresent;
                currentPresenceState = isPresent;
                
                TriggerPresenceEvents(isPresent);
                
                if (enableDebugLogs)
                {
                    string status = isPresent ? "WORN (HMT mounted)" : "REMOVED (HMT unmounted)";
                    Debug.Log($"[OpenXRHeadsetDetector] Headset {status} - Method: {detectionMethod}");
                }
            }
        }
        
        private bool DetectHeadsetPresence()
        {
            // Method 1: head node tracking / XR device state
            if (useUserPresenceAPI)
            {
                // A true return means this path reached an answer, which is held in userPresent. A
                // false return falls through to the fallback.
                if (TryGetUserPresence(out bool userPresent))
                {
                    detectionMethod = "Quest 3 Enhanced Detection";
                    return userPresent;
                }
            }
            
            // Method 2: fallback detection
            if (useFallbackDetection)
            {
                // The fallback sets detectionMethod itself.
                return DetectPresenceWithFallback();
            }
            
            detectionMethod = "No detection method available";
            return false;
        }
        
        private Vector3 lastHeadPosition = Vector3.zero;
        private Quaternion lastHeadRotation = Quaternion.identity;
        /// <summary>
        /// Distance limit in Unity units, used together with the fixed 1-degree rotation limit in
        /// CheckHeadMovement.
        /// </summary>
        private float movementThreshold = 0.01f;
        
        /// <summary>
        /// A tracked head node with both a position and a rotation counts as present. Without one,
        /// an active XR device reports presence as whether the application has focus. Otherwise,
        /// and also after an exception, it returns false so the caller can try the fallback.
        /// </summary>
        private bool TryGetUserPresence(out bool userPresent)
        {
            userPresent = false;
            
            try
            {
                // Creates a new list on every poll and fills it with the current node states.
                var nodeStates = new List<XRNodeState>();
                InputTracking.GetNodeStates(nodeStates);
                
                foreach (var node in nodeStates)
                {
                    if (node.nodeType == XRNode.Head)
                    {
                        // Kiểm tra nếu head tracking active
                        if (node.tracked && node.TryGetPosition(out Vector3 pos) && node.TryGetRotation(out Quaternion rot))
                        {
                            // Records this pose as the last head pose. Presence on this path
                            // depends only on the node being tracked.
                            CheckHeadMovement(pos, rot);
                            userPresent = true;
                            
                            return true;
                        }
                    }
                }
                
                // Alternative: Sử dụng XR Settings để kiểm tra prsence
                if (XRSettings.enabled && XRSettings.isDeviceActive)
                {
                    userPresent = Application.isFocused;
                    return true;
                }
            }
            catch (Exception e)
            {
                if (enableDebugLogs)
                {
                    Debug.LogWarning($"[OpenXRHeadsetDetector] User presence detection failed: {e.Message}");
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns true when the head moved more than movementThreshold or turned more than 1
        /// degree since the previous call. For example, a move from (0,1.6,0) to (0,1.605,0) with
        /// no rotation is 0.005, so it returns false.
        /// </summary>
        private bool CheckHeadMovement(Vector3 currentPosition, Quaternion currentRotation)
        {
            // Kiểm tra nếu head có movement significant để xác định mounted
            bool significantMovement = Vector3.Distance(currentPosition, lastHeadPosition) > movementThreshold ||
                                      Quaternion.Angle(currentRotation, lastHeadRotation) > 1f;
            
            lastHeadPosition = currentPosition;
            lastHeadRotation = currentRotation;
            
            return significantMovement;
        }

        
        /// <summary>
        /// Reports worn only when the head pose differs from the default zero position and identity
        /// rotation and a head node is marked as tracked. A tracked head sitting exactly at the
        /// origin with identity rotation reads as removed.
        /// </summary>
        private bool DetectPresenceWithFallback()
        {
            detectionMethod = "Fallback - XR Node Tracking";
            
            // Check head tracking position/rotation
            Vector3 headPosition = InputTracking.GetLocalPosition(XRNode.Head);
            Quaternion headRotation = InputTracking.GetLocalRotation(XRNode.Head);
            
            // Nếu có valid tracking data
            if (headPosition != Vector3.zero || headRotation != Quaternion.identity)
            {
                var nodeStates = new List<XRNodeState>();
                InputTracking.GetNodeStates(nodeStates);
                
                // Kiểm tra HMT node
                foreach (var node in nodeStates)
                {
                    if (node.nodeType == XRNode.Head && node.tracked)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Fires the inspector bool event first, then the static event, then the worn or removed
        /// event.
        /// </summary>
        private void TriggerPresenceEvents(bool isPresent)
        {
            // Unity Events
            onHeadsetPresenceChanged?.Invoke(isPresent);
            
            // Static Events
            OnHeadsetPresenceChanged?.Invoke(isPresent);
            
            // Specific events
            if (isPresent)
            {
                onHeadsetWorn?.Invoke();
            }
            else
            {
                onHeadsetRemoved?.Invoke();
            }
        }
        
        /// <summary>
        /// The static event is shared by every instance, so destroying any one detector removes all
        /// subscribers, including those that came through other instances.
        /// </summary>
        private void OnDestroy()
        {
            // Clear static events
            OnHeadsetPresenceChanged = null;
        }
        
        private void OnValidate()
        {
            // Clamp values trong inspector
            if (checkInterval <= 0)
            {
                checkInterval = 0.1f;
            }
        }
    }
    
    // Custom attribute cho debug fields
    public class ReadOnlyAttribute : PropertyAttribute { }
}
