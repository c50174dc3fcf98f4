/*
 * Holds both hands' ray interactors, their activate actions, and slots for each hand's UI raycast
 * result. The presenter is looked up from InGameLifeTimeScope.Instance on each access, and Update
 * does no work per frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.VContainer;
using VContainer;

namespace Elrenex.Features.Client.XR
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class UIInfoViewer : MonoBehaviour
    {
        [SerializeField] private XRRayInteractor _rightRayInteractor;
        [SerializeField] private XRRayInteractor _leftRayInteractor;

        [SerializeField] private InputActionReference _rightRayActivate;
        [SerializeField] private InputActionReference _leftRayActivate;

        private RaycastResult _currentRightRaycastHitUI;
        private RaycastResult _currentLeftRaycastHitUI;

        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        private void Update()
        {
        }
    }
}
