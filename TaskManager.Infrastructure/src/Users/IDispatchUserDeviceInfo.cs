/*
 * Declares an asynchronous dispatch of a user's device category and client type for the given user
 * id.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Users;

public interface IDispatchUserDeviceInfo
{
    Task Dispatch(Id<User> userId, DeviceCategory category, ClientType clientType);
}
