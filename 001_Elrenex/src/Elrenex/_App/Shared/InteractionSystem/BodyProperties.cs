/*
 * Applies physics presets to the object's Rigidbody or ArticulationBody according to a networked
 * count of grabbing tools. Awake records the default center of mass and inertia and picks which
 * body type to update. BeginGrab and EndGrab change the count and reapply the presets.
 * BeforeAllTicks reapplies them during resimulation, so the body follows the rolled-back count.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem {
  public partial class BodyProperties : NetworkBehaviour, IBeforeAllTicks, IInteractable {
    private delegate void UpdateSettingsDelegate();

    [WarnIf("Settings", false, "Please assign settings")] [SerializeField]
    private BodyPropertyCollection Settings;

    [Networked] private int _interactingToolsCount { get; set; }

    private Rigidbody _rb;
    private ArticulationBody _ab;

    private UpdateSettingsDelegate UpdateSettingsMethod;

    [SerializeField] private Transform CenterOfMassOverride;

    private List<Joint> _connectedJoints = new();

    private void Awake() {
      // Rigidbody is checked first, so an object that has both component types uses the Rigidbody.
      if (TryGetComponent(out _rb)) {
        UpdateSettingsMethod = UpdateSettingsRigidbody;
        _defaultCenterOfMass = _rb.centerOfMass;
        _defaultIntertaTensor = _rb.inertiaTensor;
      }
      else if (TryGetComponent(out _ab)) {
        UpdateSettingsMethod = UpdateSettingsArticulationBody;
        _defaultCenterOfMass = _ab.centerOfMass;
        _defaultIntertaTensor = _ab.inertiaTensor;
      }

      _connectedJoints = new List<Joint>(GetComponents<Joint>());

      // The override point is stored in this transform's local space, as centerOfMass expects.
      if (CenterOfMassOverride != null)
        _defaultCenterOfMass = transform.InverseTransformPoint(CenterOfMassOverride.position);
    }

    public override void Spawned() {
      base.Spawned();

      _centerOfMass = _defaultCenterOfMass;

      UpdateSettings();
    }

    public BodyPropertyCollection.BodyPropertyData GetGrabbableSettings() {
      return Settings.GetSetting(_interactingToolsCount);
    }

    /// <summary>
    /// Only stores the point; it reaches the body at the next UpdateSettings and is replaced by the
    /// default once the count returns to zero.
    /// </summary>
    public void SetCenterOfMass(Vector3 localPoint) {
      _centerOfMass = localPoint;
    }

    private void UpdateSettings() {
      // With no tool grabbing, the center of mass goes back to the default, re-reading the
      // override point in case it has moved.
      if (_interactingToolsCount <= 0) {
        if (CenterOfMassOverride != null)
          _defaultCenterOfMass = transform.InverseTransformPoint(CenterOfMassOverride.position);

        _centerOfMass = _defaultCenterOfMass;
      }

      UpdateSettingsMethod();
    }

    private void UpdateSettingsArticulationBody() {
      Settings.Apply(_ab, _interactingToolsCount, _defaultIntertaTensor);
      _ab.centerOfMass = _centerOfMass;
    }

    private void UpdateSettingsRigidbody() {
      Settings.Apply(_rb, _interactingToolsCount, _defaultIntertaTensor);
      _rb.centerOfMass = _centerOfMass;
    }

    public void BeginGrab() {
      _interactingToolsCount++;
      UpdateSettings();
    }

    public bool CanTeleport() {
      return Settings.CanTeleport();
    }

    public void EndGrab() {
      _interactingToolsCount--;
      UpdateSettings();
    }

    public void BeforeAllTicks(bool resimulation, int tickCount) {
      // During resimulation the networked count may differ from what was last applied, so the body
      // is updated again.
      if (resimulation) UpdateSettings();
    }

    public void StartInteraction(HandTool tool, Hotspot hotspot) { }

    public void StopInteraction(HandTool tool, Hotspot hotspot) { }

    public void OnGrabbingHandTeleported(Vector3 delta) {
      // Teleport connected objects
      foreach (var j in _connectedJoints) {
        // Only joints that link to an ArticulationBody are handled; each linked root is teleported
        // to its current pose.
        var child = j.connectedArticulationBody;
        if (child != null)
          child.TeleportRoot(child.transform.position, child.transform.rotation);
      }
    }
  }
}
