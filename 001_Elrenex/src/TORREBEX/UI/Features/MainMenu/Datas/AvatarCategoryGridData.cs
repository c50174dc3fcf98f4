using System.Collections.Generic;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    /// <summary>
    /// 아바타 카테고리별 데이터를 담는 클래스
    /// </summary>
    public class AvatarCategoryGridData
    {
        /// <summary>
        /// 이 카테고리의 이름
        /// </summary>
        public string categoryName;

        /// <summary>
        /// Holds the caller's list by reference, so later changes to that list show up here.
        /// </summary>
        public List<AvatarGridData> avatars;

        public AvatarCategoryGridData(string categoryName, List<AvatarGridData> avatars)
        {
            this.categoryName = categoryName;
            // No copy is made and null is accepted as given.
            this.avatars = avatars;
        }
    }
}
