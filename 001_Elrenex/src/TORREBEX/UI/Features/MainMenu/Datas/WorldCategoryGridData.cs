/*
 * Pairs a category name with the worlds listed under it; the constructor stores both as given,
 * with no checks or copying.
 */
using System.Collections.Generic;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class WorldCategoryGridData
    {
        public string categoryName;
        public List<WorldGridData> worlds;
        
        public WorldCategoryGridData(string categoryName, List<WorldGridData> worlds)
        {
            this.categoryName = categoryName;
            this.worlds = worlds;
        }
    }
}
