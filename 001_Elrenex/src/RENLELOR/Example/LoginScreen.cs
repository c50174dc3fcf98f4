/*
 * A screen that logs when it is initialized and logs again, after the base show, when it is shown.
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
	public class LoginScreen : Screen
	{
		public override void Initialize()
		{
			LogHelper.Log("[LoginScreen] Initialized");
        
		}

		public override void Show()
		{
			base.Show();
			LogHelper.Log("[LoginScreen] Shown");
		}

		public async void OnLoginButtonClicked()
		{
			
		}
	}
}
