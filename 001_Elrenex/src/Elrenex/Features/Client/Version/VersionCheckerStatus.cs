/*
 * Outcomes of a version check, with OK at zero as default.
 */
namespace Elrenex.Features.CLIENT.Version
{

    public enum VersionCheckerStatus
    {
        OK = 0, FAIL_TO_READ = 1, NEED_UPDATE = 2 , MAINTENANCE = 3
    };
}
