/*
 * Moves the networked player by setting its KCC position on the input-authority client and,
 * through an RPC, on the state authority. Teleports come from the scene's HardwareRig event or
 * from TeleportTo. When the connectivity checker reports a lost connection, the current position
 * is stored in PlayerPrefs and the runner disconnects. The next Spawned with input authority reads
 * that stored position back once and teleports there.
 */
using Fusion;
using Fusion.Addons.KCC;

using Newtonsoft.Json;

using Elrenex.Core.Json.Converter;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.Checker;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Network.Player;

using System.Collections;

using VContainer;

using UnityEngine;


// Teleports the player by setting the KCC position directly, locally and on the state authority.
// It is used by the hardware rig teleport event and to restore the last known position
// after the network connection has been lost and the player reconnects.

public class NetworkTeleportController : NetworkBehaviour{
    [Inject]
    private InGameDataManager _inGameData;


    private HardwareRig _hardwareRig;
    private KCC _kcc;
    private NetworkPlayerController _networkPlayerController;

    /// <summary>
    /// Both are taken from the same GameObject and are used by the RPC on whichever peer runs it.
    /// </summary>
    private void Awake(){
        _kcc = GetComponent<KCC>();
        _networkPlayerController = GetComponent<NetworkPlayerController>();
    }

    /// <summary>
    /// The subscription to the static event is removed in OnDisable, so a disabled instance no
    /// longer reacts to connection loss.
    /// </summary>
    private void OnEnable(){
        NetworkConnectivityChecker.OnConnectionLost += OnLostConnect;
    }

    private void OnDisable(){
        NetworkConnectivityChecker.OnConnectionLost -= OnLostConnect;
    }

    private void OnLostConnect(){
        // Only the client that controls this player saves its position and disconnects; proxies of
        // other players ignore the event.
        if (!HasInputAuthority) return;
        SaveLastKnownPosition(_kcc.transform.position);

        _kcc.transform.parent.TryGetComponent<ClientRunner>(out var runner);
        runner.Disconnect();
    }

    private void LoadLastKnowPositionWhenReconnected()
    {
        if (!HasInputAuthority) return;

        var lastKnowPosition = LoadLastKnownPosition();

        // A stored zero vector and a missing entry both come back as zero, so either case skips
        // the teleport.
        if (lastKnowPosition == Vector3.zero) return;

        OnTeleport(lastKnowPosition, Vector3.zero);
    }

    public override void Spawned()
    {
        base.Spawned();

        if (HasInputAuthority)
        {
            _hardwareRig = FindObjectOfType<HardwareRig>();
            if (_hardwareRig == null){
                LogHelper.LogWarning("Missing HardwareRig in the scene");
            }else{
                _hardwareRig.onTeleport.AddListener(OnTeleport);
            }

            // This runs after the rig subscription, so a restored position goes through the same
            // OnTeleport path as a rig teleport.
            LoadLastKnowPositionWhenReconnected();
        }
    }

    public void OnDestroy(){
        
        if(HasInputAuthority){
            _hardwareRig?.onTeleport.RemoveListener(OnTeleport);
        }
    }
    public void TeleportTo(Vector3 position){
        if (!HasInputAuthority){ 
            return;
        }
        // To make this effective we simply call the local version immeadiately and use the RPCversion to have networks follow up along efficiently.
        _kcc.SetPosition(position, true, false);

        // On desktop the RPC also raises IsTeleport on the state authority until end of frame; rig
        // teleports through OnTeleport pass false.
        var isSetStatus = HardwareComponentReferences.Instance.IsDesktop;
        RPCOnTeleport(position, isSetStatus);
    }

    private void OnTeleport(Vector3 targetTeleportPosition, Vector3 previousPosition){

        _kcc.SetPosition(targetTeleportPosition, true, false);
        RPCOnTeleport(targetTeleportPosition, false);
    }

    /// <summary>
    /// The RPC is sent only from input authority to state authority, and InvokeLocal is false, so
    /// each caller moves the local KCC itself before sending.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeLocal = false)]
    private void RPCOnTeleport(Vector3 targetTeleportPosition, bool isSetStatus)
    {
        if (isSetStatus && _networkPlayerController != null)
        {
            _networkPlayerController.IsTeleport = true;
        }

        _kcc.SetPosition(targetTeleportPosition, true, false);
        
        StartCoroutine(Delay(isSetStatus));
    }

    /// <summary>
    /// Clears the flag set by RPCOnTeleport after the frame ends, so IsTeleport stays true for the
    /// rest of the frame in which the RPC ran.
    /// </summary>
    private IEnumerator Delay(bool isStatus)
    {
        yield return new WaitForEndOfFrame();
        if (isStatus && _networkPlayerController != null)
        {
            _networkPlayerController.IsTeleport = false;
        }
    }

    private void SaveLastKnownPosition(Vector3 lastKnowPosition)
    {
        // LoadLastKnownPosition must use the same Vector3JsonConverter to read this string back.
        string serializedLastKnownPosition = JsonConvert.SerializeObject(lastKnowPosition
            , new Vector3JsonConverter());

        PlayerPrefs.SetString("LAST_KNOWN_POSITION", serializedLastKnownPosition);
        PlayerPrefs.Save();
    }

    private Vector3 LoadLastKnownPosition()
    {
        string serializedLastKnownPosition =
            PlayerPrefs.GetString("LAST_KNOWN_POSITION", string.Empty);
        
        // The key is emptied as soon as it is read, so a stored position is restored at most once.
        PlayerPrefs.SetString("LAST_KNOWN_POSITION", string.Empty);
        
        if (string.IsNullOrEmpty(serializedLastKnownPosition))
        {
            return Vector3.zero;
        }

        return JsonConvert.DeserializeObject<Vector3>(serializedLastKnownPosition, new Vector3JsonConverter());
    }
}
