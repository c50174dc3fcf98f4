/*
 * A settings section whose Setup override does nothing.
 */
namespace RENLELOR.Features.MainMenu.Settings
{
    public class SettingUISettingSection : SettingSection 
    {
        public override void Setup()
        {
        }
    }

}
