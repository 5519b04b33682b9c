/*
 * Carries the UseOnlyCache flag that makes repository reads skip the database.
 */
namespace TaskManager.Infrastructure.Views;

public class ViewRepositoryOptions : IViewRepositoryOptions
{
    public bool UseOnlyCache { get; private set; }
}
