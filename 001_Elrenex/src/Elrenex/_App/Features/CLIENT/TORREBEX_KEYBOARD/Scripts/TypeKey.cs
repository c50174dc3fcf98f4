/*
 * Key kinds Function, Value and Suggestion, valued 0 to 2.
 */
namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public enum TypeKey
    {
        Function, Value, Suggestion
    }
}
