/*
 * Each update, a Burst-compiled job runs in parallel over every entity that has beam photometry,
 * cone, dirty-state components and a property-command buffer. It replays the queued commands into
 * those components, clamping each value, then empties the buffer. Dirty bits are only ORed in here
 * and never cleared.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Consumes <see cref="BeamPropertyCommand"/> buffer entries and applies them
    /// to the directly-mutable beam photometry/cone components.
    ///
    /// After applying, each command flags the corresponding <see cref="BeamDirtyFlags"/>
    /// so the GPU baker re-uploads only what changed.
    ///
    /// Runs after <see cref="BeamEffectSystem"/>.
    /// </summary>
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(BeamEffectSystem))]
    public partial struct BeamCommandApplySystem : ISystem
    {
        private const float MinSpotAngleDeg = 0.01f;

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Scheduled with no explicit arguments, so the query comes from the Execute parameters
            // and the job chains onto the system's default dependency.
            new ApplyBeamPropertyCommandsJob().ScheduleParallel();
        }

        /// <summary>
        /// Drains the command buffer per beam entity. When several commands of the
        /// same type are queued, the last value wins.
        /// </summary>
        [BurstCompile]
        private partial struct ApplyBeamPropertyCommandsJob : IJobEntity
        {
            private void Execute(
                ref BeamPhotometry photo,
                ref BeamCone cone,
                ref BeamDirtyState dirty,
                DynamicBuffer<BeamPropertyCommand> commands)
            {
                int count = commands.Length;
                // An empty buffer leaves the dirty flags untouched and skips Clear.
                if (count == 0)
                    return;

                bool touchIntensity = false;
                bool touchColor     = false;
                bool touchCone      = false;

                // Commands are read in buffer order; a type not matched by the switch is skipped
                // with no effect.
                for (int i = 0; i < count; i++)
                {
                    BeamPropertyCommand command = commands[i];
                    switch (command.type)
                    {
                        case BeamPropertyCommandType.SetIntensity:
                            // Negative intensities clamp to zero, so (-2, 3) stores inside 0 and
                            // outside 3.
                            photo.intensityInside  = math.max(0f, command.value.x);
                            photo.intensityOutside = math.max(0f, command.value.y);
                            touchIntensity = true;
                            break;

                        case BeamPropertyCommandType.SetColor:
                            photo.colorFlatLinear = command.value;
                            touchColor = true;
                            break;

                        case BeamPropertyCommandType.SetSpotAngle:
                            // A requested 200 becomes 179, and 0 becomes 0.01.
                            cone.spotAngleDeg = math.clamp(command.value.x, MinSpotAngleDeg, 179f);
                            touchCone = true;
                            break;

                        case BeamPropertyCommandType.SetFalloffEnd:
                            // Uses the cone's current fallOffStart, so with start 5, a requested 3
                            // stores 5.001.
                            cone.fallOffEnd = math.max(cone.fallOffStart + 0.001f, command.value.x);
                            touchCone = true;
                            break;
                    }
                }

                // Each group's flag is set once after the loop, always paired with GpuPayload.
                if (touchIntensity)
                    dirty.flags |= BeamDirtyFlags.Intensity | BeamDirtyFlags.GpuPayload;
                if (touchColor)
                    dirty.flags |= BeamDirtyFlags.Color | BeamDirtyFlags.GpuPayload;
                if (touchCone)
                    dirty.flags |= BeamDirtyFlags.Cone | BeamDirtyFlags.GpuPayload;

                // Clearing stops the same commands from being applied again on the next update.
                commands.Clear();
            }
        }
    }
}
