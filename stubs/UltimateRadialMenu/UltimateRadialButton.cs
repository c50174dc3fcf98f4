// Stand-in for Ultimate Radial Menu's UltimateRadialButton: one registered button; OnInteract calls its callback.
using System;

public class UltimateRadialButton
{
    public UltimateRadialButtonInfo buttonInfo;
    public Action<int, string> callback;
    public bool buttonDisabled;

    public void OnDisable() => buttonDisabled = true;

    public void OnInteract()
    {
        if (!buttonDisabled) callback?.Invoke(buttonInfo.id, buttonInfo.key);
    }
}
