/*
 * Screen controls for an update-manager test. The input field holds an instance count that the add
 * and subtract buttons change in steps of 100. The dropdown lists every UpdateType name and stores
 * the chosen value. Apply sends the count and type to TestUpdateManager, which reports status text
 * back through its OnSetSpawnStatus event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UpdateManagerTest
{
    public class UIController : MonoBehaviour
    {
        [SerializeField] 
        private TMP_InputField _tmpInputCount;
        [SerializeField]
        private TextMeshProUGUI _tmpStatus;
        [SerializeField]
        private TMP_Dropdown _tmpDropdown;
        [SerializeField]
        private Button _btnApply;
        [SerializeField]
        private Button _btnAdd;
        [SerializeField]
        private Button _btnSub;
        [FormerlySerializedAs("_gridSpawner"), SerializeField]
        private TestUpdateManager testUpdateManager;
        /// <summary>
        /// Holds the enum's default value until the dropdown first fires a change.
        /// </summary>
        private UpdateType _updateType;
        private void Awake()
        {
            testUpdateManager.OnSetSpawnStatus += SetSpawnStatus;
            _btnApply.onClick.AddListener(OnClickApply);
            _tmpDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
            PopulateDropdown();

            _tmpInputCount.text = "100";
            _btnAdd.onClick.AddListener((delegate { OnClickModify(true); }));
            _btnSub.onClick.AddListener((delegate { OnClickModify(false); }));
        }

        private void OnClickModify(bool isAdd)
        {
            // int.Parse throws on text that is not a whole number. Subtracting is not clamped, so
            // 0 becomes -100.
            int count = int.Parse(_tmpInputCount.text);
            if (isAdd)
            {
                count += 100;
            }
            else
            {
                count -= 100;
            }
            _tmpInputCount.text = count.ToString();
        }

        private void PopulateDropdown()
        {
            _tmpDropdown.ClearOptions();
            List<string> options = new List<string>();
            // The options follow Enum.GetValues order, so each option's text is exactly an enum
            // name.
            foreach (UpdateType type in Enum.GetValues(typeof(UpdateType)))
            {
                options.Add(type.ToString());
            }
            _tmpDropdown.AddOptions(options);
        }

        private void OnDropdownValueChanged(int index)
        {
            // The enum is recovered from the option text rather than the index, so it matches even
            // if the option order differs from the enum's values.
            _updateType = (UpdateType)Enum.Parse(typeof(UpdateType), _tmpDropdown.options[index].text);
        }

        private void OnClickApply()
        {
            int count = int.Parse(_tmpInputCount.text);
            testUpdateManager.SetUpdateType(count, _updateType);
        }

        private void SetSpawnStatus(string status)
        {
            _tmpStatus.SetText(status);
        }
    }
}
