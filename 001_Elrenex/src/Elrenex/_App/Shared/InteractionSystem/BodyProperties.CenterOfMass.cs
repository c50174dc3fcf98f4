using Fusion;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem {
  /// <summary>
  /// The centre of mass in use (networked, so resimulation restores it) and the body's own
  /// centre of mass and inertia, kept for when no hand holds it.
  /// </summary>
  public partial class BodyProperties {
    [Networked] private Vector3 _centerOfMass { get; set; }
    private Vector3 _defaultCenterOfMass;
    private Vector3 _defaultIntertaTensor;
  }
}
