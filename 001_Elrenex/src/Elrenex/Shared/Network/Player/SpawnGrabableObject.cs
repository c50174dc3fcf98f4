/*
 * Lets the input-authority client spawn a table and a grabbable object near this transform when
 * the B button fires. This happens only while the loading world ID equals one fixed value. The
 * press sends an RPC to the state authority. The state authority picks one of two prefabs at
 * random, offsets the spawn point randomly and spawns both objects, counting each call.
 */
using Fusion;
using Fusion.Addons.HandsSync;
using Elrenex._App.Shared.InteractionSystem;
using Elrenex.Api;
using Elrenex.Core.Ioc;
using Elrenex.Core.Networking;
using Elrenex.Service.Event;
using Elrenex.Shared.DataStorage;
using System;
using UnityEngine;
using VContainer;
using UnityEngine.InputSystem;


namespace Elrenex.Shared.Network.Player
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SpawnGrabableObject : NetworkBehaviour
    {
        [Inject] private ClientDataStorage dataStorage;
        public float spawnRadius = 1.0f;
        [SerializeField] NetworkObject GrabableObjectPrefab = null;
        [SerializeField] NetworkObject GrabableObjectPrefab2 = null;
        [SerializeField] NetworkObject Table = null;
        [SerializeField] InputActionReference BButtonAction;

        /// <summary>
        /// Starts at 1 and is checked by the RPC, so calls go through only while it is 9 or less,
        /// which allows nine spawns.
        /// </summary>
        [Networked]
        public int grabbcount { get; set; } = 1;



        private void Update()
        {
            if(HasInputAuthority)
            {
                // The button is polled every frame, but only on the input-authority client.
                if(BButtonAction.action.triggered)
                {
                    if (dataStorage.GetWorldIdLoading() == "1948320491513057280")
                    {
                        RPC_SpawnGrabableObject();
                    }
                }
            }
        }


        public Vector3 SpawnPosition = new Vector3(-0.41425225f, 0.96f, 4.812897f);


        [ContextMenu("kkk")]
        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RPC_SpawnGrabableObject()
        {
            if (grabbcount > 9)
                return;

            // Each prefab has an equal chance of being picked.
            NetworkObject selectedPrefab = UnityEngine.Random.value < 0.5f ? GrabableObjectPrefab : GrabableObjectPrefab2;

            // Each axis is drawn independently, so the offset falls in a square of side
            // 2*spawnRadius, not in a circle.
            Vector3 offset = new Vector3(
                UnityEngine.Random.Range(-spawnRadius, spawnRadius),
                0f,
                UnityEngine.Random.Range(-spawnRadius, spawnRadius)
                );

            Vector3 basePosition = transform.position + offset;

            Runner.Spawn(Table, basePosition + Vector3.up * 5, transform.rotation, Object.InputAuthority);
            Runner.Spawn(selectedPrefab, basePosition + Vector3.up * 7, transform.rotation, Object.InputAuthority);
                
            grabbcount += 1;
        }
    }
}
