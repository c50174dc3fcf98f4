/*
 * A menu-created asset that lists, for each joystick menu type, a button count and the buttons
 * themselves, each with an id, key, display name and icon sprite, all editable in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UIJoystickConfig", menuName = "UIJoystickData", order = 1)]
public class UIJoystickConfig : ScriptableObject
{
    public List<UIJoystickData> uiJoystickDatas = new List<UIJoystickData>();
}

[System.Serializable]
public class UIJoystickData
{
    public JoystickMenuType joystickMenuType;

    public int numberButton;

    public List<ButtonInforData> buttonInforDatas = new List<ButtonInforData>();
}

[System.Serializable]
public class ButtonInforData
{
    public int buttonId;
    public string key;
    public string name;
    public Sprite icon;
}
