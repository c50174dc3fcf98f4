// Stand-in for UnityEngine.XR's InputDevices: the connected devices, none unless a test adds one.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputDevices
    {
        /// <summary>
        /// Stub-only member: Unity's InputDevices exposes no such dictionary.
        /// </summary>
        public static readonly Dictionary<XRNode, InputDevice> Connected = new Dictionary<XRNode, InputDevice>();

        public static InputDevice GetDeviceAtXRNode(XRNode node) => Connected.TryGetValue(node, out var d) ? d : default;

        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics characteristics, List<InputDevice> devices)
        {
            devices.Clear();
            foreach (var device in Connected.Values)
                if ((device.characteristics & characteristics) == characteristics) devices.Add(device);
        }
    }
}
