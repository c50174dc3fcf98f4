/*
 * Fills one scroller cell for a friend category: a title with a localization key, a show-all
 * button, a no-data container and a fixed array of row views. SetData toggles the empty state from
 * data.friends and maps the category name to a key. For each row slot it picks a friend by slot
 * position, lets the row hide itself when there is none, and rewires the action handler. The
 * show-all button reports the category name stored during SetData through OnShowAllClicked.
 */
using EnhancedUI.EnhancedScroller;
using TORREBEX.UI.Features.MainMenu.Datas;
using RENLELOR.Features.MainMenu.Panels;
using System;
using Elrenex.Core.Localization.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Socials
{
	using TORREBEX.UI.Features.Common;

	public class FriendCategoriesCellView : EnhancedScrollerCellView
	{
		[SerializeField] private TextMeshProUGUI _textTitle;
		[SerializeField] private LocalizedTextMeshPro _localizedTitle;

		[SerializeField] private FriendItemRowCellView[] _rowCellViews;

		[SerializeField] private Button _btnShowAll;
		[SerializeField] private GameObject _containerNoData;
		public FriendItemRowCellView[] RowCellViews => _rowCellViews;
		public ShowAllDelegate OnShowAllClicked;
        
		private string _categoryName;

		/// <summary>
		/// Row i shows data.friends[i] but receives dataIndex = startingIndex + i; slots past the
		/// end of the list get null. The fade animation is turned off for the "Follower" category
		/// and for another user's profile.
		/// </summary>
		public void SetData(ProfileFriendGridData data, int startingIndex, FriendSelectedDelegate selected, Action<FriendItemViewModel, FriendActionType> actionHandler)
		{
			var available = data.friends.Count > 0;
			_containerNoData.SetActive(!available);
			_btnShowAll.interactable = available;
			_textTitle.text = data.categoryName;
			_categoryName = data.categoryName;
			
			_localizedTitle.UseCustomKey = true;
			_localizedTitle.LocalizationKey = SetupLocalizedTitlePanel(data.categoryName);
            
			if (_btnShowAll != null)
			{
				// Clearing the listeners first keeps a reused cell from calling
				// OnShowAllButtonClicked several times per click.
				_btnShowAll.onClick.RemoveAllListeners();
				_btnShowAll.onClick.AddListener(OnShowAllButtonClicked);
			}

			for (var i = 0; i < _rowCellViews.Length; i++)
			{
				bool disableFade = false;

				if (data.categoryName.Equals("Follower"))
				{
					disableFade = true;
				}

				if (data.isOtherProfile)
				{
					disableFade = true;
				}
				
				_rowCellViews[i].UIITemAnimate.SetEnabled(!disableFade);

				var dataIndex = startingIndex + i;
				
				// Hapus listener sebelumnya
				var vm = _rowCellViews[i].FriendItemViewModel;
				// Unsubscribes before SetData and subscribes again only for filled rows, so a
				// recycled row does not hold the same handler twice; -= removes only a delegate
				// equal to the one passed in this call.
				vm.OnActionTriggered -= actionHandler;

				var friendGridData = i < data.friends.Count ? data.friends[i] : null;
				_rowCellViews[i].SetData(dataIndex, friendGridData, selected);
				
				// Pasang listener aksi
				if (friendGridData != null)
				{
					var viewModel = _rowCellViews[i].FriendItemViewModel;
					viewModel.OnActionTriggered += actionHandler;
				}
				
				// Biar teks followers jd following
				if (data.categoryName.Equals("Following"))
				{
					// Applied after the row's SetData, and to every slot, filled or empty.
					_rowCellViews[i].FriendItemViewModel.FriendType = UserType.FollowingUser.ToString();
				}
			}
		}
		
		/// <summary>
		/// Returns null for any name other than the three listed, "Follower" included.
		/// </summary>
		private string SetupLocalizedTitlePanel(string categoryName)
		{
			switch (categoryName)
			{
				case "Friends" : return "LISTFRIEND";
				case "Request Received": return "REQUESTRECEIVED";
				case "Following" : return "FOLLOWING";
			}

			return null;
		}

		private void OnShowAllButtonClicked()
		{
			OnShowAllClicked?.Invoke(_categoryName);
		}
	}
}
