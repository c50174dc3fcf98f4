/*
 * Keeps friend-panel navigation as a current entry plus a stack of earlier entries; an Id of -1
 * means no friend is selected. SelectFriend and StoreHistory push onto the stack, Back pops from
 * it, and an empty stack makes Back fall back to the default Categories entry. ClearHistory resets
 * both the stack and the current entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RENLELOR.Features.MainMenu
{
    public class FriendSelectionHistory : MonoBehaviour
    {
        [System.Serializable]
        public struct HistoryEntry
        {
            public long Id;
            public int ToggleIndex;
            public PanelState State;
            public string CaterogiesTypeValue;

            public HistoryEntry(int id, int toggleIndex, PanelState state, string caterogiesTypeValue)
            {
                Id = id;
                ToggleIndex = toggleIndex;
                State = state;
                CaterogiesTypeValue = caterogiesTypeValue;
            }
        }
        private Stack<HistoryEntry> history = new Stack<HistoryEntry>();
        /// <summary>
        /// Filled only by UpdateStackView, for viewing the stack in the inspector.
        /// </summary>
        public List<HistoryEntry> historyShow = new List<HistoryEntry>();
        public enum PanelState
        {
            Categories,
            CategoryList
        }

        /// <summary>
        /// The default entry: no selection, toggle 0, Categories state and an empty category.
        /// </summary>
        private HistoryEntry currentEntry = new HistoryEntry(-1, 0, PanelState.Categories, "");
        public void SelectFriend(int id, int toggleIndex, PanelState state, string caterogiesTypeIndex)
        {

            // Selecting the current id again is ignored. While the current Id is -1, any id
            // proceeds.
            if (currentEntry.Id != -1 && id == currentEntry.Id)
            {
                return;
            }

            // The entry being left is pushed, as StoreHistory does, so Back returns to it.
            history.Push(currentEntry);
            currentEntry = new HistoryEntry(id, toggleIndex, state, caterogiesTypeIndex);
        }

        /// <summary>
        /// When a friend is selected, the stored entry becomes current and is also pushed, so the
        /// next Back returns that same entry. With no selection, a copy carrying Id -1 but the
        /// entry's toggle, state and category is pushed instead.
        /// </summary>
        public void StoreHistory(HistoryEntry entry)
        {
            //for open other
            if (currentEntry.Id != -1)
            {
                currentEntry = entry;
                history.Push(currentEntry);
            }
            else
            {

                currentEntry = entry;
                history.Push(new HistoryEntry(-1, entry.ToggleIndex, entry.State, entry.CaterogiesTypeValue));
            }

        }

        public HistoryEntry Back()
        {
            if (history.Count > 0)
            {
                // The popped entry becomes current as well as being returned.
                currentEntry = history.Pop();
                return currentEntry;
            }
            else
            {
                //default history entry 
                var empty = new HistoryEntry(-1, 0, PanelState.Categories, "");
                currentEntry = empty;
                return empty;
            }
        }
        
        public HistoryEntry GetCurrentEntry()
        {
            return currentEntry;
        }
        public void ClearHistory()
        {
            history.Clear();
            currentEntry = new HistoryEntry(-1, 0, PanelState.Categories, "");
        }

        private void TestNextFriendProfile()
        {
            var id = 69;
            var toggleIndex = 3;
            
            SelectFriend(id, toggleIndex, FriendSelectionHistory.PanelState.Categories, "");
        }

        private void TestPreviousFriendProfile()
        {
            Back();
        }

        [ContextMenu("show list")]
        private void UpdateStackView()
        {
            // Copies the stack for display; enumerating a Stack lists the top entry first.
            historyShow = new List<HistoryEntry>(history);
        }
    }
}
