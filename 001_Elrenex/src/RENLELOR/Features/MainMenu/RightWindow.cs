/*
 * Fills a bindable list of online-friend view models with twenty generated `Avatar` records as
 * soon as the window wakes. `Awake` calls `SetOnlineFriendData`, which clears the list, asks
 * `GenerateFriendOnlineFakeData` for records and wraps each in an `OnlineFriendItemViewModel` in
 * order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Elrenex.Api.User.Types;
using TORREBEX.UI.Components;
using UnityEngine; using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu
{
    using Avatar = Elrenex.Api.User.Types.Avatar;
	[Binding]
	public class RightWindow : Window
	{
		/// <summary>
		/// Exposed through `[Binding]`, so bound UI sees each clear and append made by
		/// `SetOnlineFriendData`.
		/// </summary>
		[Binding]
		public ObservableList<CLIENT.RENLELOR_Navigation.MainMenu.OnlineFriendItemViewModel> OnlineFriendItems { get; } = new();

		/// <summary>
		/// Builds the records from the loop index alone, with no service call. For example, i=3
		/// gives id 4, "Friend 4", gender 1 (3%3==0), price 130, ratePoint 4. i=4 gives gender 2
		/// (4%3≠0, 4%2==0) and i=5 gives gender 3. Even indices are active, default and free.
		/// </summary>
		private List<Avatar> GenerateFriendOnlineFakeData()
		{
			var datas = new List<Avatar>();
			for (int i = 0; i < 20; i++)
			{
				var avatarData = new Avatar
				{
					actived = i % 2 == 0 ? true: false,
					createdAt = System.DateTime.Now.AddDays(-i),
					description = $"Description for online friend {i + 1}",
					fileUrl = "/worlds/0fa8d70239dd417aa152c243a330cac9-0.jpg",
					id = i + 1,
					gender = 0 == i % 3
						? 1
						: (0 == i % 2 ? 2 : 3), // 1: Male, 2: Female, 3: Other
					isDefault = i % 2 == 0,
					isFree = i % 2 == 0,
					name = $"Friend {i + 1}",
					price = 100 + (i * 10),
					ratePoint = (i % 5) + 1, // Rating from 1 to 5
					thumbnailUrl =
						$"https://picsum.photos/id/{i + 40}/800/800", // Using a placeholder image service for different avatars
					updatedAt = System.DateTime.Now.AddDays(-i),
					userId = 100 + i // Dummy user ID
				};
					datas.Add(avatarData);
			}
			return datas;
		}

		/// <summary>
		/// Populates the list once per component lifetime, before any binding reads it.
		/// </summary>
		private void Awake()
		{
          SetOnlineFriendData();
		}

		private void SetOnlineFriendData()
		{
			// Clearing first means a repeated call replaces the entries instead of doubling them
			// to forty.
			OnlineFriendItems.Clear();
			var friends_list = GenerateFriendOnlineFakeData();
			foreach (var friend in friends_list)
			{
				var viewModel = new CLIENT.RENLELOR_Navigation.MainMenu.OnlineFriendItemViewModel(friend);
				// Inserting at `Count` appends, so list order matches generation order: Friend 1
				// through Friend 20.
				OnlineFriendItems.Insert(OnlineFriendItems.Count, viewModel);
			}
		}
	}
}
