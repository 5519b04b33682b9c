/*
 * Keeps one UsersKnownLanguagesView row per user and language. Each UserKnownLanguageSavedV1 is
 * handed to the writer with the nested specification, which finds or names the view. The callback
 * then copies the owner id, language and last-used time from the event.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events.UserKnownLanguageSaved;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class UsersKnownLanguagesEventsObserver : UserDomainEventsObserver<UsersKnownLanguagesEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<UsersKnownLanguagesView> _writer;

    public UsersKnownLanguagesEventsObserver(MaterializedViewProjectionWriter<UsersKnownLanguagesView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(UserKnownLanguageSavedV1 @event)
    {
        // One view per user and language; saving the language again updates its LastUsed.
        _writer.Initialize(new UserKnownLanguageByViewId(@event.OwnerUserId, @event.Language),
            (view, e) =>
            {
                view.UserId = e.OwnerUserId.Value;
                view.Language = e.Language;
                view.LastUsed = e.LastUsed;
            }, @event);
    }

    /// <summary>
    /// Locates the view by matching both UserId and Language. Its ViewId is the user id's text
    /// form, a colon, then the language, so two languages of one user never share an id.
    /// </summary>
    private class UserKnownLanguageByViewId(Id<User> userId, string language) : IViewByIdSpecification<UsersKnownLanguagesView>
    {
        /// <summary>
        /// The id's string Value is captured once, so the expression compares plain strings,
        /// matching how When stores view.UserId.
        /// </summary>
        private readonly string _userId = userId.Value;

        public Expression<Func<UsersKnownLanguagesView, bool>> Expression =>
            view => view.UserId == _userId && view.Language == language;

        public ViewId ViewId { get; } = new($"{userId}:{language}");
    }
}
