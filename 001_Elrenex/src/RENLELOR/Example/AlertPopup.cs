/*
 * A popup that carries an alert colour as a bindable property and restyles its icon and message
 * from a PopupConfig. ApplyConfig runs the base config handling first. It then copies the config's
 * icon, message and colour onto the serialized image and text, and into AlertColor, which raises
 * PropertyChanged for UnityWeld bindings.
 */
using System;
using System.ComponentModel;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TMPro;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.StageLight;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using VContainer.Unity;

namespace RENLELOR.Example
{
	[Injectable(Scope.CLIENT_ROOT)]
	[Binding]
	public class AlertPopup : Popup, INotifyPropertyChanged
	{
		[SerializeField] private Image image;
		[SerializeField] private TextMeshProUGUI msg;

		private Color _color;
		[Binding]
		public Color AlertColor
		{
			get => _color;
			set
			{
				// Skips equal colours so bound views are not notified when nothing changed.
				if (value == _color) return;
				_color = value;
				OnPropertyChanged();
			}
		}

		public void SetMessage(string msg)
		{
			Message = msg;
		}
		
		
		public override void ApplyConfig(PopupConfig config)
		{
			base.ApplyConfig(config);
			// With a null config only the base handling runs, and the current icon, text and
			// colours stay as they were.
			if (config != null)
			{
				image.sprite = config.Icon;
				image.color = config.Color;
				msg.text = config.Message;
				msg.color = config.Color;
				AlertColor = config.Color;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns false and raises nothing when the new value equals the stored one.
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
