/*
 * Creates an issue assistant by resolving IAssistWithIssue from the Autofac scope. The issue and
 * user ids are passed as typed parameters and the language as a named parameter. Resolution is
 * synchronous, so the result is wrapped in an already-completed task.
 */
using Autofac;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public class IssueAssistantsFactory : ICreateIssueAssistant
{
    private readonly Autofac.ILifetimeScope _scope;

    public IssueAssistantsFactory(Autofac.ILifetimeScope scope)
    {
        _scope = scope;
    }

    public Task<IAssistWithIssue> CreateAsync(Id<Issue> issueId, Id<User> userId, string? language)
    {
        var assistant = _scope.Resolve<IAssistWithIssue>(
            Autofac.TypedParameter.From(issueId),
            Autofac.TypedParameter.From(userId),
            new Autofac.NamedParameter("language", language)
        );
        
        return Task.FromResult(assistant);
    }
}
