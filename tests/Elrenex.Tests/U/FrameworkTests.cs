using Elrenex.Tests.C;
using RENLELOR.Features.Loading;
using RENLELOR.Features.Screens;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using RENLELOR.Handler;
using TMPro;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AlertType = RENLELOR.Features.Screens.AlertType;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class FrameworkTests
    {
        // J40: a screen is shown from its prefab with its config (scale, data), hidden into the pool and shown
        // again from it; a window built with a bare config keeps its scale and stays enabled under its screen.
        [Fact]
        public void J40_ScreenAndWindowAreShownWithTheirConfig() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var screens = UiFixture.Shown<ScreenManager>();
            var data = new AlertDialogScreenConfig { Type = AlertType.Warning, Message = "Server busy" };
            var config = new ScreenConfig().GetBuilder().WithData(data).WithScale(new Vector3(0.5f, 0.5f, 0.5f)).Build();

            var alert = ui.Await(screens.Show<AlertDialogScreen>(false, config));
            Assert.True(alert.gameObject.activeInHierarchy);
            Assert.Equal(UIState.Showing, alert.CurrentState);
            Assert.Equal(0.5f, alert.transform.localScale.x);
            Assert.Equal("Server busy", alert.Message);
            Assert.Equal(AlertType.Warning, alert.Type);
            Assert.Same(alert, screens.GetScreen<AlertDialogScreen>());

            ui.Await(screens.Hide<AlertDialogScreen>());
            Assert.False(alert.gameObject.activeSelf);
            Assert.Null(screens.GetScreen<AlertDialogScreen>());
            Assert.Same(alert, ui.Await(screens.Show<AlertDialogScreen>()));

            var windows = UiFixture.Shown<WindowManager>();
            var center = ui.Await(windows.Show<CenterWindow>(false, new WindowConfig(), alert));
            Assert.True(center.gameObject.activeInHierarchy);
            Assert.True(center.enabled);
            Assert.Equal(Vector3.one, center.transform.localScale);
            Assert.Same(alert, center.ParentScreen);
            Assert.Contains(center, alert.ChildWindows);
        });

        // J44: the loading screen hides itself when loading has not ended after 15 seconds.
        [Fact]
        public void J44_LoadingScreenHidesItselfAfter15Seconds() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var screens = UiFixture.Shown<ScreenManager>();
            var loading = ui.Await(screens.Show<LoadingScreen>(false, new ScreenConfig().GetBuilder().WithData("Welcome to the Loading!").Build()));
            ui.Frames(60 * 14);
            Assert.True(loading.gameObject.activeSelf);
            ui.Frames(60 * 2);
            Assert.False(loading.gameObject.activeSelf);
        });

        // J58: the UI widgets where the client holds them. The music UI's loading bar animates its dots while below full and, on its
        // test run, fills to full and shows its text again; the profile header's card, hovered through its UIInteractionHandler by two
        // pointers, grows (UIItemAnimateController) and shrinks back only when the last pointer has left.
        [Fact]
        public void J58_LoadingBarFillsAndHoveredCardGrowsAndShrinksBack() => InGameFixture.Play(ui =>
        {
            var bar = UiFixture.Shown<LoadingBarGradient>();
            var dots = UiFixture.Field<TextMeshProUGUI>(bar, "txtLoadingProgress");
            ui.Until(() => dots.text == "...", 5, "dots");
            bar.TestLoadingBar();
            ui.Until(() => UiFixture.Field<Slider>(bar, "slider").value == 1f, 5, "bar full");
            ui.Until(() => dots.text == "", 5, "dots gone");

            var center = ui.ShowCenterWindow();
            var profile = ui.Await(UiFixture.Shown<PanelManager>().Show<SocialPanel>(center.transform, false, true)).ProfilePanelController;
            profile.OpenProfile();
            ProfileHeaderCellView Header() => UiFixture.Field<ProfileHeaderCellView>(profile, "_profileHeaderCellView");
            ui.Until(() => Header()?.ProfileHeaderViewModel.IsMyProfile == true, 10, "my profile");
            var card = UiFixture.Field<UIItemAnimateController>(Header(), "_uiItemAnimateController");
            var hover = card.GetComponent<UIInteractionHandler>();
            var social = (RectTransform)UiFixture.Field<GameObject>(card, "_containerSocial").transform;
            hover.OnPointerEnter(new PointerEventData(null) { pointerId = 1 });
            hover.OnPointerEnter(new PointerEventData(null) { pointerId = 2 });
            hover.OnPointerExit(new PointerEventData(null) { pointerId = 1 });
            ui.Frames(30);
            Assert.Equal(115f, social.sizeDelta.y, 2);
            hover.OnPointerExit(new PointerEventData(null) { pointerId = 2 });
            ui.Frames(30);
            Assert.Equal(71f, social.sizeDelta.y, 2);
        });

        // J55: a confirm popup shows its message; confirm calls back with true, cancel with false and hides it.
        [Fact]
        public void J55_ConfirmPopupCallsBackOnConfirmAndCancel() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var popups = UiFixture.Shown<PopupManager>();
            var popup = ui.Await(popups.Show<ConfirmPopup>(popups.transform, config: new PopupConfig { Message = "Go home?" }));
            Assert.Equal("Go home?", UiFixture.Field<TextMeshProUGUI>(popup, "_txtMessage").text);

            bool? answer = null;
            popup.OnActionConfirm = confirmed => answer = confirmed;
            UiFixture.Field<Button>(popup, "_btnConfirm").onClick.Invoke();
            Assert.True(answer);

            popup.OnActionConfirm = confirmed => answer = confirmed;
            UiFixture.Field<Button>(popup, "_btnCancel").onClick.Invoke();
            Assert.False(answer);
            ui.Until(() => !popup.gameObject.activeSelf, 5, "popup hidden");
        });

        // J55: an alert popup whose config gives no title shows its type's default title.
        [Fact]
        public void J55_AlertPopupWithoutATitleShowsItsTypesTitle() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var popups = UiFixture.Shown<PopupManager>();
            var alert = ui.Await(popups.Show<AlertDialogPopup>(popups.transform, config: new AlertDialogConfig { Type = RENLELOR.Features.Popups.AlertType.Error, Message = "Try again" }));
            Assert.Equal("Error", alert.Title);
        });
    }
}
