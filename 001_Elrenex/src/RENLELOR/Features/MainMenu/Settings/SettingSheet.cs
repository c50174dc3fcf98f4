/*
 * Declares the settings sheet as a Sheet subtype with no members of its own.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu.Settings
{
    public class SettingSheet : Sheet
    {
    }
}
