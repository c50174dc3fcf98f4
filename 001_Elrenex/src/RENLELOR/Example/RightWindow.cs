/*
 * A window that sets its title from its config and opens or closes world and avatar panels through
 * an injected panel manager, which picks each panel by its type. Shown panels are placed under
 * this window's transform.
 */
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using Elrenex._App.Features.CLIENT.RENLELOR_Navigation_4.Scripts.UI.Example;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.StageLight;
using UnityEngine;
using VContainer;
using TMPro;

namespace RENLELOR.Example
{
	[Injectable(Scope.CLIENT_ROOT)]
	public class RightWindow : Window
	{
		/// <summary>
		/// Marked both for container injection and for serialization in the inspector.
		/// </summary>
		[Inject] [SerializeField] private PanelManager _panelManager;
		[SerializeField] private TextMeshProUGUI titleText;
		
		public override void Initialize()
		{
			base.Initialize();
		}

		public override void ApplyConfig(WindowConfig config)
		{
			base.ApplyConfig(config);
			
			// With no label assigned, the title in the config is ignored.
			if (titleText) 
			{
				titleText.text = config.Title;

			}
		}
		[ContextMenu("ShowWorldPanel")]
		public async void ShowWorldPanel()
		{
			// Passes this window's transform so the world panel is placed under this window.
			await _panelManager.Show<WorldPanel>(transform, false, false, null, false);

		}
		
		[ContextMenu("ShowAvatarPanel")]
		public async void ShowAvatarPanel()
		{
			await _panelManager.Show<AvatarPanel>(transform, false, false, null, false);
			
		}
		

		[ContextMenu("HideWorldPanel")]
		public async void HideWorldPanel()
		{
			await _panelManager.Hide<WorldPanel>();
		}

		[ContextMenu("HideAvatarPanel")]
		public async void HideAvatarPanel()
		{
			await _panelManager.Hide<AvatarPanel>();
		}

	}
}
