/*
 * Adds a selection flag to an events response. selectedChanged fires with the new value only when
 * Selected actually changes, so setting the same value again raises nothing.
 */
using Elrenex.Service.Event.Types;
using UnityWeld.Binding;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Datas.Events
{
    public class EventGridData : EventsResponse
    {
        private bool _selected;
        public SelectedChangedDelegate selectedChanged;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    selectedChanged?.Invoke(_selected);
                }
            }
        }
    } 
}
