using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

/// <summary>
/// Queries read view members that no column holds from the columns they are made of:
/// IssueWatchersView.UserId as the WatcherUserId column, and IssueDetailsView.IssueState as
/// Deleted when IsDeleted is set and State otherwise.
/// </summary>
internal class ComputedViewMembersInterceptor : ExpressionVisitor, IQueryExpressionInterceptor
{
    public static readonly ComputedViewMembersInterceptor Instance = new();

    private static readonly PropertyInfo UserId = typeof(IssueWatchersView).GetProperty(nameof(IssueWatchersView.UserId))!;
    private static readonly PropertyInfo IssueStateProperty = typeof(IssueDetailsView).GetProperty(nameof(IssueDetailsView.IssueState))!;

    public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData)
        => Visit(queryExpression);

    protected override Expression VisitMember(MemberExpression node)
    {
        if (node.Member == UserId)
        {
            return Expression.Property(Visit(node.Expression)!, nameof(IssueWatchersView.WatcherUserId));
        }

        if (node.Member == IssueStateProperty)
        {
            var issue = Visit(node.Expression)!;
            return Expression.Condition(
                Expression.Property(issue, nameof(IssueDetailsView.IsDeleted)),
                Expression.Constant(IssueState.Deleted),
                Expression.Property(issue, nameof(IssueDetailsView.State)));
        }

        return base.VisitMember(node);
    }
}
