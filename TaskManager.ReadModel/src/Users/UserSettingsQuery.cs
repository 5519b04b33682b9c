/*
 * Builds one user's settings from three views, read one after another on the same context: device
 * rows, engagement prompt rows and the settings row.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Users.Dto;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.UserEngagement.Views;

namespace TaskManager.ReadModel.Users;

public class UserSettingsQuery : IAsyncQuery<UserSettings>
{
    readonly string _userId;

    public UserSettingsQuery(string userId) => _userId = userId;

    public async Task<UserSettings> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var devices = await context.View<UserDevicesView>()
            .Where(x => x.UserId == _userId)
            .ToListAsync();

        // Groups client types under their device category. For example, rows (phone, ios), (phone,
        // android) and (desktop, web) give phone: [ios, android] and desktop: [web].
        var devicesDictionary =
            devices.GroupBy(x => x.DeviceCategory, x => x.ClientType)
                .ToDictionary(x => x.Key, x => x.ToList());

        // Any enabled prompt row for the user turns the setting on; no such row means off.
        var hasEngagementPromptEnabled = await context.View<UserEngagementPromptView>()
            .AnyAsync(x => x.OwnerUserId == _userId && x.IsEnabled);

        // A null flag counts as off, and the row must belong to the user both as owner and as
        // subject.
        var hasAiIssueEmojisFeatureEnabled = await context.View<UsersSettingsView>()
            .AnyAsync(x => x.OwnerUserId == _userId && x.UserId == _userId && x.AiIssueEmojiFeature == true);

        return new()
        {
            UserId = _userId,
            Devices = devicesDictionary,
            EngagementPrompt = new()
            {
                Enabled = hasEngagementPromptEnabled
            },
            AddAiIssueEmojis = new()
            {
                Enabled = hasAiIssueEmojisFeatureEnabled
            }
        };
    }
}
