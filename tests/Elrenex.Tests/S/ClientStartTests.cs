using Elrenex.Core.Ioc;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.U;
using RENLELOR.Features.Login;
using Xunit;

namespace Elrenex.Tests.S
{
    /// <summary>J01: the client's boot scene as the host builds it starts the scopes, checks the version against the
    /// backend, plays the intro and shows the login screen with its window and panel.</summary>
    [Collection("U")]
    public class ClientStartTests
    {
        [Fact]
        public void Boot_scene_reaches_the_login_screen() => UiFixture.Play(ui =>
        {
            Assert.NotNull(RootLifeTimeScope.Instance.Container);
            Assert.NotNull(ClientRootLifetimeScope.Instance.Container);
            ui.Until(() => UiFixture.Shown<UILoginPanelController>() != null, 30, "login panel");
            Assert.NotNull(UiFixture.Shown<LoginScreen>());
            Assert.NotNull(UiFixture.Shown<LoginWindow>());
            Assert.NotNull(UiFixture.Shown<LoginPanel>());
        });
    }
}
