/*
 * Names the stages of a world object's lifecycle, from setup and download through spawn and
 * processing to finished, with download and spawn failure states.
 */
namespace Elrenex.Core.GameState
{
    public enum WorldObjectStatus
    {
        SETTING_UP,
        DOWNLOADING,
        DOWNLOAD_FAILED,
        DOWNLOADED,
        SPAWN_FAILED,
        SPAWNED,
        PROCESSING,
        SETUP_DONE,
        FINISHED,

        // Other names callers use for the same stages.
        SettingUp = SETTING_UP,
        Downloading = DOWNLOADING,
        Failure = DOWNLOAD_FAILED,
        ComponentCreated = SPAWNED,
        Spawning = PROCESSING, INIT = PROCESSING, Init_PrefabLoadAsync = PROCESSING,
        /// <summary>
        /// Each alias shares its target's value, so LOADED equals SETUP_DONE and ToString may print
        /// either name.
        /// </summary>
        SetupDone = SETUP_DONE, Done_Success = SETUP_DONE, LOADED = SETUP_DONE, Active = SETUP_DONE, PROCESSED = SETUP_DONE,
        Completed = FINISHED
    }
}
