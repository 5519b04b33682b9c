/*
 * Declares collecting logs into a package identified by id and name for a user.
 */
namespace TaskManager.Application.LogsPackages;
public interface IHandleLogsCollection
{
  void Execute(long packageId, string packageName, Common.Id<Domain.Users.User> userId);
}
