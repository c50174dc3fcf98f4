/*
 * A main-menu screen that opens its left, right and centre windows on Start. It also offers
 * inspector context-menu commands to show or hide each window through the inherited window
 * manager, which picks the window by its type.
 */
using Elrenex.Features.Client.StageLight;
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using UnityEngine;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Example
{
	[Injectable(Scope.CLIENT_ROOT)]
	public class MainMenuScreen : Screen
	{
		/// <summary>
		/// The three show methods are async void, so Start starts them in this order without
		/// waiting for one to finish before the next begins.
		/// </summary>
		void Start()
		{
			ShowLeftWindow();
			ShowRightWindow();
			ShowCentreWindow();
		}

		[ContextMenu("ShowLeftWindow")]
		public async void ShowLeftWindow()
		{
			await _windowManager.Show<LeftWindow>(false, null, this, false);
		}

		[ContextMenu("ShowRightWindow")]
		public async void ShowRightWindow()
		{
			await _windowManager.Show<RightWindow>(false, null, this, false);
		}
		
		[ContextMenu("ShowCentreWindow")]
		public async void ShowCentreWindow()
		{
			await _windowManager.Show<CentreWindow>(false, null, this, false);
		}
		
		
		[ContextMenu("HideLeftWindow")]
		public async void HideLeftWindow()
		{
			await _windowManager.Hide<LeftWindow>();
		}

		[ContextMenu("HideRightWindow")]
		public async void HideRightWindow()
		{
			await _windowManager.Hide<RightWindow>();
		}
		
		[ContextMenu("HideCentreWindow")]
		public async void HideCentreWindow()
		{
			await _windowManager.Hide<CentreWindow>();
		}
	}
}
