// Stand-in for Ultimate Radial Menu's input manager: which device drives the menus.
using UnityEngine;

public class UltimateRadialMenuInputManager : MonoBehaviour
{
    public enum InputDevice { Mouse, Controller, Touch, CenterScreen, XR }
    public enum Joystick { left, right }

    private static UltimateRadialMenuInputManager _instance;

    public static UltimateRadialMenuInputManager Instance
    {
        get
        {
            if (_instance == null) _instance = new GameObject("UltimateRadialMenuInputManager").AddComponent<UltimateRadialMenuInputManager>();
            return _instance;
        }
    }

    public bool keyboardInput = true;
    public bool controllerInput = true;
    public Joystick joystick = Joystick.left;

    public InputDevice CurrentInputDevice { get; set; } = InputDevice.Mouse;
}
