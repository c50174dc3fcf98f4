// Stand-in for EnhancedScroller's EnhancedScrollerCellView: a cell with its identifier and indexes.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;
        [HideInInspector] public int cellIndex;
        [HideInInspector] public int dataIndex;
        [HideInInspector] public bool active;

        public virtual void RefreshCellView() { }
    }
}
