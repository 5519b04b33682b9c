/*
 * Keeps one UserEngagementPromptView per user in step with the user-engagement domain events. Each
 * When overload takes one event type and hands three things to the shared writer: a specification
 * keyed by the event's UserId, a lambda receiving (view, e), and the event itself. Creation and
 * archiving go through Initialize and set several fields at once. The other events go through
 * Update and change a single field each. Revert of the creation event removes the view matched by
 * the same UserId.
 */
using DomainEvents = TaskManager.Domain.UsersEngagement.Events;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.UserEngagement.Views;
using System;
using System.Linq.Expressions;
using TaskManager.Common.Extensions;
// ReSharper disable UnusedMember.Global

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class UserEngagementPromptObserver : UserDomainEventsObserver<UserEngagementPromptObserver>
    {
        /// <summary>
        /// The constructor supplies this single writer, and every handler reads and writes the view
        /// only through it.
        /// </summary>
        private readonly MaterializedViewProjectionWriter<UserEngagementPromptView> _engagementPromptViewWriter;

        public UserEngagementPromptObserver(UserProfile userProfile, MaterializedViewProjectionWriter<UserEngagementPromptView> engagementPromptViewWriter) : base(userProfile)
        {
            _engagementPromptViewWriter = engagementPromptViewWriter;

        }

        public void When(DomainEvents.UserEngagementPromptCreatedV2 engagementPromptCreated)
        {
            _engagementPromptViewWriter.Initialize(
                new UserEngagementPromptByViewId(engagementPromptCreated.UserId),
                (view, e) =>
                {
                    view.IsEnabled = e.IsEnabled;
                    // Only the date part of DateCreated is kept, so a prompt created at 14:30 is
                    // stored with 00:00 of that day as its last activity.
                    view.LastActivityDate = e.DateCreated.Date;
                },
                engagementPromptCreated);
        }

        /// <summary>
        /// Undoes the creation handler by removing the view found for the same UserId, and passes
        /// the event along as the other writer calls do.
        /// </summary>
        public void Revert(DomainEvents.UserEngagementPromptCreatedV2 engagementPromptCreated)
        {
            _engagementPromptViewWriter.Remove(
                new UserEngagementPromptByViewId(engagementPromptCreated.UserId),
                engagementPromptCreated);
        }

        public void When(DomainEvents.UserEngagementPromptTurnedOnV1 engagementPromptTurnedOn)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(engagementPromptTurnedOn.UserId),
                (view, e) => { view.IsEnabled = true; },
                engagementPromptTurnedOn
            );
        }

        public void When(DomainEvents.UserEngagementPromptTurnedOffV1 engagementPromptTurnedOff)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(engagementPromptTurnedOff.UserId),
                (view, e) => { view.IsEnabled = false; },
                engagementPromptTurnedOff
            );
        }

        public void When(DomainEvents.LastActivityDateIncrementedV1 activityDateIncremented)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(activityDateIncremented.UserId),
                (view, e) => { view.LastActivityDate = e.LastActivityDate; },
                activityDateIncremented
            );
        }

        public void When(DomainEvents.UserEngagementPromptSnoozedV1 snoozedUntil)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(snoozedUntil.UserId),
                (view, e) => { view.SnoozeUntil = e.SnoozeUntil.ToDateTime(); },
                snoozedUntil
            );
        }

        public void When(DomainEvents.PromptDateRecalculatedV1 promptDateRecalculated)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(promptDateRecalculated.UserId),
                (view, e) => { view.PromptRecalculatedAt = e.PromptRecalculatedAt; },
                promptDateRecalculated
            );
        }

        public void When(DomainEvents.PromptDateSetV1 promptDateSet)
        {
            _engagementPromptViewWriter.Update(
                new UserEngagementPromptByViewId(promptDateSet.UserId),
                (view, e) => { view.PromptDate = e.PromptDate.ToDateTime(); },
                promptDateSet
            );
        }

        public void When(DomainEvents.UserEngagementArchivedV1 userEngagementArchived)
        {
            // Sets all four fields from the snapshot carried by the archive event.
            // PromptRecalculatedAt is not set by this lambda.
            _engagementPromptViewWriter.Initialize(
                new UserEngagementPromptByViewId(userEngagementArchived.UserId),
                (view, e) =>
                {
                    // A null Prompt gives a disabled prompt, and through the null-conditional
                    // chains it also gives null SnoozeUntil and PromptDate. A present Prompt that
                    // lacks SnoozedUntil or PromptDate gives null for that field only.
                    // LastActivityDate is copied without truncation.
                    view.IsEnabled = e.Prompt?.IsEnabled ?? false;
                    view.LastActivityDate = e.UserLastActivityDate;
                    view.SnoozeUntil = e.Prompt?.SnoozedUntil?.ToDateTime();
                    view.PromptDate = e.Prompt?.PromptDate?.ToDateTime();
                },
                userEngagementArchived);
        }

        /// <summary>
        /// Selects the view by owner rather than by a stored id string.
        /// </summary>
        private class UserEngagementPromptByViewId : EntityIdAsViewIdSpecification<User, UserEngagementPromptView>
        {
            public UserEngagementPromptByViewId(Id<User> entityId) : base(entityId)
            {
            }

            public override Expression<Func<UserEngagementPromptView, bool>> Expression
            {
                // Matches views whose OwnerUserId equals the Value of the user id passed to the
                // constructor.
                get { return view => view.OwnerUserId == _entityId.Value; }
            }
        }
    }
}
