/*
 * Holds category-to-worlds groupings and a scene component that gets the API client by injection
 * and prepares a cancellation source when Unity wakes it.
 */
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class CategoryGroupData
    {
        public string CategoryName { get; set; }
        public List<WorldData> Worlds { get; set; }
    }

    [Injectable(Scope.CLIENT_ROOT)]
    public class EventPanelDataController : MonoBehaviour
    {
        [Inject] private readonly ElrenexApi _elrenexApi;
        private CancellationTokenSource _cts;

        void Awake()
        {
            // Created in Awake so it exists before any later Unity callback on this component.
            _cts = new CancellationTokenSource();
        }

    }
}
