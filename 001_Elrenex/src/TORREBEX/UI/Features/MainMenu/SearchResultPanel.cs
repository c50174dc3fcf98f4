/*
 * Panel subtype for search results that adds no members of its own.
 */
using TORREBEX.UI.Components;

namespace TORREBEX.UI.Features.MainMenu
{
    public class SearchResultPanel : Panel
    {
        
    }
}
