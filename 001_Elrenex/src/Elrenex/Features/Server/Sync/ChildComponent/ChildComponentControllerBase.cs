/*
 * Base MonoBehaviour for a child component's local on/off state. Setting Status stores the flag
 * and waits for ProcessingManagerForComponent.SetupCompletionTask. It then copies the flag onto a
 * ChildComponentNetworkBase on the same GameObject, if one exists, and fires start or stop
 * callbacks and area events through the event controller found in Awake. StartComponent and
 * StopComponent change and mirror the flag without firing those events. Inbound messages are
 * matched against the DefaultTriggerCommand entries, and a match calls the virtual play or stop
 * hooks that subclasses override.
 */
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    using Newtonsoft.Json.Linq;
    using UnityEngine;
    
    public abstract class ChildComponentControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Holds the JSON passed to SetDefaultData; this class only stores it and never reads it
        /// itself.
        /// </summary>
        protected JObject defaultData;
       
        [SerializeField] protected bool IsOn;
        [SerializeField] private string Id; 
        // Dựa vào loại component xác định loại data tương ứng khi khởi tạo 
        [SerializeField] public ChildComponentEventControllerBase EventController;
        
        // Logic khi toogle trạng thái của thành phần
        protected abstract void  OnStartComponent();
        protected abstract void OnStopComponent();
        protected abstract void OnResetComponentToDefault();
        
        // Set data default cho component
        public void SetDefaultData(JObject componentData) {
            defaultData = componentData;
        }

        private void Awake() {
            // Replaces any EventController assigned in the Inspector with the one on this
            // GameObject, or null if there is none. RegisterComponent dereferences it, and
            // HandleStartStopEvent skips all events when it is null.
            EventController = GetComponent<ChildComponentEventControllerBase>();
            AwakeOverride();
        }

        protected virtual void AwakeOverride() { }
        
        public bool Status
        {
            get { return IsOn; }
            set
            {
                IsOn = value;
                // OnChangeStatus is async void, so the setter returns before the value is mirrored
                // and before the events fire.
                OnChangeStatus();
            }
        }
        
        // Logic khi status chuyển đổi giá trị
        private async void OnChangeStatus()
        {
            // Events are raised only after the setup wait and the mirroring finish. A second
            // Status set during the wait runs its own pass, and each pass reads IsOn at the moment
            // it resumes.
            await ChangeStatusWithoutNotify();
            HandleStartStopEvent(); // Đặt nó ở đây ok hơn kiểm tra Status trong IEnumerator
        }

        // Logic khi  status chuyển đổi giá trị
        protected async Task ChangeStatusWithoutNotify()
        {
            // Until the shared setup task completes, no network copy is written, so the networked
            // flag keeps its previous value.
            await ProcessingManagerForComponent.SetupCompletionTask;

            // Without a network component on this GameObject, only the local flag changes. Writing
            // the networked IsOn triggers its change callback, which assigns Status back on this
            // controller.
            if (TryGetComponent<ChildComponentNetworkBase>(out var networkComponent))
                networkComponent.IsOn = IsOn;
        }
        
        // Logics Event Chuyển doi trang thai cua Component
        protected virtual void HandleStartStopEvent()
        {
            if (!EventController) return;
            if (IsOn)
            {
                EventController.OnStartComponent?.Invoke();
                EventController.TriggerAreaEventStart();
            }
            else
            {
                EventController.OnStopComponent?.Invoke();
                EventController.TriggerAreaEventStop();
            }
        }

        public void StartComponent()
        {
            // Returns early when already on, so repeated calls do nothing. IsOn is set directly
            // instead of through Status, so no start events fire, and the returned task is not
            // awaited.
            if (IsOn) return;
            IsOn = true;
            ChangeStatusWithoutNotify();
        }

        public void StopComponent()
        {
            // Mirror of StartComponent: it is ignored when already off, and it fires no stop
            // events.
            if (!IsOn) return;
            IsOn = false;
            ChangeStatusWithoutNotify();
        }

        public void ResetComponentToDefault()
        {
            OnResetComponentToDefault();
        }

        /// <summary>
        /// Editor context-menu entry that reapplies the current IsOn, for example after ticking it
        /// in the Inspector, running the full mirroring and event pass.
        /// </summary>
        [ContextMenu("ApplyStatus")]
        public void ApplyStatus()
        {
            OnChangeStatus();
        }
        
        /// <summary>
        /// Requires EventController to be set, because its ParentObjectEventController is read
        /// without a null check. The stored id is the key under which the parent registers the
        /// event controller.
        /// </summary>
        public void RegisterComponent(string id)
        {
            Id = id;
            var parentObjEve = EventController.ParentObjectEventController;
            if (!object.Equals(parentObjEve, null))
            {
                parentObjEve.RegisterComponent(Id, EventController);
            }
            else
            {
                LogHelper.LogError($"ParentObjectEventController is null", gameObject);
            }
        }
        
        
        private bool GetDefaultCommand(Dictionary<string, List<string>> dicCmd, string animationName,
            out List<string> listCmd)
        {
            return dicCmd.TryGetValue(animationName, out listCmd);
        }
        
        /// <summary>
        /// Copies a Fusion array of network strings into a new list, one string per element, in
        /// array order.
        /// </summary>
        protected List<string> GetListCmd(global::Fusion.NetworkArray<global::Fusion.NetworkString<global::Fusion._16>> arrCmd)
        {
            var listCmd = new List<string>();
            foreach (var cmd in arrCmd) listCmd.Add(cmd.ToString());

            return listCmd;
        }


        [SerializeField] public DefaultCommandTriggerData DefaultTriggerCommand = new DefaultCommandTriggerData();
        
        /// <summary>
        /// The default hook only logs a warning; subclasses override it to act on a matched play
        /// command.
        /// </summary>
        protected virtual void OnTriggerPlayByDefaultCommand(string soundName)
        {
            LogHelper.LogWarning($"[{GetType().Name}] <color=red>OnTriggerPlayByDefaultCommand</color> with resourceName = <color=green>[{soundName}]</color>", gameObject);
        }

        protected virtual void OnTriggerStopByDefaultCommand(string resourceName)
        {
            LogHelper.LogWarning($"[{GetType().Name}] <color=red>OnTriggerStopByDefaultCommand</color> with resourceName = <color=green>[{resourceName}]</color>", gameObject);
        }


        public void OnTriggerComponentStartActionWithMessage(string message)
        {
        }
        public void OnTriggerComponentStopActionWithMessage(string message)
        {
        }

        private bool HasDefaultCommand(List<string> lstDefaultCmd, string message)
        {
            foreach (var Cmd in lstDefaultCmd)
            {
                // Both sides are trimmed and compared case-sensitively, so " open " matches "open"
                // but "Open" does not. An empty list returns false.
                if (message.Trim().Equals(Cmd.Trim()))
                    return true;
            }
            return false;
        }
        
        // Logic sử dụng bởi các lớp con khi muốn sử dụng logic trigger của toàn bộ component
         public void OnTriggerDefaultInBoundCommand(string msg)
         {
             // Every entry is checked against both of its lists, so one message can fire several
             // hooks. If entries A and B both list "go" in InPlayMessages, play runs for A's
             // ResourceName and then for B's. A message in both lists of one entry fires play,
             // then stop.
             foreach (var defaultData in DefaultTriggerCommand.ListDefaultCommandData)
             {
                 if (HasDefaultCommand(defaultData.InPlayMessages, msg))
                 {
                     OnTriggerPlayByDefaultCommand(defaultData.ResourceName);
                 }
                 if (HasDefaultCommand(defaultData.InStopMessages, msg))
                 {
                     OnTriggerStopByDefaultCommand(defaultData.ResourceName);
                 }
             }
         
         }
         protected void SetDefaultTrigger(JObject componentRawData, string resourceKey, string arrayKey)
         {
             // Replaces the whole command set, parsing it from the raw JSON with the given
             // resource and array keys.
             DefaultTriggerCommand = new DefaultCommandTriggerData(componentRawData, resourceKey, arrayKey);
         }
         
    }
}
