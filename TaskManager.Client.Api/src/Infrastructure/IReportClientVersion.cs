/*
 * Reports the platform and app versions of a user's client. A default interface method adds an
 * overload without a token, which forwards CancellationToken.None to the main method, so
 * implementers need to write only the cancellable version.
 */
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Mvc.ClientInfo;

namespace TaskManager.Client.Api.Infrastructure
{
    public interface IReportClientVersion
    {
        Task ReportClientVersion(Id<User> userId, string platform, ClientAppVersions versions, CancellationToken cancellationToken);

        /// <summary>
        /// The same with no cancellation.
        /// </summary>
        Task ReportClientVersion(Id<User> userId, string platform, ClientAppVersions versions)
            => ReportClientVersion(userId, platform, versions, CancellationToken.None);
    }
}
