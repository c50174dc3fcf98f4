namespace Elrenex.Core.Settings.Factor
{
    /// <summary>
    /// A category's own value for one field of a shared settings asset, looked up by field name.
    /// </summary>
    public interface ISettingFieldContribution<T>
    {
        T GetContributionFor(string fieldName);
    }
}
