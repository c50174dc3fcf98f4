/*
 * Lets the client with input authority send DJ commands to the state authority through Fusion
 * RPCs, which then hand them to in-game managers. Group and environment commands go straight to
 * their managers. Stream, video, camera and stream-status commands are each turned into an
 * EventMessageData aimed at the StreamComponentNetworkSync under the object whose id is the
 * command's streamId, and sent through GameEventManager. If that object or component is not found,
 * nothing is sent.
 */
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;
using UnityEngine;
using VContainer;


public class DJController : PlayerRemoteControllerBase
{
    /// <summary>
    /// Resolved through the scope singleton on every access, so InGameLifeTimeScope.Instance must
    /// exist whenever a spawn or RPC runs.
    /// </summary>
    private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;

    public override void Spawned()
    {
        base.Spawned();
        // Only the client with input authority registers, so the manager ends up holding the
        // locally controlled instance rather than a remote player's.
        if (HasInputAuthority)
        {
            _inGamePresenter.GetManager<PlayerRemoteController>().DjController = this;
        }
    }

    // RPC
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_DJControlGroup(GroupCommand messageData, RpcInfo info = default)
    {
        _inGamePresenter.GetManager<DJGroupsManager>().OnReceivedMessage(messageData);
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_DJControlEnvironment(EnvironmentEventMessageData messageData, RpcInfo info = default)
    {
        // Marked before forwarding so the manager can tell this change came in through the RPC.
        messageData.changeByRPC = true;
        _inGamePresenter.GetManager<EnvironmentEventManager>().OnReceivedMessage(messageData);
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_DJStream(StreamCommand streamCommand, RpcInfo info = default)
    {
        // The dispatch compares exact, case-sensitive strings; any other typeSource value matches
        // no case and the command is dropped.
        switch (streamCommand.typeSource.ToString())
        {
            case "CAMERA":
                HandleDJCameraCommand(streamCommand);
                break;
            case "STREAM":
                HandleDJStreamCommand(streamCommand);
                break;
            case "VIDEO":
                HandleDJVideoCommand(streamCommand);
                break;
        }
    }

    private void HandleDJStreamCommand(StreamCommand streamCommand)
    {
        // The streamId names the parent object. For example, streamId "42" with resourceId "abc"
        // becomes an event for object "42" whose child stream component gets trigger
        // "OnStartStream" and message "abc".
        var ParentNetworkIdToReceive = streamCommand.streamId.ToString(); 
        var eventData = new EventMessageData();
        eventData.ParentNetworkIdToReceive = ParentNetworkIdToReceive;
        if (_inGamePresenter.GetManager<GameEventManager>()
            .GetObjectById(ParentNetworkIdToReceive, out ParentObjectEventController pleventObj))
        {
            StreamComponentNetworkSync streamNetSync = pleventObj.GetComponentInChildren<StreamComponentNetworkSync>();
            // The Unity bool conversion is false for a missing or destroyed component, so no event
            // is sent in that case.
            if (streamNetSync)
            {
                eventData.ComponentNetworkIdToReceive = streamNetSync.Id.ToString();
                eventData.TriggerCondition = "OnStartStream";
                eventData.Message = streamCommand.resourceId.ToString();
                _inGamePresenter.GetManager<GameEventManager>().SendEvent(eventData);
            }
        }
    }

    /// <summary>
    /// Follows the same lookup as the stream handler and differs only in sending the trigger
    /// "OnStartVideo".
    /// </summary>
    private void HandleDJVideoCommand(StreamCommand streamCommand)
    {
        var ParentNetworkIdToReceive = streamCommand.streamId.ToString(); 
        var eventData = new EventMessageData();
        eventData.ParentNetworkIdToReceive = ParentNetworkIdToReceive;
        if (_inGamePresenter.GetManager<GameEventManager>()
            .GetObjectById(ParentNetworkIdToReceive, out ParentObjectEventController pleventObj))
        {
            StreamComponentNetworkSync streamNetSync = pleventObj.GetComponentInChildren<StreamComponentNetworkSync>();
            if (streamNetSync)
            {
                eventData.ComponentNetworkIdToReceive = streamNetSync.Id.ToString();
                eventData.TriggerCondition = "OnStartVideo";
                eventData.Message = streamCommand.resourceId.ToString();
                _inGamePresenter.GetManager<GameEventManager>().SendEvent(eventData);
            }
        }
    }

    /// <summary>
    /// Follows the same lookup with the trigger "OnStartCamera"; the resourceId again becomes the
    /// message.
    /// </summary>
    private void HandleDJCameraCommand(StreamCommand streamCommand)
    {
        var ParentNetworkIdToReceive = streamCommand.streamId.ToString(); 
        var eventData = new EventMessageData();
        eventData.ParentNetworkIdToReceive = ParentNetworkIdToReceive;
        if (_inGamePresenter.GetManager<GameEventManager>()
            .GetObjectById(ParentNetworkIdToReceive, out ParentObjectEventController pleventObj))
        {
            StreamComponentNetworkSync streamNetSync = pleventObj.GetComponentInChildren<StreamComponentNetworkSync>();
            if (streamNetSync)
            {
                eventData.ComponentNetworkIdToReceive = streamNetSync.Id.ToString();
                eventData.TriggerCondition = "OnStartCamera";
                eventData.Message = streamCommand.resourceId.ToString();
                _inGamePresenter.GetManager<GameEventManager>().SendEvent(eventData);
            }
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_DJStreamObjectStatus(StreamObjectStatusCommand streamObjectStatus, RpcInfo info = default)
    {
        HandleDjStreamObjectStatusCommand(streamObjectStatus);
    }

    /// <summary>
    /// Sends the status value as the message instead of a resource id, and always uses the trigger
    /// "OnStopStreamObject", whatever that status is.
    /// </summary>
    private void HandleDjStreamObjectStatusCommand(StreamObjectStatusCommand streamObjectStatus)
    {
        var ParentNetworkIdToReceive = streamObjectStatus.streamId.ToString(); 
        var eventData = new EventMessageData();
        eventData.ParentNetworkIdToReceive = ParentNetworkIdToReceive;
        if (_inGamePresenter.GetManager<GameEventManager>()
            .GetObjectById(ParentNetworkIdToReceive, out ParentObjectEventController pleventObj))
        {
            StreamComponentNetworkSync streamNetSync = pleventObj.GetComponentInChildren<StreamComponentNetworkSync>();
            if (streamNetSync)
            {
                eventData.ComponentNetworkIdToReceive = streamNetSync.Id.ToString();
                eventData.TriggerCondition = "OnStopStreamObject";
                eventData.Message = streamObjectStatus.streamObjectStatus.ToString();
                _inGamePresenter.GetManager<GameEventManager>().SendEvent(eventData);
            }
        }
    }
}
