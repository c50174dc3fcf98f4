/*
 * Injectable client-root component that holds serialized references to the main profile panel, a
 * ProfileController and a loading popup; only the ProfileController is exposed.
 */
using Elrenex.Core.Ioc;
using TORREBEX.UI.Features.DataFake;
using static TORREBEX.UI.Features.DataFake.TypesFake;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class WorldTabController : MonoBehaviour
    {
        [SerializeField] private GameObject panelMainProfile;
        [SerializeField] private ProfileController profileController;
        [SerializeField] private GameObject popUpLoadingTransform;
        
        public ProfileController ProfileController => profileController;

        protected const string MYCREATED_WORLD = "My Created Worlds";
    }
}
