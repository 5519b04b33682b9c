/*
 * Reports that a user installed the issues-list widget on a platform, with the installation date
 * and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Infrastructure
{
    public interface IReportIssuesListWidgetInstallation
    {
        Task Report(Id<User> userId, string platform, DateTime installationDate, CancellationToken cancellationToken);
    }
}
