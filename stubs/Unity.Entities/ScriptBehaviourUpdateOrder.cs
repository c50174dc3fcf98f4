// Stand-in for Unity.Entities' ScriptBehaviourUpdateOrder: puts a World's root groups into the engine's player loop
// (Initialization, Update and PreLateUpdate phases), as Unity does for the default World.
using System;
using System.Collections.Generic;
using UnityEngine.LowLevel;
using PL = UnityEngine.PlayerLoop;

namespace Unity.Entities
{
    /// <summary>
    /// Adds one marked entry to each of the player loop's Initialization, Update and PreLateUpdate
    /// phases.
    /// </summary>
    public static class ScriptBehaviourUpdateOrder
    {
        /// <summary>Marks the player-loop entries that run a World, so a later append replaces them.</summary>
        private sealed class WorldUpdate { }

        public static void AppendWorldToCurrentPlayerLoop(World world)
        {
            PlayerLoopSystem loop = PlayerLoop.GetCurrentPlayerLoop();
            AppendWorldToPlayerLoop(world, ref loop);
            PlayerLoop.SetPlayerLoop(loop);
        }

        public static void AppendWorldToPlayerLoop(World world, ref PlayerLoopSystem playerLoop)
        {
            if (world == null || playerLoop.subSystemList == null) return;
            var phases = playerLoop.subSystemList;
            for (int i = 0; i < phases.Length; i++)
            {
                PlayerLoopSystem.UpdateFunction update = null;
                if (phases[i].type == typeof(PL.Initialization))
                    update = () => { if (world.IsCreated) { world.UpdateTime(); world.GetExistingSystemManaged<InitializationSystemGroup>()?.Update(); } };
                else if (phases[i].type == typeof(PL.Update))
                    update = () => { if (world.IsCreated) world.GetExistingSystemManaged<SimulationSystemGroup>()?.Update(); };
                else if (phases[i].type == typeof(PL.PreLateUpdate))
                    update = () => { if (world.IsCreated) world.GetExistingSystemManaged<PresentationSystemGroup>()?.Update(); };
                if (update == null) continue;

                var subs = new List<PlayerLoopSystem>(phases[i].subSystemList ?? Array.Empty<PlayerLoopSystem>());
                // Unlike Unity, which keeps the entries of every World appended, this removes all
                // earlier entries, so only the last World appended runs.
                subs.RemoveAll(s => s.type == typeof(WorldUpdate));
                subs.Add(new PlayerLoopSystem { type = typeof(WorldUpdate), updateDelegate = update, subSystemList = Array.Empty<PlayerLoopSystem>() });
                phases[i].subSystemList = subs.ToArray();
            }
        }
    }
}
