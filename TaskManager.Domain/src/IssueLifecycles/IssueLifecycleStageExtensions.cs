/*
 * Ranks lifecycle stages with an extension method that tests whether one stage comes before
 * another. From the switch arms, the order is None, Today, Tomorrow, Soon, Anytime, and the test
 * is strict.
 */
namespace TaskManager.Domain.IssueLifecycles;

public static class IssueLifecycleStageExtensions
{
    /// <summary>
    /// Returns true only when stage sits strictly earlier than baseStage in that order; equal
    /// stages give false. For example, Tomorrow.IsCloserThan(Soon) returns true through the Soon
    /// arm, while Soon.IsCloserThan(Tomorrow) returns false through the Tomorrow arm. A new enum
    /// member needs an outer arm and an entry in each inner switch, or it throws.
    /// </summary>
    public static bool IsCloserThan(this IssueLifecycleStage stage, IssueLifecycleStage baseStage)
    {
        // The outer switch picks the row by baseStage, and each inner switch picks the column by
        // stage.
        return baseStage switch
        {
            IssueLifecycleStage.None => false,
            IssueLifecycleStage.Today => stage switch
            {
                IssueLifecycleStage.None => true,
                IssueLifecycleStage.Today => false,
                IssueLifecycleStage.Soon => false,
                IssueLifecycleStage.Tomorrow => false,
                IssueLifecycleStage.Anytime => false,
                _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, null)
            },
            IssueLifecycleStage.Tomorrow => stage switch
            {
                IssueLifecycleStage.None => true,
                IssueLifecycleStage.Today => true,
                IssueLifecycleStage.Soon => false,
                IssueLifecycleStage.Tomorrow => false,
                IssueLifecycleStage.Anytime => false,
                _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, null)
            },
            IssueLifecycleStage.Soon => stage switch
            {
                IssueLifecycleStage.None => true,
                IssueLifecycleStage.Today => true,
                IssueLifecycleStage.Soon => false,
                IssueLifecycleStage.Tomorrow => true,
                IssueLifecycleStage.Anytime => false,
                _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, null)
            },
            IssueLifecycleStage.Anytime => stage switch
            {
                IssueLifecycleStage.None => true,
                IssueLifecycleStage.Today => true,
                IssueLifecycleStage.Soon => true,
                IssueLifecycleStage.Tomorrow => true,
                IssueLifecycleStage.Anytime => false,
                _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, null)
            },
            _ => throw new ArgumentOutOfRangeException(nameof(baseStage), baseStage, null)
        };
    }
}
