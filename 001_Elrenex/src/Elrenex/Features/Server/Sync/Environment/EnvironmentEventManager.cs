/*
 * Keeps a registry of environment objects keyed by network id and passes each environment event
 * message to every one of them. OnReceivedMessage and OnSendEvent share one path, so received and
 * locally raised messages are handled alike. EnvironmentEventMessageData is the network struct
 * these messages carry. The context-menu methods build sample messages and push them through
 * OnSendEvent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.Environment
{
    public class EnvironmentEventManager : MonoBehaviour
    {
        public Dictionary<string, EnvironmentObjectController> dicEnvironmentObject =
            new Dictionary<string, EnvironmentObjectController>();

        /// <summary>
        /// TryAdd keeps the first controller registered under an id; later registrations with the
        /// same id leave the entry unchanged.
        /// </summary>
        public void RegisterEnvironmentObject(string networkId, EnvironmentObjectController netObject)
        {
            if (dicEnvironmentObject.TryAdd(networkId, netObject))
            {
                dicEnvironmentObject[networkId] = netObject;
            }
        }

        /// <summary>
        /// An unknown id is simply ignored because Remove returns false; a null id throws
        /// ArgumentNullException, which the catch absorbs.
        /// </summary>
        public void UnregisterEnvironmentObject(string networkId)
        {
            try
            {
                dicEnvironmentObject.Remove(networkId);
            }
            catch (System.Exception e)
            {
            }
        }

        public List<EnvironmentObjectController> GetEnvironmentResources()
        {
            return dicEnvironmentObject.Values.ToList();
        }

        public void OnReceivedMessage(EnvironmentEventMessageData messageData)
        {
            OnSendEvent(messageData);
        }

        public void OnSendEvent(EnvironmentEventMessageData messageData)
        {
            // Iterating a snapshot lets a controller register or unregister while handling the
            // message; changing the dictionary during direct enumeration would throw
            // InvalidOperationException.
            var clone = dicEnvironmentObject.Values.ToList();
            foreach (var item in clone)
            {
                item.OnReceivedMessage(messageData);
            }
        }

        #region Test

        /// <summary>
        /// Inspector context-menu entries for sending sample messages in the editor; each one calls
        /// OnSendEvent directly.
        /// </summary>
        [ContextMenu("Change Skybox ")]
        public void TestChangeSkyboxSetting()
        {
            var data = new EnvironmentEventMessageData();
            var data2 = new EnvironmentSkyboxMessageData();
            data2.skybox = "Sky_Ocean_03.mat";
            data2.lightIntensity = 0.5f;
            OnSendEvent(data);
        }

        [ContextMenu("Change skybox current time")]
        public void TestChangeCurrentTime()
        {
            // Sends a message with every field left at its default.
            var data = new EnvironmentEventMessageData();

            OnSendEvent(data);
        }

        [ContextMenu("Change Environment to EV1")]
        public void TestChangeCurrentEnvironment()
        {
            var data = new EnvironmentEventMessageData();
            data.environmentId = "environment1";

            OnSendEvent(data);
        }

        [ContextMenu("Change Environment to Default")]
        public void TestChangeCurrentEnvironment2()
        {
            var data = new EnvironmentEventMessageData();
            data.environmentId = "default";

            OnSendEvent(data);
        }

        [ContextMenu("Test RPC")]
        public void TestDJChangeEnvironment()
        {
            var messageData = new EnvironmentEventMessageData();
            messageData.environmentId = "environment1";
            messageData.environmentSkyboxId = "Sky_Ocean_03.mat";
            // The array holds 10 slots, so valid indices run from 0 to 9, and these three calls
            // fill slots 0 to 2.
            messageData.arrEnvironmentEffectsId.Set(0, "Cloud");
            messageData.arrEnvironmentEffectsId.Set(1, "Rain");
            messageData.arrEnvironmentEffectsId.Set(2, "LeavesDrop");
            messageData.currentTime = 20;

            OnSendEvent(messageData);
        }

        [ContextMenu("Test RPC1")]
        public void TestDJChangeEnvironment1()
        {
            var messageData = new EnvironmentEventMessageData();
            messageData.environmentId = "environment1";
            messageData.environmentSkyboxId = "Sky_Ocean_03.mat";
            messageData.arrEnvironmentEffectsId.Set(0, "Cloud");
            messageData.arrEnvironmentEffectsId.Set(1, "Rain");
            messageData.arrEnvironmentEffectsId.Set(2, "Snow");
            messageData.currentTime = 12;

            OnSendEvent(messageData);
        }

        #endregion
    }

    public class EnvironmentSkyboxMessageData : INetworkStruct
    {
        public string skybox;
        public float lightIntensity;
    }

    /// <summary>
    /// The explicit offsets give each NetworkString&lt;_32&gt; a 132-byte slot (0 to 131, then 132
    /// to 263), followed by changeByRPC at 264 and currentTime at 268. Changing a string capacity
    /// means recomputing every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct EnvironmentEventMessageData : INetworkStruct
    {
        [FieldOffset(0)] public NetworkString<_32> environmentId;

        [FieldOffset(132)] public NetworkString<_32> environmentSkyboxId; // for environment skybox
        [FieldOffset(264)] public NetworkBool changeByRPC;
        [FieldOffset(268)] public int currentTime; // for current time

        /// <summary>
        /// Capacity 10 fixes the effect-id list at 10 entries; Set beyond index 9 is out of range.
        /// </summary>
        [Networked, Capacity(10)]
        public NetworkArray<NetworkString<_32>> arrEnvironmentEffectsId => default;
    }
}
