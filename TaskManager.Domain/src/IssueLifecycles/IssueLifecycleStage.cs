namespace TaskManager.Domain.IssueLifecycles;

/// <summary>
/// No explicit values: None 0, Today 1, Soon 2, Anytime 3, Tomorrow 4. Add new stages only at the
/// end.
/// </summary>
public enum IssueLifecycleStage
{
    /// <summary>
    /// Issue does not have any list assignation, it is in None state
    /// </summary>
    None,

    /// <summary>
    /// Issue has list assignation in Today list
    /// </summary>
    Today,

    /// <summary>
    /// Issue has list assignation in Soon list
    /// </summary>
    Soon,

    /// <summary>
    /// Issue has list assignation in Anytime list
    /// </summary>
    Anytime,

    /// <summary>
    /// Issue has list assignation in Tomorrow list
    /// </summary>
    Tomorrow,

    /// <summary>A name some callers use for None.</summary>
    Unsorted = None,

    /// <summary>A name some callers use for None.</summary>
    Distant = None,

    /// <summary>A name some callers use for None.</summary>
    Planned = None,

    /// <summary>A name some callers use for Soon.</summary>
    WorkNext = Soon,
}
