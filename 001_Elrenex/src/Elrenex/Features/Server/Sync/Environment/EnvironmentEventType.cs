/*
 * Environment event kinds: environment change, skybox, or current time.
 */
namespace Elrenex.Features.Server.Sync.Environment
{
    public enum EnvironmentEventType
    {
        CHANGE_ENVIRONMENT,
        SKYBOX,
        CURRENT_TIME
    }
}
