/*
 * Event-sourced prompt that decides when an inactive user should next be prompted, with switches
 * to enable it and to snooze it. Recalculate turns the current time and the user's last activity
 * into an InactivePrompt through CalculateNextPrompt. It records every recalculation and records a
 * new PromptDate only when that date changed. TurnOn, TurnOff and Snooze each skip their event
 * when it would change nothing or would move the snooze earlier.
 */
using TaskManager.Domain.Users;
using TaskManager.Domain.UsersEngagement.Events;
using TaskManager.EventSourcing;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement;

public class UserEngagementPrompt : EventSourcedEntity<UserEngagementPrompt>
{
	private readonly Id<User> _userId;
	private DateOnly? _snoozedUntil;
	private readonly Id<UserEngagement> _engagementId;
	public bool IsEnabled { get; private set; }
	public override Id<UserEngagementPrompt> Id { get; protected set; }

	public DateOnly? PromptDate { get; private set; }
	#region GuardedMethods
	internal DateOnly? GetSnoozedUntil() => _snoozedUntil;
	#endregion

	internal UserEngagementPrompt(Id<UserEngagementPrompt> id, Id<User> userId, DateOnly? snoozedUntil, Id<UserEngagement> engagementId, bool isEnabled, DateOnly? promptDate, UserEngagementArchivedV1 @event) : base(@event.Version)
	{
		Id = id;
		_userId = userId;
		_snoozedUntil = snoozedUntil;
		_engagementId = engagementId;
		IsEnabled = isEnabled;
		PromptDate = promptDate;
	}

	/// <summary>
	/// Uses the engagement's id value as its own Id and sets the fields directly; no creation event
	/// is applied, and PromptDate stays null.
	/// </summary>
	internal UserEngagementPrompt(Id<UserEngagement> id, Id<User> userId, bool isEnabled)
	{
		Id = new Id<UserEngagementPrompt>(id.Value);
		_engagementId = id;
		_userId = userId;
		IsEnabled = isEnabled;
	}

	public void TurnOn(IHandleUserLocalTime userClock)
	{
		if (IsEnabled) return;

		Apply(new UserEngagementPromptTurnedOnV1(_engagementId, _userId));
	}

	internal void When(UserEngagementPromptTurnedOnV1 userEngagementPromptTurnedOn)
	{
		IsEnabled = true;
	}

	public void TurnOff()
	{
		if (!IsEnabled)
			return;

		Apply(new UserEngagementPromptTurnedOffV1(_engagementId, _userId));
	}

	internal void When(UserEngagementPromptTurnedOffV1 userEngagementPromptTurnedOff)
	{
		IsEnabled = false;
	}

	internal InactivePrompt? Recalculate(DateTime nowDate, DateTime userLastActivityDate)
	{
		// Only the day parts feed the calculation; the full nowDate still goes into the
		// recalculation event.
		var currentPrompt = CalculateNextPrompt(DateOnly.ExtractFromDatetime(nowDate), DateOnly.ExtractFromDatetime(userLastActivityDate));

		Apply(new PromptDateRecalculatedV1(_engagementId, _userId, nowDate));

		// PromptDate is null unless restored from a snapshot, so the first recalculation always
		// differs from it and records a date.
		if (currentPrompt.NextPromptDate == PromptDate)
			return null;

		Apply(new PromptDateSetV1(_engagementId, _userId, currentPrompt.NextPromptDate));

		return currentPrompt;
	}

	private void When(PromptDateRecalculatedV1 promptDateRecalculated)
	{
	}

	internal void When(PromptDateSetV1 promptDateSet)
	{
		PromptDate = promptDateSet.PromptDate;
	}

	private static InactivePrompt CalculateNextPrompt(DateOnly nowDate, DateOnly userLastActivityDate)
	{
		// Worked cases: one day inactive gives last+2 with category "2"; three days gives last+3,
		// which is today; five days gives last+6 with category "6".
		var daysInactive = (int)Math.Ceiling((nowDate - userLastActivityDate).TotalDays);
		DateOnly promptDate;
		string metricCategory;

		if (daysInactive <= 2)
		{
			promptDate = userLastActivityDate.AddDays(2);
			metricCategory = "2";
		}
		else if (daysInactive == 3)
		{
			promptDate = userLastActivityDate.AddDays(3);
			metricCategory = "3";
		}
		else if (daysInactive <= 6)
		{
			promptDate = userLastActivityDate.AddDays(6);
			metricCategory = "6";
		}
		else
		{
			// After day 6, prompts fall every 30 days from last+36. Seven days gives cycle 1/30,
			// roundCycle 0, last+36 and "30_1". Thirty-six days gives exactly 1, roundCycle 0,
			// last+36. Thirty-seven gives 31/30, roundCycle 1, last+66 and "30_2". Subtracting one
			// on whole cycles keeps the date on today rather than 30 days later.
			var cycle = (decimal)(daysInactive - 6) / 30;
			var roundCycle = cycle % 1 == 0 ? (int)cycle - 1 : (int)cycle;

			promptDate = userLastActivityDate.AddDays((roundCycle * 30) + 36);
			metricCategory = $"30_{roundCycle + 1}";
		}

		// notifications should not be sent on weekend
		var nextDayOfWeek = promptDate.ToDateTime().DayOfWeek;
		// Both weekend cases land on the following Monday; the metric category stays as computed.
		if (nextDayOfWeek == DayOfWeek.Saturday)
			promptDate = promptDate.AddDays(2);
		else if (nextDayOfWeek == DayOfWeek.Sunday)
			promptDate = promptDate.AddDays(1);

		return new InactivePrompt(promptDate, metricCategory);
	}

	public void Snooze(DateOnly snoozeUntil)
	{
		// This is a lifted comparison: with no current snooze the result is false and the event
		// applies. An equal date also applies the event again.
		if (_snoozedUntil > snoozeUntil)
			return;

		Apply(new UserEngagementPromptSnoozedV1(_engagementId, _userId, snoozeUntil));
	}

	public void When(UserEngagementPromptSnoozedV1 userEngagementPromptSnoozed)
	{
		_snoozedUntil = userEngagementPromptSnoozed.SnoozeUntil;
	}
}
