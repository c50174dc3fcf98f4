namespace VolumetricLightBeamEntity
{
    public static class BeamRuntimeDiagnosticsToggles
    {
        public static bool DisableVlbeRender;
        public static bool DisableVlbeUpload;
        public static bool DisableLegacyFallback;
        public static bool DisableShapeUpdates;
        public static bool DisableColorIntensityUpdates;
        public static bool DisableTransformUpdates;
        public static bool EnableRenderPathAuditLogs;

        /// <summary>
        /// Audit logging is left out on purpose: it adds output but does not disable any path.
        /// </summary>
        public static bool HasActiveKillSwitch
            => DisableVlbeRender
               || DisableVlbeUpload
               || DisableLegacyFallback
               || DisableShapeUpdates
               || DisableColorIntensityUpdates
               || DisableTransformUpdates;

        /// <summary>
        /// Send [VLBE/Audit] path-audit log every N rendered frames (when EnableRenderPathAuditLogs == true).
        /// Default 120 (≈2 s at 60 fps).
        /// </summary>
        public static int RenderPathAuditLogEveryNFrames = 120;

        /// <summary>
        /// When indirect batch path succeeds, hide same-entity authoring MeshRenderers (fallback / legacy proxies) to avoid drawing the same cone twice.
        /// Set false to compare A/B quickly.
        /// </summary>
        public static bool DisableDuplicateAuthoringMeshRenderersWhenIndirect = true;
    }
}
