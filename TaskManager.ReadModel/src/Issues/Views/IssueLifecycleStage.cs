/*
 * Lifecycle stages. Tomorrow is last, so its value is 4, after Anytime.
 */
namespace TaskManager.ReadModel.Issues.Views;

public enum IssueLifecycleStage
{
    None,
    Today,
    Soon,
    Anytime,
    Tomorrow
}
