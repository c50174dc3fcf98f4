using UnityEngine;
using UnityEngine.InputSystem;
using Elrenex.Core.Log;

/// <summary>
/// Radial Menu Look At Input example script to create a more primitive system that is simply
/// based off of an object lookat position using a value returned from the controller device
/// or Mouse itself. This is a fun system you can polish up to make your own. Requires new Input System
/// </summary>
public class RadialMenuLookAtInput : MonoBehaviour
{
    #region Declarations

    private UltimateRadialMenuInputManager inputManager;

    public Transform cameraTransform;
    public float distanceModifier = 7.5f;
    public bool invert;

    #endregion

    #region Main Methods

    void Start()
    {
        if (!GetComponent<UltimateRadialMenu>())
        {
            LogHelper.LogError("This component is not attached to an Ultimate Radial Menu gameObject. Disabling this component to avoid errors.");
            enabled = false; return;
        }

        if (GetComponent<UltimateRadialMenuInputManager>())
        {
            inputManager = GetComponent<UltimateRadialMenuInputManager>();
        }
        else
        {
            inputManager = UltimateRadialMenuInputManager.Instance;
        }
    }

    void Update()
    {
        // Declaration for our main input method that is passed to LookAt
        Vector2 inputDirection = Vector2.zero;

        if (inputManager.keyboardInput && inputManager.CurrentInputDevice == UltimateRadialMenuInputManager.InputDevice.Mouse)
        {
            var mouse = InputSystem.GetDevice<UnityEngine.InputSystem.Mouse>();

            if (mouse != null)
            {
                inputDirection = mouse.position.ReadValue();
                inputDirection -= new Vector2(Screen.width, Screen.height) / 2;
                // Dividing by half the larger screen side keeps the aspect ratio, so the longer
                // axis spans -1..1. On 1920x1080 a mouse at (1920, 540) gives (960, 0) / 960 = (1,
                // 0).
                inputDirection /= (Screen.width > Screen.height ? Screen.width : Screen.height) / 2;
            }
        }

        if (inputManager.controllerInput && inputManager.CurrentInputDevice == UltimateRadialMenuInputManager.InputDevice.Controller)
        {
            Vector2 inputDir2 = Vector2.zero;

            var currentGamepad = InputSystem.GetDevice<Gamepad>();

            if (currentGamepad != null)
            {
                inputDir2 = inputManager.joystick == UltimateRadialMenuInputManager.Joystick.left ? currentGamepad.leftStick.ReadValue() : currentGamepad.rightStick.ReadValue();
            }

            // A centred stick leaves the direction at zero instead of writing a zero reading.
            if (inputDir2 != Vector2.zero)
            {
                inputDirection = inputDir2;
            }
        }

        // Aims at a point 25 units ahead of the camera. Input (1, 0) with the default 7.5 gives
        // local (-7.5, 0, 25), or (7.5, 0, 25) when inverted.
        Vector3 lookAtPos = cameraTransform.TransformPoint(new Vector3(inputDirection.x * (invert ? 1 : -1) * distanceModifier, inputDirection.y * (invert ? 1 : -1) * distanceModifier, 25f));

        transform.LookAt(lookAtPos);
        // Roll is cleared so the menu stays upright whatever LookAt produced.
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0.0f);
    }

    #endregion
}
