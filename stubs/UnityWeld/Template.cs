// Stand-in for UnityWeld's Template: the instantiated item of a bound collection, holding its view model.
using UnityEngine;

namespace UnityWeld.Binding
{
    public class Template : MonoBehaviour
    {
        private object _viewModel;

        public object GetViewModel() => _viewModel;

        public void InitChildBindings(object viewModel) => _viewModel = viewModel;
    }
}
