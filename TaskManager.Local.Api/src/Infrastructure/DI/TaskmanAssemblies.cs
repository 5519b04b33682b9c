/*
 * Holds one Assembly reference per project of the application, each taken from the Assembly
 * property of a type declared in that project, so other code can name an assembly without
 * repeating the type lookup.
 */
using System.Reflection;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class TaskmanAssemblies
{
    public static readonly Assembly Domain = typeof(Domain.Issues.Issue).Assembly;
    public static readonly Assembly ApiHost = typeof(Program).Assembly;
    public static readonly Assembly ClientApi = typeof(Client.Api.Migration.IMigrateSchema).Assembly;
    public static readonly Assembly ReadModel = typeof(ReadModel.Issues.Contract.IssueData).Assembly;
    public static readonly Assembly Application = typeof(Application.Issues.CreateIssueV2).Assembly;
    public static readonly Assembly Infrastructure = typeof(TaskManager.Infrastructure.Repositories.IssuesRepository).Assembly;
}
