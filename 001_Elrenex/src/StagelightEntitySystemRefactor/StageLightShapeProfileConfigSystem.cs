/*
 * Pushes shape profiles once: the first update sets m_TriedLoadDefault before calling
 * TryPushProfiles with null, null and false, so the call is never repeated, whatever it does.
 */
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace StagelightEntitySystemRefactor
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class StageLightShapeProfileConfigSystem : SystemBase
    {
        private bool m_TriedLoadDefault;

        [Preserve]
        protected override void OnUpdate()
        {
            if (m_TriedLoadDefault)
            {
                return;
            }

            m_TriedLoadDefault = true;
            StageLightShapeProfileConfigUtility.TryPushProfiles(EntityManager, null, null, false);
        }
    }
}
