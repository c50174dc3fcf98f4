/*
 * Stands for one networked parent object in the event system: it holds an id, a tag list and a map
 * of its child component event controllers. Outgoing messages are first tag-checked and then wait
 * for ProcessingManagerForComponent.SetupCompletionTask. After that they are handled here when
 * addressed to this id, or passed to GameEventManager otherwise. Handled messages go to one child
 * by component id or to all children. RegisterComponent counts the children and, once the count
 * reaches the sibling ParentSyncObjectController's numberComponent, tells each child's
 * ChildComponentNetworkBase that the components are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.VContainer;
using UnityEngine;
using EventMessageData = Elrenex.Features.Sync.Event.EventMessageData;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class ParentObjectEventController : MonoBehaviour
    {
        public event Action OnLoadedComponent;
        
        /// <summary>
        /// Compared with ParentNetworkIdToReceive to decide between handling a message locally and
        /// forwarding it.
        /// </summary>
        [SerializeField] private string _objectId;

        public string ObjectId => _objectId;


        [SerializeField] public int _totalComponent;

        /// <summary>
        /// Keyed by component id. Dictionary.Add throws on a duplicate id, so each child must
        /// register exactly once.
        /// </summary>
        private Dictionary<string, ChildComponentEventControllerBase> _dicComponentEventById = new();


        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        private ParentSyncObjectController _parentSyncObjectController;

        /// <summary>
        /// Matched against a message's SyncObjectTags by IsTagsMeetCondition.
        /// </summary>
        [SerializeField]
        private List<string> _tags  = new List<string>();

        private void Awake()
        {
            // Optional: without this sibling, RegisterComponent never sends the loaded
            // notification.
            _parentSyncObjectController = GetComponent<ParentSyncObjectController>();
        }

        public void SetTags(List<string> tags)
        {
            _tags = tags;
        }
        
        public void SetObjectId(string parentId)
        {
            _objectId = parentId;
        }

        /// <summary>
        /// As async void, this hands control back to the caller at the await, and the caller cannot
        /// observe exceptions. The tag check runs before the wait, so rejected messages never wait.
        /// </summary>
        public async void SendMessage(EventMessageData msg)
        {
            if (!IsTagsMeetCondition(msg.SyncObjectTags))
            {
                return;
            }
            await ProcessingManagerForComponent.SetupCompletionTask;

            if (_objectId.Equals(msg.ParentNetworkIdToReceive))
            {
                HandleIncomingMessage(msg);
            }
            else
            {
                _inGamePresenter.GetManager<GameEventManager>().SendEvent(msg);
            }
        }

        /// <summary>
        /// A message without tags matches every object; otherwise one shared tag is enough, e.g.
        /// ["door","red"] against own ["red"] is true and against an empty list false.
        /// </summary>
        public bool IsTagsMeetCondition(List<string> msgSyncObjectTags)
        {
            if (msgSyncObjectTags == null || msgSyncObjectTags.Count == 0)
            {
                return true;
            }

            return msgSyncObjectTags.Intersect(_tags).Any();
        }

        /// <summary>
        /// An empty component id broadcasts to every registered child. An unknown id gives null,
        /// which is then logged as not found.
        /// </summary>
        public void HandleIncomingMessage(EventMessageData msg)
        {
            //if id component is none handle for all components
            if (string.IsNullOrEmpty(msg.ComponentNetworkIdToReceive) || msg.ComponentNetworkIdToReceive.Equals(""))
            {
                foreach (var childComponentEventController in _dicComponentEventById.Values)
                {
                    SendMsgEventToChildComponent(childComponentEventController, msg);
                }
            }
            else
            {
                var childComponentEventController = GetComponentById(msg.ComponentNetworkIdToReceive);
                SendMsgEventToChildComponent(childComponentEventController, msg);
            }
        }

        private void SendMsgEventToChildComponent(ChildComponentEventControllerBase childComponentEventController,
            EventMessageData msg)
        {
            if (childComponentEventController != null)
            {

                // TriggerCondition takes priority, and when it is empty the message text is used;
                // e.g. Message "open" with no condition uses "open" both for the command lookup
                // and as the trigger name. If both are empty nothing is delivered.
                var triggerCondition = !string.IsNullOrEmpty(msg.TriggerCondition)
                    ? msg.TriggerCondition
                    : msg.Message;

                if (string.IsNullOrEmpty(triggerCondition))
                {
                    return;
                }
                
                // The basic command is applied before the received-message handling, so a start
                // command reaches StartComponent ahead of the inbound rule's action.
                LogHelper.LogWarning("SendMsgEventToChildComponent" + triggerCondition, gameObject);

                //handle trigger
                childComponentEventController.HandleBasicCommandTrigger(triggerCondition);

                //handle received message
                childComponentEventController.HandleReceivedMessage(triggerCondition, msg.Message);
                
                LogHelper.LogWarning($"[" + gameObject.name + "]" + $" => ({childComponentEventController.gameObject.name}) Received : " +
                                 $"\n <color=green>{msg.Message}</color>" +
                                 $"\nEventMessageData " +
                                 $"\n <color=green>{JsonConvert.SerializeObject(msg)}</color>", gameObject);
            }
            else
            {
                LogHelper.LogError("Not found childComponentEvent with key [ " + msg.ComponentNetworkIdToReceive +  " ]");
            }
        }

        /// <summary>
        /// The loaded event fires when the count equals numberComponent; e.g. with 3 expected, the
        /// third registration triggers it and a fourth does not fire it again.
        /// </summary>
        public void RegisterComponent(string componentId, ChildComponentEventControllerBase componentEvent)
        {
            _dicComponentEventById.Add(componentId, componentEvent);

            if (_parentSyncObjectController == null)
            {
                return;
            }

            if (GetComponentCount() == _parentSyncObjectController.numberComponent)
            {
                SendLoadedComponentEvent();
            }
        }

        private int GetComponentCount()
        {
            return _dicComponentEventById.Count;
        }
       
        private ChildComponentEventControllerBase GetComponentById(string componentId)
        {
            return _dicComponentEventById.GetValueOrDefault(componentId);
        }

        /// <summary>
        /// Null entries are skipped. Every other controller's object must carry a
        /// ChildComponentNetworkBase, whose OnComponentsLoaded is called directly.
        /// </summary>
        private void SendLoadedComponentEvent()
        {
            foreach (var keyValuePair in _dicComponentEventById)
            {
                var eventController = keyValuePair.Value;

                if (eventController == null)
                {
                    continue;
                }
                eventController.TryGetComponent<ChildComponentNetworkBase>(out var childComponentNetworkBase);
                
                LogHelper.LogWarning($"SendLoadedComponent ", eventController.gameObject);
                
                childComponentNetworkBase.OnComponentsLoaded();
            }
        }
    }
}
