using Fusion;

using Elrenex.Core.Log;

using UnityEngine;
using UnityEngine.Events;


public partial class NetworkManager : NetworkBehaviour{
    public NetworkObject playerPrefab;


    public NetworkRunner networkRunner;
    public NetworkEvents networkEvents;

    // Use this for initialization
    public void Awake(){
        // Get the NetworkEvents from the NetworkRunner and add a listener to the OnConnectedToServer event
        networkEvents.OnConnectedToServer.AddListener(OnConnectedToServer);
    }

    /// <summary>
    /// Stores the runner that raised the event, replacing whatever was assigned in the inspector.
    /// </summary>
    void OnConnectedToServer(NetworkRunner networkRunner){
        this.networkRunner = networkRunner;
        // If we are the server, show a message
        if (networkRunner.IsServer){
            LogHelper.Log("Connected to server");
        }
    }

    public override void Spawned()
    {
        base.Spawned();
        // In shared mode, spawn the local player
        if (Runner.GameMode == GameMode.Shared){
            SpawnPlayer(Runner.LocalPlayer);
        }
    }
}
