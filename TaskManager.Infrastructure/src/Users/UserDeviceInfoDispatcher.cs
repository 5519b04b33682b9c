/*
 * Records a user's device category and client type once. It queries the read model, using the user
 * id and the enum names as strings, and sends SaveUserClientDeviceInfo only when no matching
 * record exists.
 */
using System.Threading.Tasks;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Users;

namespace TaskManager.Infrastructure.Users {
    public class UserDeviceInfoDispatcher : IDispatchUserDeviceInfo {
        private readonly IReadModel                 _readModel;
        private readonly IDispatchCommand           _commands;

        public UserDeviceInfoDispatcher(IDispatchCommand commands, IReadModel readModel) {
            _commands     = commands;
            _readModel    = readModel;
        }

        public async Task Dispatch(Id<User> userId, DeviceCategory category, ClientType clientType) {
            // The enums are matched by name via ToString, so renaming an enum member changes the
            // key that the query looks for.
            if (await _readModel.Query(new CheckUserDevicesExistsQuery((string)userId, category.ToString(), clientType.ToString())))
                return;
            await _commands.SendAsync(new SaveUserClientDeviceInfo(userId, category, clientType));
        }
    }
}
