/*
 * Builds a row of clickable page numbers with next and previous arrows, keeping a 1-based current
 * page within the total given to Initialize. Every change rebuilds the row through
 * UpdatePaginationUI. That method picks a window of at most _visiblePages numbers around the
 * current page, and adds a disabled ellipsis when later pages are hidden. Arrow and number clicks
 * report the new page through OnChangePage, while Initialize and SetCurrentPage redraw without
 * invoking it. GetPageItems slices a caller's list down to the current page using itemsPerPage.
 */
using System;
using System.Collections.Generic;
using Elrenex.Core.Log;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features
{
    public class PaginationController : MonoBehaviour
    {
        [SerializeField] private int itemsPerPage = 15;
        [SerializeField] private Button nextButton;
        [SerializeField] private Button previousButton;
        [SerializeField] private Transform pageNumbersContainer;
        [SerializeField] private GameObject pageNumberPrefab;
        [SerializeField] private Sprite selectedPageSprite;
        [SerializeField] private Sprite normalPageSprite;
        /// <summary>
        /// Width of the number window; when there are more pages than this, the window slides to
        /// follow the current page.
        /// </summary>
        [SerializeField] private int _visiblePages;

        /// <summary>
        /// 1-based; Initialize resets it to 1.
        /// </summary>
        private int currentPage = 1;
        private int totalPages;
        private List<TextMeshProUGUI> pageNumberTexts = new List<TextMeshProUGUI>();
        /// <summary>
        /// Invoked only from the arrow and page-number click paths.
        /// </summary>
        public Action<int> OnChangePage;

        private void Start()
        {
            // Arrow listeners are added once here; page-number buttons get their own listeners as
            // each number is created.
            nextButton.onClick.AddListener(GoToNextPage);
            previousButton.onClick.AddListener(GoToPreviousPage);
        }

        /// <summary>
        /// Call once the page count is known, and again whenever it changes; it always returns to
        /// the first page and redraws.
        /// </summary>
        public void Initialize(int totalPagesCount)
        {
            totalPages = totalPagesCount;
            currentPage = 1;
            UpdatePaginationUI();
        }

        public void SetCurrentPage(int page)
        {
            // Example: asking for page 9 with 5 pages shows page 5.
            currentPage = Mathf.Clamp(page, 1, totalPages);
            UpdatePaginationUI();
        }
    
        private void GoToNextPage()
        {
            if (currentPage < totalPages)
            {
                currentPage++;
                UpdatePaginationUI();
                OnChangePage.Invoke(currentPage);
            }
        }

        private void GoToPreviousPage()
        {
            if (currentPage > 1)
            {
                currentPage--;
                UpdatePaginationUI();
                OnChangePage.Invoke(currentPage);
            }
        }
        
        private void UpdatePaginationUI()
        {
            // Update navigation button states
            nextButton.interactable = currentPage < totalPages;
            previousButton.interactable = currentPage > 1;

            // Clear existing page numbers
            foreach (Transform child in pageNumbersContainer)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old entries remain
                // in the container while the new ones are added after them.
                Destroy(child.gameObject);
            }
            // Holds only the labels of the row currently drawn.
            pageNumberTexts.Clear();

            int startPage, endPage;

            // The window is at least as wide as the page count, so all pages are shown.
            if (totalPages <= _visiblePages)
            {
                startPage = 1;
                endPage = totalPages;
            }
            else
            {
                // With width 5, halfVisible and remaining are both 2, so page 7 of 20 gives 5..9.
                // With width 4, halfVisible is 1 and remaining 2, putting the extra slot after the
                // current page.
                int halfVisible = (_visiblePages - 1) / 2;
                int remaining = _visiblePages - halfVisible - 1;

                startPage = currentPage - halfVisible;
                endPage = currentPage + remaining;

                // Shift right at the start: page 2 of 20 with width 5 gives 0..4, which becomes
                // 1..5.
                if (startPage < 1)
                {
                    endPage += 1 - startPage;
                    startPage = 1;
                }

                // Shift left at the end: page 19 of 20 with width 5 gives 17..21, which becomes
                // 16..20.
                if (endPage > totalPages)
                {
                    startPage -= endPage - totalPages;
                    endPage = totalPages;
                }

                if (startPage < 1)
                    startPage = 1;
            }

            for (int i = startPage; i <= endPage; i++)
            {
                CreatePageNumber(i);
            }

            // The ellipsis appears only after the window; hidden pages before it get no marker.
            if (endPage < totalPages)
            {
                CreateEllipsis();
            }
        }

        /// <summary>
        /// Current page gets white text and the selected sprite; other pages keep the prefab's text
        /// color and get the normal sprite.
        /// </summary>
        private void CreatePageNumber(int pageNumber)
        {
            GameObject pageNumberObj = Instantiate(pageNumberPrefab, pageNumbersContainer);
            TextMeshProUGUI pageText = pageNumberObj.GetComponentInChildren<TextMeshProUGUI>();
            pageText.text = pageNumber.ToString();

            if (pageNumber == currentPage)
            {
                pageText.color = new Color32(255,255,255,255);
            }
            
            Image pageImage = pageNumberObj.GetComponent<Image>();
            if (pageImage != null)
            {
                pageImage.sprite = pageNumber == currentPage ? selectedPageSprite : normalPageSprite;
            }
            
            Button pageButton = pageNumberObj.GetComponent<Button>();
            if (pageButton != null)
            {
                // The lambda captures this call's pageNumber, so each button jumps to its own
                // page.
                pageButton.onClick.AddListener(() => GoToPage(pageNumber));
            }

            pageNumberTexts.Add(pageText);
        }

        /// <summary>
        /// Reuses the page-number prefab for a gray "..." whose button is made non-interactable, so
        /// it cannot be clicked.
        /// </summary>
        private void CreateEllipsis()
        {
            GameObject ellipsisObj = Instantiate(pageNumberPrefab, pageNumbersContainer);
            TextMeshProUGUI ellipsisText = ellipsisObj.GetComponentInChildren<TextMeshProUGUI>();
            ellipsisText.text = "...";
            ellipsisText.color = Color.gray;

            // Set sprite
            Image ellipsisImage = ellipsisObj.GetComponent<Image>();
            if (ellipsisImage != null)
            {
                ellipsisImage.sprite = normalPageSprite;
            }
            
            Button ellipsisButton = ellipsisObj.GetComponent<Button>();
            if (ellipsisButton != null)
            {
                ellipsisButton.interactable = false;
            }
        }

        /// <summary>
        /// Listeners run before the redraw, so they already see the new currentPage. No clamping is
        /// done because the number comes from a button drawn within 1..totalPages.
        /// </summary>
        private void GoToPage(int pageNumber)
        {
            currentPage = pageNumber;
            OnChangePage.Invoke(currentPage);
            UpdatePaginationUI();

            UpdatePageContent();
        }

        // Returns the items for the current page
        public List<T> GetPageItems<T>(List<T> allItems) {
            // With itemsPerPage 15, page 3 starts at index 30. With 40 items the count is min(15,
            // 10) = 10, returning items 30..39. The second GetRange argument is a count, not an
            // end index.
            int startIndex = (currentPage - 1) * itemsPerPage;
            int endIndex = Mathf.Min(itemsPerPage, allItems.Count - startIndex);
            return allItems.GetRange(startIndex, endIndex);
        }

        private void UpdatePageContent()
        {
            // Only logs the page number; no items are shown by this method.
            LogHelper.Log($"Displaying page {currentPage}");
        }
    }
}
