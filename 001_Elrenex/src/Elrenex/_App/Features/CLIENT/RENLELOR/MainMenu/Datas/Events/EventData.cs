namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Datas.Events
{
    /// <summary>
    /// This is a separate type from the same-named delegate in TORREBEX.UI.Features.MainMenu.Datas.
    /// </summary>
    public delegate void SelectedChangedDelegate(bool val);
}
