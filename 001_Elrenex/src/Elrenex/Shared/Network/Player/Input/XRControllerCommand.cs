using System.Runtime.InteropServices;
using Fusion;
using Elrenex.Features.Client.XR.Input;

namespace Elrenex.Shared.Network.Player.Input
{
    /// <summary>
    /// Five 4-byte words: grip, trigger, Actions, States, and IsPreprocessed at offset 16.
    /// </summary>
    [NetworkStructWeaved(5)]
    [StructLayout(LayoutKind.Explicit, Size = 4 + 4 + 4 + 4 + 4)]
    [System.Serializable]
    public struct XRControllerCommand : INetworkStruct
    {
        [FieldOffset(0)] public float gripValue;
        [FieldOffset(4)] public float triggerValue;

        /// <summary>
        /// Enum XR Input ActionActions => serialize int info
        /// </summary>
        [FieldOffset(8)] public InputActionXR Actions;
        
        /// <summary>
        /// Enum Input Button States => serialize int info
        /// </summary>
        [FieldOffset(12)] public InputState States;

        [FieldOffset(16)] public bool IsPreprocessed;

        /// <summary>
        /// True only when every flag in action is set.
        /// </summary>
        public bool GetAction(InputActionXR action)
        {
            return (Actions & action) == action;
        }

        /// <summary>
        /// Convert to delta signals between previous state and current.
        /// </summary>
        /// <param name="previousActions"></param>
        /// <returns></returns>
        public InputActionXR PreprocessActions(InputActionXR previousActions)
        {
            var res = Actions;
            Actions = previousActions ^ Actions;
            IsPreprocessed = true;
            return res;
        }
    }
}
