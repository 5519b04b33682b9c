/*
 * Keeps one CommentReactionsView row per issue, comment, user and reaction type, built from
 * comment reaction events. Adding a reaction creates the row and removing one deletes it, and both
 * find it by the same composite id from CommentReactionsViewById, so reverting an addition deletes
 * exactly that row. Archiving an issue recreates rows for every reaction carried in the archived
 * issue's comments. Reverting that archive deletes every row for the issue through
 * CommentReactionsByIssueId.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Reactions;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.IssueComments.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class CommentReactionObserver : UserDomainEventsObserver<CommentReactionObserver>
{
	private readonly MaterializedViewProjectionWriter<CommentReactionsView> _writer;

	public CommentReactionObserver(UserProfile userProfile, MaterializedViewProjectionWriter<CommentReactionsView> writer)
		: base(userProfile)
	{
		_writer = writer;
	}

	public void When(CommentReactionAddedV1 commentReactionAdded)
	{
		// The lambda rebuilds the id from the event with the same BuildViewId the specification
		// uses, so the stored ViewId is the key later Remove calls look up.
		_writer.Initialize(
			new CommentReactionsViewById(commentReactionAdded.IssueId, commentReactionAdded.CommentId,
				commentReactionAdded.UserId, commentReactionAdded.ReactionType), (view, e) =>
			{
				var viewId = CommentReactionsViewById.BuildViewId(e.IssueId, e.CommentId, e.UserId, e.ReactionType);

				view.ViewId = viewId.Value;
				view.UserId = e.UserId.Value;
				view.IssueId = e.IssueId.Value;
				view.CommentId = e.CommentId.Value;
				view.ReactionType = e.ReactionType.ToString();
			}, commentReactionAdded);
	}

	public void Revert(CommentReactionAddedV1 commentReactionAdded)
	{
		_writer.Remove(new CommentReactionsViewById(commentReactionAdded.IssueId, commentReactionAdded.CommentId,
			commentReactionAdded.UserId, commentReactionAdded.ReactionType), commentReactionAdded);
	}

	public void When(CommentReactionRemovedV1 commentReactionRemoved)
	{
		_writer.Remove(new CommentReactionsViewById(commentReactionRemoved.IssueId, commentReactionRemoved.CommentId,
			commentReactionRemoved.UserId, commentReactionRemoved.ReactionType), commentReactionRemoved);
	}

	/// <summary>
	/// The reactions come from the archived event's own comment snapshot; a null comment list, or a
	/// comment with null Reactions, is skipped.
	/// </summary>
	public void When(IssueArchivedV5 issueArchived)
	{
		if (issueArchived.Comments == null)
		{
			return;
		}

		foreach (var comment in issueArchived.Comments)
		{
			if (comment.Reactions == null)
			{
				continue;
			}

			foreach (var reaction in comment.Reactions)
			{
				// The event, comment and reaction go in as trailing arguments, and the lambda
				// reads them from its own parameters.
				_writer.Initialize(
					new CommentReactionsViewById(issueArchived.Id, comment.Id, reaction.UserId, reaction.Reaction),
					(view, e, comment, reaction) =>
					{
						var viewId = CommentReactionsViewById.BuildViewId(e.Id, comment.Id, reaction.UserId,
							reaction.Reaction);

						view.ViewId = viewId.Value;
						view.UserId = reaction.UserId.Value;
						view.IssueId = e.Id.Value;
						view.CommentId = comment.Id.Value;
						view.ReactionType = reaction.Reaction.ToString();
					}, issueArchived, comment, reaction);
			}
		}
	}

	public void Revert(IssueArchivedV5 issueArchived)
	{
		// Matches on IssueId alone, so every reaction row of the issue goes, whichever comment or
		// user it belongs to.
		_writer.RemoveAll(new CommentReactionsByIssueId(issueArchived.Id), issueArchived);
	}

	private class CommentReactionsViewById : IViewByIdSpecification<CommentReactionsView>
	{
		private readonly ViewId _viewId;

		public CommentReactionsViewById(Id<Issue> issueId, Id<Comment> commentId, Id<Domain.Users.User> userId, ReactionType reactionType)
		{
			_viewId = BuildViewId(issueId, commentId, userId, reactionType);
		}

		/// <summary>
		/// Joins the four parts with ";"; issue "i1", comment "c1", user "u1" and a reaction type
		/// whose ToString is "Like" give "i1;c1;u1;Like".
		/// </summary>
		public static ViewId BuildViewId(Id<Issue> issueId, Id<Comment> commentId, Id<Domain.Users.User> userId,
			ReactionType reactionType)
		{
			const string separator = ";";
			string[] viewIdParts = [issueId.Value, commentId.Value, userId.Value, reactionType.ToString()];
			return new ViewId(string.Join(separator, viewIdParts));
		}

		public Expression<Func<CommentReactionsView, bool>> Expression => view => view.ViewId == _viewId.Value;
		public ViewId ViewId => _viewId;
	}

	/// <summary>
	/// Selects all reaction rows of one issue, as an Expression for queries and as a Filter
	/// delegate; both compare IssueId.
	/// </summary>
	private class CommentReactionsByIssueId : IViewSpecification<CommentReactionsView>
	{
		private readonly Id<Issue> _issueId;

		public CommentReactionsByIssueId(Id<Issue> issueId)
		{
			_issueId = issueId;
		}

		public Expression<Func<CommentReactionsView, bool>> Expression => view => view.IssueId == _issueId.Value;
		public Func<CommentReactionsView, bool> Filter => view => view.IssueId == _issueId.Value;
	}
}
