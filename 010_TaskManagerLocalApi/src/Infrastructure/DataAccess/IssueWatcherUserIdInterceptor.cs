using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

/// <summary>
/// Queries read IssueWatchersView.UserId, which no column holds, as the WatcherUserId column it
/// returns.
/// </summary>
internal class IssueWatcherUserIdInterceptor : ExpressionVisitor, IQueryExpressionInterceptor
{
    public static readonly IssueWatcherUserIdInterceptor Instance = new();

    private static readonly PropertyInfo UserId = typeof(IssueWatchersView).GetProperty(nameof(IssueWatchersView.UserId))!;

    public Expression QueryCompilationStarting(Expression queryExpression, QueryExpressionEventData eventData)
        => Visit(queryExpression);

    protected override Expression VisitMember(MemberExpression node)
        => node.Member == UserId
            ? Expression.Property(Visit(node.Expression)!, nameof(IssueWatchersView.WatcherUserId))
            : base.VisitMember(node);
}
