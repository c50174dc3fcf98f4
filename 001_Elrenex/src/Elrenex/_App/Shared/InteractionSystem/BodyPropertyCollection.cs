/*
 * Asset holding a teleport flag and an array of physics presets, indexed by the number of grabbing
 * tools, which BodyProperties applies to its body.
 */
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem {
  [CreateAssetMenu(fileName = "BodyPropertyCollection", menuName = "Elrenex/BodyPropertyCollection")]
  public class BodyPropertyCollection : ScriptableObject {
    [SerializeField] private bool CanTeleportWithPlayer;

    [SerializeField] private BodyPropertyData[] Settings;

    public bool CanTeleport() {
      return CanTeleportWithPlayer;
    }

    public BodyPropertyData GetSetting(int grabbedToolCount) {
      // Counts beyond the last entry reuse it: with three entries, a count of 5 picks index 2. The
      // array needs at least one entry, and the count must not be negative.
      return Settings[Mathf.Min(grabbedToolCount, Settings.Length - 1)];
    }

    public void Apply(ArticulationBody body, int grabbedToolCount, Vector3 defaultIntertaTensor) {
      GetSetting(grabbedToolCount).Apply(body, defaultIntertaTensor);
    }

    public void Apply(Rigidbody body, int grabbedToolCount, Vector3 defaultIntertaTensor) {
      GetSetting(grabbedToolCount).Apply(body, defaultIntertaTensor);
    }

    private void OnValidate() {
      foreach (var item in Settings) item?.OnValidate();
    }

    [System.Serializable]
    public class BodyPropertyData {
      [SerializeField] private float Mass = 0.5f;

      [SerializeField] private float Drag = 0.05f;

      [SerializeField] private float AngularDrag = 0.05f;

      [SerializeField] private float JointFrictionArticulation = 0;

      [SerializeField] private bool UseGravity = true;

      [SerializeField] private bool OverrideInertia;

      [SerializeField] private float InertiaWhenGrabbedScale = 1;

      /// <summary>
      /// Not serialized; it starts at (1, 1, 1) and is set to InertiaWhenGrabbedScale on every axis
      /// whenever OnValidate runs, so a scale of 2 gives (2, 2, 2).
      /// </summary>
      private Vector3 GrabbedInertia = new(1, 1, 1);

      [Range(0, 3)] public float VelocityExtrapolation = 2;

      [Range(0, 3)] public float TorqueExtrapolation = 1;

      public void OnValidate() {
        GrabbedInertia = Vector3.one * InertiaWhenGrabbedScale;
      }

      /// <summary>
      /// Mass is not set on articulation bodies, and JointFrictionArticulation is used only here.
      /// </summary>
      public void Apply(ArticulationBody body, Vector3 defaultIntertaTensor) {
        body.useGravity = UseGravity;
        body.linearDamping = Drag;
        body.angularDamping = AngularDrag;
        body.jointFriction = JointFrictionArticulation;
        if (OverrideInertia)
          body.inertiaTensor = GrabbedInertia;
        else
          body.inertiaTensor = defaultIntertaTensor;
      }

      public void Apply(Rigidbody body, Vector3 defaultIntertaTensor) {
        body.useGravity = UseGravity;
        body.mass = Mass;
        body.drag = Drag;
        body.angularDrag = AngularDrag;
        if (OverrideInertia)
          body.inertiaTensor = GrabbedInertia;
        else
          body.inertiaTensor = defaultIntertaTensor;
      }
    }
  }
}
