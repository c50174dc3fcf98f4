/*
 * Declares a Window subtype that adds no members, inheriting all behavior.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu.Avatars
{
    public class AvatarDetailWindow : Window
    {
    }
}
