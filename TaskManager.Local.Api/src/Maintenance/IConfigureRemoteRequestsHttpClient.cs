/*
 * Supplies the base address setting for the remote requests HTTP client.
 */
namespace TaskManager.Local.Api.Maintenance;

public interface IConfigureRemoteRequestsHttpClient
{
    Uri BaseAddress { get; }
}
