// Stand-in for Ultimate Radial Menu's UltimateRadialMenu: the registered buttons of a menu that can be shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UltimateRadialMenu : MonoBehaviour
{
    public List<UltimateRadialButton> UltimateRadialButtonList = new List<UltimateRadialButton>();

    // The project customised the menu with its own page enum, which a stand-in cannot name.
    public Enum JoystickMenuType { get; set; }
    public bool IsEnabled { get; private set; }

    public void ClearMenu() => UltimateRadialButtonList.Clear();

    public void RegisterButton(Action<int, string> buttonCallback, UltimateRadialButtonInfo buttonInfo, int buttonIndex = -1)
    {
        var button = new UltimateRadialButton { buttonInfo = buttonInfo, callback = buttonCallback };
        if (buttonIndex < 0 || buttonIndex >= UltimateRadialButtonList.Count) UltimateRadialButtonList.Add(button);
        else UltimateRadialButtonList.Insert(buttonIndex, button);
    }

    public void Enable() => IsEnabled = true;
    public void Disable() => IsEnabled = false;
}
