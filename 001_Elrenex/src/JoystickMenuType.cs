/// <summary>
/// Lists the joystick menu pages, with None as the last value.
/// </summary>
public enum JoystickMenuType
{
	HOME, TOOLS, OPTIONS, EXPRESSIONS, EMOJIS, None
}
