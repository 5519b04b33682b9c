/*
 * Keeps one UsersSettingsView row per user, keyed by the owner user id, holding the time zone and
 * the AI issue emoji flag. Time zone events store the IANA name together with its Windows
 * equivalent. Enable and disable events set the flag. A user creation event in which the user owns
 * itself turns the flag on. Every handler calls Initialize with the same UsersSettingsByViewId key
 * built from the owner id.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events;
using TaskManager.Domain.Users.Events.UserCreated;
using TaskManager.Domain.Users.Events.UserTimeZoneSet;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Users.Views;
using TimeZoneConverter;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class UsersSettingsEventsObserver : UserDomainEventsObserver<UsersSettingsEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<UsersSettingsView> _writer;

    public UsersSettingsEventsObserver(MaterializedViewProjectionWriter<UsersSettingsView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(UserTimeZoneSetV1 timeZoneSet)
    {
        _writer.Initialize(new UsersSettingsByViewId(timeZoneSet.OwnerUserId),
            (view, e) =>
            {
                view.UserId = e.OwnerUserId.Value;
                view.TimeZone = e.TimeZone;
                // TZConvert.IanaToWindows maps the stored IANA id, e.g. "Europe/Warsaw" to
                // "Central European Standard Time". An id it cannot map makes it throw, which
                // stops this handler.
                view.TimeZoneWindows = TZConvert.IanaToWindows(e.TimeZone);
            }, timeZoneSet);
    }
    
    public void When(AiIssueEmojiFeatureEnabledV1 aiIssueEmojiFeatureEnabled)
    {
        _writer.Initialize(new UsersSettingsByViewId(aiIssueEmojiFeatureEnabled.OwnerUserId),
            (view, e) =>
            {
                view.UserId = e.OwnerUserId.Value;
                // Only UserId and the flag are written here; the time zone fields are not assigned
                // by this handler.
                view.AiIssueEmojiFeature = true;
            }, aiIssueEmojiFeatureEnabled);
    }
    
    public void When(AiIssueEmojiFeatureDisabledV1 aiIssueEmojiFeatureDisabled)
    {
        _writer.Initialize(new UsersSettingsByViewId(aiIssueEmojiFeatureDisabled.OwnerUserId),
            (view, e) =>
            {
                view.UserId = e.OwnerUserId.Value;
                // Same key and shape as the enable handler, with the flag set to false.
                view.AiIssueEmojiFeature = false;
            }, aiIssueEmojiFeatureDisabled);
    }

    public void When(UserCreatedV2 userCreated)
    {
        // Only a user that is its own owner gets a settings row here; when Id differs from OwnerId
        // the event is skipped.
        if (userCreated.Id != userCreated.OwnerId) return;

        _writer.Initialize(new UsersSettingsByViewId(userCreated.OwnerId),
            (view, e) =>
            {
                view.UserId = e.OwnerId.Value;
                // At creation the emoji feature starts enabled.
                view.AiIssueEmojiFeature = true;
            }, userCreated);
    }

    private class UsersSettingsByViewId(Id<User> entityId) : EntityIdAsViewIdSpecification<User, UsersSettingsView>(entityId)
    {
        /// <summary>
        /// Matches on UserId, which every handler sets to the owner id that also forms the view id.
        /// </summary>
        public override Expression<Func<UsersSettingsView, bool>> Expression =>
            view => view.UserId == _entityId.Value;
    }
}
