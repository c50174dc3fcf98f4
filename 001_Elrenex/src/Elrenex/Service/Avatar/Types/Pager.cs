namespace Elrenex.Service.Avatar.Types
{
    /// <summary>Which page (from 1) of which size to fetch.</summary>
    public class Pager
    {
        public int page = 1;
        public int size = 10;
    }
}
