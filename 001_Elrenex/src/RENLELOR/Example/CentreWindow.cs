/*
 * An empty Window subtype that gives the window manager a distinct type to show and hide.
 */
using TORREBEX.UI.Components;

namespace RENLELOR.Example
{
	public class CentreWindow : Window
	{
	}
}
