/*
 * Bindable view model holding a world's title, thumbnail URL and description for UnityWeld.
 * Setdata copies these from a WorldData, and each setter raises PropertyChanged only when its
 * value actually changes, so repeated identical data causes no UI refresh.
 */
using Elrenex.Shared.Datas;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.Loading
{
	[Binding]
	public class LoadingWorldProgressViewModel : MonoBehaviour, INotifyPropertyChanged
	{
		string _worldTitle;
		string _thumnailURL;
		string _worldDescription; 

		[Binding]
		public string WorldTitle
		{
			get
			{
				return _worldTitle;
			}
			set
			{
				if (_worldTitle == value)
				{
					return;
				}
				_worldTitle = value;
				OnPropertyChanged();
			}
		}

		[Binding]
		public string WorldThumnailURL
		{
			get
			{
				return _thumnailURL;
			}
			set
			{
				if (_thumnailURL == value)
				{
					return;
				}
				_thumnailURL = value;
				OnPropertyChanged();
			}
		}

		[Binding]
		public string WorldDescription
		{
			get
			{
				return _worldDescription;
			}
			set
			{
				if (_worldDescription == value)
				{
					return;
				}
				_worldDescription = value;
				OnPropertyChanged();
			}
		}


		/// <summary>
		/// Reads worldData.Metadata, so a null worldData or Metadata throws. The controller calls
		/// this inside its try block.
		/// </summary>
		public void Setdata(WorldData worldData)
		{
			this.WorldTitle = worldData.Metadata.Name;
			this.WorldThumnailURL = worldData.Thumbnail;
			this.WorldDescription = worldData.Metadata.Description;
		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName supplies the calling setter's name, for example "WorldTitle", which
		/// UnityWeld matches to the binding.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns false and raises nothing when the default comparer finds the values equal;
		/// otherwise it stores the value and notifies.
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
