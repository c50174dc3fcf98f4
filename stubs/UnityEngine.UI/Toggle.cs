// Stand-in for Unity UI's Toggle: isOn raises onValueChanged and tells its ToggleGroup.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            if (m_Group != null && !value && m_IsOn && !m_Group.allowSwitchOff && m_Group.IsOnlyOn(this)) return;
            m_IsOn = value;
            if (m_Group != null && value) m_Group.NotifyToggleOn(this, sendCallback);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>
        /// Nothing unregisters on disable here, unlike Unity, whose Toggle leaves its group when
        /// disabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (m_Group != null) m_Group.RegisterToggle(this);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any mouse button toggles here; Unity's Toggle reacts only to the left button.
            if (IsInteractable()) isOn = !isOn;
        }
    }
}
