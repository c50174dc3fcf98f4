/*
 * A MonoBehaviour whose Start and Update bodies are empty, so attaching it changes nothing.
 */
using UnityEngine;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Panels.EventPanel
{
    public class EventCategoryListCellView : MonoBehaviour
    {
        void Start()
        {
        
        }

        void Update()
        {
        
        }
    }
}
