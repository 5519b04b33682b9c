/*
 * Returns the time zone stored in the first settings row for the user, or null when the user has
 * no such row.
 */
using System.Linq;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Users;

public class UserTimeZoneQuery : IQuery<string>
{
    readonly string _userId;

    public UserTimeZoneQuery(string userId) => _userId = userId;

    public string Execute(IMaterializedViewsReadContext context) =>
        context.View<UsersSettingsView>()
            .FirstOrDefault(x => x.UserId == _userId)
            ?.TimeZone;
}
