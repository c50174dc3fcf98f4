/*
 * Holds references to a search input and two buttons. SetupSearchBox writes "Search " plus the
 * given text, e.g. "Search avatars", into the placeholder, which needs a TextMeshProUGUI
 * component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class ProfileSearchController : MonoBehaviour
    {
        [SerializeField] private Button _btnSearch;
        [SerializeField] private TMP_InputField _inputSearch;
        [SerializeField] private Button _btnMic;

        public void SetupSearchBox(string searchText)
        {
            _inputSearch.placeholder.GetComponent<TextMeshProUGUI>().text = "Search "+ searchText;
        }
    }
}
