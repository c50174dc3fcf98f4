using UnityEngine;

namespace Elrenex.Features.Client.StageLight
{
    /// <summary>
    /// Sits on the venue's "GroupsStageLight" object: owns the beat detector the stage-light cues
    /// read, and turns the light groups' beat reaction on while music plays.
    /// </summary>
    public class AdvancedBeatController : MonoBehaviour
    {
        public BeatDetector BeatDetector { get; } = new BeatDetector();

        public bool LightGroupsEnabled { get; private set; }

        private void Awake()
        {
            LightGroupFactory.Instance.AdvancedBeatController = this;
        }

        private void OnDestroy()
        {
            if (LightGroupFactory.Instance.AdvancedBeatController == this)
                LightGroupFactory.Instance.AdvancedBeatController = null;
        }

        public void EnableLightGroups(bool enable)
        {
            LightGroupsEnabled = enable;
            if (!enable)
                BeatDetector.Intensity = 0f;
        }
    }
}
