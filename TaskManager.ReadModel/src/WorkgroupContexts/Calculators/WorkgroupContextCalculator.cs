namespace TaskManager.ReadModel.WorkgroupContexts.Calculators;

/// <summary>
/// Names used for issues that are read outside any list or context.
/// </summary>
public static class WorkgroupContextCalculator
{
    /// <summary>
    /// List name given to issues that are not read from a specific list.
    /// </summary>
    public const string NullContextName = null;
}
