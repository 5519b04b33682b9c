/*
 * Contract that builds a LogsShipment from an id, a package name and the owning user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Local.Api.Logging.Data;

namespace TaskManager.Local.Api.Logging.Services;

public interface ICreateLogsShipment
{
    LogsShipment Create(long id, string packageName, Id<User> userId);
}
