/*
 * Shows three search suggestions, for worlds, avatars and users, each echoing the text typed in
 * the search field. Choosing a suggestion sends the text and the matching search type to the
 * bottom window's result panel, then hides this panel. The suggestion shown first follows the
 * category toggled in the main menu's left window. The left window is fetched from the
 * ScreenManager on the first enable, and its toggle events set selectedCategory and reorder the
 * buttons. While the panel is enabled, every edit to the input field refreshes the suggestion
 * texts.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace TORREBEX.UI.Features.MainMenu
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SearchCategoryPanel : MonoBehaviour
    {
        [SerializeField] private Button suggestWorldItem;
        [SerializeField] private Button suggestAvatarItem;
        [SerializeField] private Button suggestUserItem;
        [SerializeField] private TextMeshProUGUI suggestWorldText;
        [SerializeField] private TextMeshProUGUI suggestAvatarText;
        [SerializeField] private TextMeshProUGUI suggestUserText;
        [SerializeField] private Transform itemsParent; // Parent of suggestion items
        [SerializeField] private TMP_InputField searchCategoryInputField; // Reference to the search category input field
        [SerializeField] private BottomWindow bottomWindow;
        /// <summary>
        /// Injected by VContainer; it must be set before the first OnEnable, which uses it to find
        /// the left window.
        /// </summary>
        [Inject] private ScreenManager _screenManager;
        
        private enum Category
        {
            SuggestWorld,
            SuggestAvatar,
            SuggestUser
        }

        /// <summary>
        /// Serialized so the starting category can be chosen in the Inspector; the matching button
        /// is moved to the top on enable.
        /// </summary>
        [SerializeField] private Category selectedCategory; // Store selected category
        /// <summary>
        /// Fetched lazily and then kept, so RegisterEvents subscribes only once.
        /// </summary>
        private LeftWindow leftWindow;

        private void Start()
        {
            // Button listeners are added once in Start, while the input-field listener is added
            // and removed with the enabled state.
            suggestWorldItem.onClick.AddListener(OnSearchWorldSubmit);
            suggestAvatarItem.onClick.AddListener(OnSearchAvatarSubmit);
            suggestUserItem.onClick.AddListener(OnSearchUserSubmit);
        }
        
        private void RegisterEvents()
        {
            if (leftWindow == null)
            {
                return;
            }
            
            leftWindow.OnAvatarToggleClicked += () =>
            {
                selectedCategory = Category.SuggestAvatar;
                ReloadSuggestPanel();
            };
            leftWindow.OnWorldToggleClicked += () =>
            {
                selectedCategory = Category.SuggestWorld;
                ReloadSuggestPanel();
            };
            leftWindow.OnHomeToggleClicked += () =>
            {
                // Home shows world suggestions first, the same as the world toggle.
                selectedCategory = Category.SuggestWorld;
                ReloadSuggestPanel();
            };
            leftWindow.OnProfileToggleClicked += () =>
            {
                selectedCategory = Category.SuggestUser;
                ReloadSuggestPanel();
            };
        }

        private void OnSearchWorldSubmit()
        {
            bottomWindow.ShowSearchResultPanel(searchCategoryInputField.text, SearchType.World);
            // Hiding the panel runs OnDisable, which stops listening to the input field.
            gameObject.SetActive(false);
        }

        private void OnSearchUserSubmit()
        {
            bottomWindow.ShowSearchResultPanel(searchCategoryInputField.text, SearchType.User);
            gameObject.SetActive(false);
        }

        private void OnSearchAvatarSubmit()
        {
            bottomWindow.ShowSearchResultPanel(searchCategoryInputField.text, SearchType.Avatar);
            gameObject.SetActive(false);
        }

        private void OnSearchCategoryInputFieldChangedValue(string changedText)
        {
            UpdateSuggestions();
        }

        private void OnEnable()
        {
            // Paired with RemoveListener in OnDisable, so repeated enabling does not stack
            // listeners.
            searchCategoryInputField.onValueChanged.AddListener(OnSearchCategoryInputFieldChangedValue);
            if (leftWindow == null)
            {
                leftWindow = _screenManager.GetScreen<MainMenuScreen>().LeftWindow;
                RegisterEvents();
            }
            ReloadSuggestPanel();
        }

        private void OnDisable()
        {
            searchCategoryInputField.onValueChanged.RemoveListener(OnSearchCategoryInputFieldChangedValue);
        }

        /// <summary>
        /// Reorders the buttons and refreshes their texts. It then forces an immediate layout
        /// rebuild of itemsParent so the new order shows in the same frame.
        /// </summary>
        private void ReloadSuggestPanel()
        {
            // Ensure the selected category is always at the top
            var categories = new System.Collections.Generic.List<GameObject>
            {
                suggestWorldItem.gameObject,
                suggestAvatarItem.gameObject,
                suggestUserItem.gameObject
            };

            // Identify selected category object
            GameObject topCategory = selectedCategory switch
            {
                Category.SuggestWorld => suggestWorldItem.gameObject,
                Category.SuggestAvatar => suggestAvatarItem.gameObject,
                Category.SuggestUser => suggestUserItem.gameObject,
                _ => null
            };

            // Move selected category to the top
            if (topCategory != null)
            {
                // Example: with User selected, [World, Avatar, User] becomes [User, World,
                // Avatar], and sibling indices 0, 1 and 2 put User at the top of itemsParent.
                categories.Remove(topCategory);
                categories.Insert(0, topCategory);

                // Apply sibling order
                for (int i = 0; i < categories.Count; i++)
                {
                    if (categories[i] != null)
                    {
                        categories[i].transform.SetSiblingIndex(i);
                    }
                }
            }

            // Update search category text
            UpdateSuggestions();

            // Rebuild layout to apply sorting
            LayoutRebuilder.ForceRebuildLayoutImmediate(itemsParent as RectTransform);
        }


        private void UpdateSuggestions()
        {
            // Falls back to empty text when no input field is set, so each suggestion then shows
            // only the opening quote.
            string searchText = searchCategoryInputField != null ? searchCategoryInputField.text : "";

            if (suggestWorldItem != null)
            {
                // Prefixes an opening double quote to the typed text.
                suggestWorldText.text = "\"" + searchText;
            }

            if (suggestAvatarItem != null)
            {
                suggestAvatarText.text = "\"" + searchText;
            }

            if (suggestUserItem != null)
            {
                suggestUserText.text = "\"" + searchText;
            }
        }
    }
}
