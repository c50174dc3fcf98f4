/*
 * Fields filled from the page, size, total and data selection of the list queries.
 */
using System.Collections.Generic;

namespace Elrenex.Service.Avatar.Types
{
    /// <summary>A page of avatars.</summary>
    public class AvatarsPagination
    {
        public List<AvatarVersionsResponse> data;
        public int page;
        public int size;
        public int total;
    }
}
