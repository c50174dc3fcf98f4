/*
 * Settings sections numbered 0 to 9 with None at 10; AUDIO_VOID is zero, so it is the default.
 */
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Settings
{
    public enum SectionType
    {
        AUDIO_VOID = 0,
        AVATAR = 1,
        GRAPHICS = 2,
        ENVIRONMENT = 3,
        UI_SETTING = 4,
        CONTROL = 5,
        TRACKING_IK = 6,
        ACCESSBILITY = 7,
        NOTIFICATIONS = 8,
        LOCATION = 9,
        None = 10
    }
}
