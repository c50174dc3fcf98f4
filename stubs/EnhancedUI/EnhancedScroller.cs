// Stand-in for EnhancedScroller: ReloadData asks its delegate for the count, sizes and cell views (all cells live, recycled by identifier); setting the scroll position raises scrollerScrolled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum { Vertical, Horizontal }
        public enum TweenType { immediate, linear }

        public ScrollDirectionEnum scrollDirection;
        public float spacing;
        public ScrollerScrolledDelegate scrollerScrolled;

        private IEnhancedScrollerDelegate _delegate;
        private readonly List<EnhancedScrollerCellView> _activeCells = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> _recycledCells = new List<EnhancedScrollerCellView>();
        private readonly List<float> _sizes = new List<float>();
        private RectTransform _container;
        private float _scrollPosition;

        public IEnhancedScrollerDelegate Delegate
        {
            get => _delegate;
            set => _delegate = value;
        }

        public RectTransform Container
        {
            get
            {
                if (_container == null)
                {
                    var go = new GameObject("Container", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    _container = go.GetComponent<RectTransform>();
                }
                return _container;
            }
        }

        public int NumberOfCells => _sizes.Count;

        private float ViewSize
        {
            get
            {
                var rt = transform as RectTransform;
                if (rt == null) return 0f;
                return scrollDirection == ScrollDirectionEnum.Vertical ? rt.sizeDelta.y : rt.sizeDelta.x;
            }
        }

        /// <summary>Content length less the viewport: how far the scroller can scroll.</summary>
        public float ScrollSize
        {
            get
            {
                float total = 0f;
                foreach (var s in _sizes) total += s;
                if (_sizes.Count > 1) total += spacing * (_sizes.Count - 1);
                return Math.Max(0f, total - ViewSize);
            }
        }

        public float ScrollPosition
        {
            get => _scrollPosition;
            set
            {
                float v = Math.Clamp(value, 0f, ScrollSize);
                if (v == _scrollPosition) return;
                // Only the stored value and the event change here, and no cell or container is
                // moved, unlike EnhancedScroller, which scrolls its content.
                _scrollPosition = v;
                scrollerScrolled?.Invoke(this, new Vector2(0f, NormalizedScrollPosition), _scrollPosition);
            }
        }

        public float NormalizedScrollPosition
        {
            get
            {
                float size = ScrollSize;
                return size > 0f ? _scrollPosition / size : 0f;
            }
            set => ScrollPosition = value * ScrollSize;
        }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            RecycleAll();
            _sizes.Clear();
            if (_delegate == null) return;
            int count = _delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++) _sizes.Add(_delegate.GetCellViewSize(this, i));
            for (int i = 0; i < count; i++)
            {
                var cell = _delegate.GetCellView(this, i, i);
                if (cell == null) continue;
                cell.dataIndex = i;
                cell.cellIndex = i;
                cell.active = true;
                cell.transform.SetParent(Container, false);
                cell.gameObject.SetActive(true);
                _activeCells.Add(cell);
            }
            _scrollPosition = Math.Clamp(scrollPositionFactor * ScrollSize, 0f, ScrollSize);
        }

        public void RefreshActiveCellViews()
        {
            foreach (var cell in _activeCells) cell.RefreshCellView();
        }

        /// <summary>A recycled cell with the prefab's identifier, else a new instance of the prefab.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var cell = _recycledCells.Find(c => c != null && c.cellIdentifier == cellPrefab.cellIdentifier);
            if (cell != null)
            {
                _recycledCells.Remove(cell);
                return cell;
            }
            var go = Instantiate(cellPrefab.gameObject, Container);
            cell = go.GetComponent<EnhancedScrollerCellView>();
            cell.cellIdentifier = cellPrefab.cellIdentifier;
            return cell;
        }

        public EnhancedScrollerCellView GetCellViewAtDataIndex(int dataIndex)
            => _activeCells.Find(c => c != null && c.dataIndex == dataIndex);

        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0, float cellOffset = 0, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            float pos = 0f;
            for (int i = 0; i < dataIndex && i < _sizes.Count; i++) pos += _sizes[i] + (useSpacing ? spacing : 0f);
            // This stub ignores cellOffset, tweenType and tweenTime, so the jump is always
            // immediate and has no offset within the cell, unlike EnhancedScroller, which can
            // tween and apply that offset.
            ScrollPosition = pos - scrollerOffset * ViewSize;
            jumpComplete?.Invoke();
        }

        public void ClearAll()
        {
            RecycleAll();
            foreach (var cell in _recycledCells)
                if (cell != null) Destroy(cell.gameObject);
            _recycledCells.Clear();
            _sizes.Clear();
            _scrollPosition = 0f;
        }

        private void RecycleAll()
        {
            foreach (var cell in _activeCells)
            {
                if (cell == null) continue;
                cell.active = false;
                cell.gameObject.SetActive(false);
                _recycledCells.Add(cell);
            }
            _activeCells.Clear();
        }
    }
}
