using System.Collections.Generic;
using System.IO;
using Elrenex.Core.Addressable;
using Elrenex.Core.Ioc;
using Elrenex.Core.SceneLoader;
using Elrenex.Shared.Datas;
using Elrenex.Tests.U;
using RENLELOR.Features.MainMenu;
using UnityEngine.InputSystem;
using VContainer;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class InputShortcutTests
    {
        // J68: in a joined world on desktop, once the world has loaded (its loading scene gone), Escape opens the main
        // menu through the in-game scene's shortcuts.
        [Fact]
        public void EscapeOpensTheMainMenuOnceTheWorldHasLoaded() => InGameFixture.Play(ui =>
        {
            var keyboard = Keyboard.current = new Keyboard();
            var loader = RootLifeTimeScope.Instance.Container.Resolve<MultiProjectAddressableLoader>();
            try
            {
                File.WriteAllBytes(Path.Combine(ui.Folder, "Day.unity"), new byte[16]);
                loader.RegisterCatalogAlias(ui.Folder, "venue");
                InGameFixture.Loaded(new RoomLayoutData
                {
                    Entities = new List<EntityData>(),
                    Environments = new List<EnvironmentData> { new EnvironmentData { Id = "day", IsDefault = true, Scene = new ResourceData { key = "Day", version = "venue" }, Entities = new List<EntityData>() } }
                });
                ui.Until(() => !ClientSceneLoader.IsLoading, 20, "world loaded");
                Assert.Null(UiFixture.Shown<MainMenuScreen>());

                // Escape is taken a moment after the world's objects are all set up: pressed until it is.
                ui.Until(() =>
                {
                    keyboard[Key.Escape].SetPressed(!keyboard[Key.Escape].isPressed);
                    return UiFixture.Shown<MainMenuScreen>() != null;
                }, 10, "main menu");
            }
            finally
            {
                loader.UnloadAllCatalogs();
                Keyboard.current = new Keyboard();
            }
        });
    }
}
