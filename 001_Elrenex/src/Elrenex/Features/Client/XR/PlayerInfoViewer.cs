/*
 * Right-hand ray handler: when activated, it ignores rays over UI and otherwise checks whether the
 * ray's 3D hit lies on the "Player" layer. The presenter is fetched from
 * InGameLifeTimeScope.Instance on each access, and the data storage comes from injection.
 */
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.VContainer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit;
using VContainer;

namespace Elrenex.Features.Client.XR
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PlayerInfoViewer : MonoBehaviour
    {
        [SerializeField] private XRRayInteractor _rightRayInteractor;

        [SerializeField] private InputActionReference _rightRayActivate;

        [Inject, SerializeField] private ClientDataStorage _clientDataStorage;
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;

        private RaycastHit _currentRaycastHit;

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        private void OnRightRayActivate(InputAction.CallbackContext obj)
        {
            // There no sense to do anything if find UI element
            if (_rightRayInteractor.IsOverUIGameObject())
                return;

            // Whether there is a hit is decided by the collider check below rather than by the
            // returned bool.
            _rightRayInteractor.TryGetCurrent3DRaycastHit(out _currentRaycastHit);
            if (_currentRaycastHit.collider != null &&
                _currentRaycastHit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                var hitedObject = _currentRaycastHit.collider.gameObject;
            }
        }
    }
}
