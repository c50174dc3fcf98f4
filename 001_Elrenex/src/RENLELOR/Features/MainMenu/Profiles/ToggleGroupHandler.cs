/*
 * Maps each Unity Toggle to a string id and tracks which one is on. Start hooks the onValueChanged
 * of every listed toggle. When a toggle turns on, its index becomes the selection and its id is
 * raised through OnToggleSelected. Setting SelectedToggleKey looks up the id and switches that
 * toggle on, which goes through the same listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// ToggleGroupHandler.
    /// Handles toggle group functionality with toggle by string ID.
    /// </summary>
    public class ToggleGroupHandler : MonoBehaviour
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] ToggleGroupData[] toggles;
        [SerializeField] private ToggleGroup myToggleGroup;
        [SerializeField] private OnChangeEvent m_OnToggleSelected = new OnChangeEvent();
        /// <summary>
        /// -1 means nothing is selected; SelectedToggleKey then returns null.
        /// </summary>
        private int selectedToggleIndex = -1;

        public OnChangeEvent OnToggleSelected
        {
            get => m_OnToggleSelected;
            set => m_OnToggleSelected = value;
        }

        public int SelectedToggleIndex
        {
            get => selectedToggleIndex;
            // Writing it only stores the index; no toggle changes and no event fires.
            set => selectedToggleIndex = value;
        }

        public string SelectedToggleKey
        {
            get
            {
                if (selectedToggleIndex < 0 || selectedToggleIndex >= toggles.Length)
                    return null;
                return toggles[selectedToggleIndex].id;
            }
            set
            {
                // An id that is not in the list is ignored; with duplicate ids the first entry
                // wins.
                var index = Array.FindIndex(toggles, t => t.id == value);
                if (index < 0)
                    return;
                selectedToggleIndex = index;
                // Turning the toggle on raises its onValueChanged, so OnToggleSelected also fires,
                // provided Start has registered the listeners and the toggle was off before.
                SetToggleGroup(index);
            }
        }

        [Serializable]
        public class ToggleGroupData
        {
            public string id;
            public Toggle toggle;
        }

        private void Start()
        {
            foreach (var toggleGroupData in toggles)
            {
                // Each iteration's toggleGroupData is captured separately, so every listener
                // reports its own toggle.
                toggleGroupData.toggle.onValueChanged.AddListener((x) =>
                {
                    OnToggleValueChanged(toggleGroupData.toggle);
                });
            }
        }

        private void OnToggleValueChanged(Toggle changedToggle)
        {
            // Switching a toggle off is ignored, so only the newly selected toggle reports.
            if (changedToggle.isOn)
            {
                var index = Array.FindIndex(toggles, t => t.toggle == changedToggle);
                selectedToggleIndex = index;
                OnToggleSelected?.Invoke(toggles[index].id);
            }
        }

        public void SetToggleGroup(int index)
        {
            if (index < 0 || index >= toggles.Length)
            {
                Debug.LogError("Index out of range for toggles array.");
                return;
            }

            Toggle toggle = toggles[index].toggle;
            if (toggle != null)
            {
                toggle.isOn = true;
            }
        }

        [ContextMenu("GetToggleInChildren")]
        public void GetToggleInChildren()
        {
            // Assigns the found toggles in hierarchy order to the existing entries and leaves
            // their ids alone; the toggles array must already have at least as many entries.
            var toggle = myToggleGroup.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < toggle.Length; i++)
            {
                toggles[i].toggle = toggle[i];
            }
        }
    }
}
