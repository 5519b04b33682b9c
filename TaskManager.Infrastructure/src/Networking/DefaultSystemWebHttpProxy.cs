/*
 * Web proxy whose Refresh call returns without doing anything.
 */
namespace TaskManager.Infrastructure.Networking;

public class DefaultSystemWebHttpProxy : ISystemWebProxy
{
    public void Refresh()
    {
    }
}
