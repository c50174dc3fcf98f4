namespace Elrenex.Features.Client.StageLight
{
    /// <summary>
    /// How the lights of a group are arranged. Callers use two spellings of the same four values,
    /// so each upper-case name shares the number of its other spelling.
    /// </summary>
    public enum CategoriesGroupLight
    {
        None = 0,
        LastLight = 1,
        PivotLight = 2,
        SingleLight = 3,
        NONE_LIGHT_GROUP = None,
        MULTI_LIGHT_GROUP = PivotLight,
        UNKNOWN_LIGHT_GROUP = LastLight,
        SINGLE_LIGHT_GROUP = SingleLight
    }
}
