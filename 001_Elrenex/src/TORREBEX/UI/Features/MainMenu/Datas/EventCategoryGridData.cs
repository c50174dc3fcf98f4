/*
 * Groups event grid entries under one category, pairing the category name with its list of events.
 */
using Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Datas.Events;
using System.Collections.Generic;
using UnityEngine;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class EventCategoryGridData : MonoBehaviour
    {
        public string categoryName;
        public List<EventGridData> eventGridData;
        public EventCategoryGridData(string categoryName, List<EventGridData> events)
        {
            this.categoryName = categoryName;
            // Keeps the caller's list itself, not a copy.
            eventGridData = events;
        }
    }
}
