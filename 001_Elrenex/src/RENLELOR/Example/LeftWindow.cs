/*
 * A Window that writes the configured title into an optional title label after the base class
 * applies the config.
 */
using TORREBEX.UI;
using TORREBEX.UI.Components;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.StageLight;
using TMPro;
using UnityEngine;

namespace RENLELOR.Example
{
	public class LeftWindow :
		Window
	{
		[SerializeField] private TextMeshProUGUI titleText;
		public override void Initialize()
		{
			base.Initialize();
		}

		public override void ApplyConfig(WindowConfig config)
		{
			base.ApplyConfig(config);
			// The label is optional; with no label assigned, the title in the config is ignored.
			if (titleText) {titleText.text = config.Title;}
		}
	}
}
