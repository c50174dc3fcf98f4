/*
 * Switches an event panel between two scrolled views: one row per loaded category, or the events
 * of one picked category. The controller answers both scrollers' cell queries and tells them apart
 * by reference. A dropdown index copies that category's events into the list data before its
 * scroller reloads, and the back button returns to the category rows.
 */
using System.Collections;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace Elrenex.Features.Client.RENLELOR.MainMenu.EventPanel
{
    public partial class EventPanelController
    {
        private void OnDisable()
        {
            _dropdownCategories.onValueChanged.RemoveListener(OnDropdownValueChanged);
            _btnBackContainerCategories.onClick.RemoveListener(OnBackToCategories);
            // Stopping a pending load keeps it from filling the dropdown after the panel is off;
            // clearing the handle marks that nothing is running.
            if (_loadDataCoroutine != null)
            {
                StopCoroutine(_loadDataCoroutine);
                _loadDataCoroutine = null;
            }
        }

        /// <summary>
        /// Picking a category in the dropdown shows that category's events in place of the
        /// category rows; an index past the loaded categories is ignored.
        /// </summary>
        private void OnDropdownValueChanged(int index)
        {
            if (index < 0 || index >= _worldCategoryGridData.Count)
                return;

            // Clearing first replaces the previous category's events instead of appending, so
            // going from a 5-event category to a 3-event one leaves 3 cells.
            _eventGridData.Clear();
            _eventGridData.AddRange(_worldCategoryGridData[index].eventGridData);
            ShowCategoryList(true);
            _scrollerCategoryList.ReloadData();
        }

        private void OnBackToCategories()
        {
            ShowCategoryList(false);
        }

        private void ShowCategoryList(bool show)
        {
            _isShowingCategoryList = show;
            // The two containers are always set opposite, so exactly one view shows.
            _containerCategories.SetActive(!show);
            _containerCategoriesList.SetActive(show);
        }

        /// <summary>
        /// Waits one frame so the scrollers have their layout, then fills the dropdown with the
        /// category names and shows the category rows.
        /// </summary>
        private IEnumerator DelayedLoadDataCoroutine()
        {
            yield return null;
            _dropdownCategories.ClearOptions();
            _dropdownCategories.AddOptions(_worldCategoryGridData.ConvertAll(category => category.categoryName));
            ShowCategoryList(false);
            _scrollerCategories.ReloadData();
            // Clearing the handle here keeps OnDisable from stopping a coroutine that has already
            // finished.
            _loadDataCoroutine = null;
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Any scroller other than the event list is treated as the category scroller.
            return scroller == _scrollerCategoryList ? _eventGridData.Count : _worldCategoryGridData.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            var prefab = scroller == _scrollerCategoryList ? _categoryListCellViewPrefab : _categoriesCellViewPrefab;
            // Every row takes its prefab's own height, so dataIndex never changes the size.
            return ((RectTransform)prefab.transform).rect.height;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            return scroller.GetCellView(scroller == _scrollerCategoryList ? _categoryListCellViewPrefab : _categoriesCellViewPrefab);
        }
    }
}
