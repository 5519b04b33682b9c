/*
 * Creates an EmailConfirmationReminderView row, keyed by user id, when the email confirmation
 * reminder is dismissed. Only dismissals the user made on their own account, for the profile this
 * observer runs under, are recorded.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events.EmailConfirmationReminderDismissed;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class EmailConfirmationReminderObserver : UserDomainEventsObserver<EmailConfirmationReminderObserver>
{
	private readonly MaterializedViewProjectionWriter<EmailConfirmationReminderView> _writer;
	/// <summary>
	/// Kept here as well as in the base class, for the user check in the handler.
	/// </summary>
	private readonly UserProfile _userProfile;

	public EmailConfirmationReminderObserver(MaterializedViewProjectionWriter<EmailConfirmationReminderView> writer,
		UserProfile userProfile)
		: base(userProfile)
	{
		_writer = writer;
		_userProfile = userProfile;
	}

	public void When(EmailConfirmationReminderDismissedV1 emailConfirmationReminderDismissed)
	{
		// Both tests must pass: the event's Id must equal its OwnerId and the profile's UserId;
		// any mismatch writes nothing.
		if (emailConfirmationReminderDismissed.Id != emailConfirmationReminderDismissed.OwnerId ||
		    emailConfirmationReminderDismissed.Id != _userProfile.UserId)
		{
			return;
		}

		_writer.Initialize(
			new EmailConfirmationReminderViewByViewId(emailConfirmationReminderDismissed.Id), (view, e) =>
			{
				// The explicit cast turns the user Id into the string stored as OwnerUserId.
				view.OwnerUserId = (string)e.Id;
			}, emailConfirmationReminderDismissed);
	}

	/// <summary>
	/// Uses the user's entity id as the view id through the base class, and matches rows whose
	/// OwnerUserId equals that id.
	/// </summary>
	private class EmailConfirmationReminderViewByViewId : EntityIdAsViewIdSpecification<User, EmailConfirmationReminderView>
	{
		public EmailConfirmationReminderViewByViewId(Id<User> entityId) : base(entityId)
		{
		}

		public override Expression<Func<EmailConfirmationReminderView, bool>> Expression => view => view.OwnerUserId == _entityId.Value;
	}
}
