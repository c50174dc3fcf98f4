using System.Collections.Generic;

namespace Elrenex.Service.Avatar.Types
{
    /// <summary>A page of avatar search results.</summary>
    public class SearchAvatarsPagination
    {
        public List<SearchAvatarResponse> data;
        public int page;
        public int size;
        public int total;
    }
}
