/*
 * Declares an empty `Panel` subclass for the world playlist panel, with no members of its own.
 */
using Elrenex.Api.User;
using TORREBEX.UI.Components;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.WorldPlayListPanel
{
	public class WorldPlayListPanel : Panel
	{
	}
}
