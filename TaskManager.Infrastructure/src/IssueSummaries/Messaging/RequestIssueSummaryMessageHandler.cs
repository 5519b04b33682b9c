/*
 * Handles a request to summarize an issue inside a background scope of the requesting user's
 * container. It passes the message input and the issue's current fields to the summary recognizer.
 * It then records the outcome by dispatching one command keyed by the message's SummaryId.
 * Recognized text is stored, a not-recognized result marks the summary as not available, and a
 * recognition error marks it as a processing error.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.IssueSummaries;
using TaskManager.Common.Messaging;
using TaskManager.Domain.IssueSummaries;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Messaging;
using TaskManager.Infrastructure.Recognition.Issues.Summary;

namespace TaskManager.Infrastructure.IssueSummaries.Messaging;

public class RequestIssueSummaryMessageHandler : UserScopedMessageHandler<RequestIssueSummaryMessage>
{
	public RequestIssueSummaryMessageHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory) : base(rootScope, profiles, loggerFactory) { }

	protected override void Process(UserProfile userProfile, RequestIssueSummaryMessage message)
	{
		// Blocks the message-processing thread until the async work finishes, so any exception
		// from it surfaces wrapped in an AggregateException.
		ProcessAsync(userProfile, message).Wait();
	}

	private async Task ProcessAsync(UserProfile userProfile, RequestIssueSummaryMessage message)
	{
		using ILifetimeScope scope = GetUserScope(userProfile).BeginBackgroundServiceScope();

		IDispatchCommand commands = scope.Resolve<IDispatchCommand>();

		// Map copies the five issue fields from the message's parameter type into the recognizer's
		// own parameter type before the call.
		SummaryRecognitionResult result = await scope.Resolve<IRecognizeIssueSummary>().RecognizeSummary(message.Input, Map(message.IssueParameters));

		switch (result.Status)
		{
			case SummaryRecognitionResult.SummaryRecognitionStatus.NotRecognized:

				await commands.SendAsync(new SetIssueSummaryNotAvailable
				{
					SummaryId = message.SummaryId
				});

				break;
			case SummaryRecognitionResult.SummaryRecognitionStatus.Recognized:

				await commands.SendAsync(new SetIssueSummaryText
				{
					SummaryId = message.SummaryId,
					Text = result.Summary.Text
				});

				break;
			case SummaryRecognitionResult.SummaryRecognitionStatus.RecognitionError:

				await commands.SendAsync(new SetIssueSummaryProcessingError
				{
					SummaryId = message.SummaryId,
				});

				break;
			default:
				// Any status outside the three handled ones ends processing with an exception, and
				// no command is sent for the summary.
				throw new ArgumentOutOfRangeException();
		}
	}

	private IRecognizeIssueSummary.ExistingIssueParameters Map(RequestIssueSummaryMessage.ExistingIssueParameters parameters)
	{
		return new IRecognizeIssueSummary.ExistingIssueParameters
		{
			Title = parameters.Title,
			AssigneeName = parameters.AssigneeName,
			ProjectName = parameters.ProjectName,
			DueDate = parameters.DueDate,
			Reminder = parameters.Reminder
		};
	}
}
