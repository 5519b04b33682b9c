/*
 * Reports whether the user already has a device row with exactly this category and client type.
 * All three values must match in the same row, so a device of that category under another client
 * type does not count.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Users;

public class CheckUserDevicesExistsQuery : IAsyncQuery<bool>
{
    private readonly string _userId;
    private readonly string _category;
    private readonly string _clientType;

    public CheckUserDevicesExistsQuery(
        string userId,
        string category,
        string clientType)
    {
        _userId = userId;
        _category = category;
        _clientType = clientType;
    }
    
    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        // AnyAsync returns true at the first matching row, so duplicate device rows give the same
        // answer as one.
        return await context.View<UserDevicesView>()
            .AnyAsync(x =>
                    x.UserId == _userId
                    && x.DeviceCategory == _category
                    && x.ClientType == _clientType);
    }
}
