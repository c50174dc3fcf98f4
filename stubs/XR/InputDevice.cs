// Stand-in for UnityEngine.XR's InputDevice: a device with named feature values (no device is valid unless a test adds one).
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public struct InputDevice
    {
        private Dictionary<string, object> _features;

        public InputDevice(string name, InputDeviceCharacteristics characteristics)
        {
            this.name = name;
            this.characteristics = characteristics;
            _features = new Dictionary<string, object>();
        }

        public string name { get; }
        public InputDeviceCharacteristics characteristics { get; }
        private string _manufacturer;
        /// <summary>
        /// Settable here; in Unity, manufacturer is read-only and comes from the device.
        /// </summary>
        public string manufacturer { get => _manufacturer ?? ""; set => _manufacturer = value; }
        public bool isValid => _features != null;

        public void SetFeatureValue<T>(InputFeatureUsage<T> usage, T value) => _features[usage.name] = value;

        public bool TryGetFeatureValue<T>(InputFeatureUsage<T> usage, out T value)
        {
            if (_features != null && _features.TryGetValue(usage.name, out var v) && v is T t) { value = t; return true; }
            value = default;
            return false;
        }

        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) => isValid;

        public bool TryGetHapticCapabilities(out HapticCapabilities capabilities)
        {
            // Every valid device reports impulse support on one channel here; Unity reports what
            // the hardware offers.
            capabilities = new HapticCapabilities { supportsImpulse = isValid, numChannels = isValid ? 1u : 0u };
            return isValid;
        }
        public bool SendHapticBuffer(uint channel, byte[] buffer) => isValid;
    }
}
