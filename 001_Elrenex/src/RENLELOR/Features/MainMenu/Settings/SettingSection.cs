/*
 * Base for a settings section: Awake runs the subclass's Setup, and SectionType names the menu
 * that shows it.
 */
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Settings
{
    public abstract class SettingSection : MonoBehaviour
    {
        public SectionType SectionType;

        private void Awake()
        {
            Setup();
        }

        public abstract void Setup();

        public SectionType GetSectionType()
        {
            return SectionType;
        }
    }
}
