/*
 * Declares an empty `Panel` subclass for the network music player, adding no members, so
 * everything it does comes from `Panel`.
 */
using CLIENT.RENLELOR_Navigation.MainMenu;
using EnhancedUI.EnhancedScroller;
using Elrenex.Api.User;
using TORREBEX.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.NetworkMusicPlayer
{
	public class MusicPlayerPanel : Panel
	{
	}
}
