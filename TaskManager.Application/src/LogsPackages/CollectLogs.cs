/*
 * Collects logs into a package for the current user. The handler restores that user's profile
 * synchronization, then runs the logs collector with the package id, the package name and the user
 * id. Any exception from either step is logged with the package details and swallowed.
 */
using Microsoft.Extensions.Logging;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.LogsPackages
{
    public class CollectLogs : Command, ITransientCommand
    {
        public long PackageId { get; set; }
        public string PackageName { get; set; }

        public CollectLogs(long packageId, string packageName)
        {            
            PackageId = packageId;
            PackageName = packageName;
            // The value is fixed at construction, and the private setter keeps it true for every
            // instance built through this constructor.
            this.RemoveDuringReversal = true;
        }

        public bool RemoveDuringReversal { get; private set; }
    }

    public class CollectLogsHandler : IHandleCommand<CollectLogs>
    {        
        private readonly IHandleLogsCollection _logsCollector;
        private readonly ILogger _log;
        private readonly IUserProfilesService _userProfiles;
        private readonly UserProfile _userProfile;

        public CollectLogsHandler(IHandleLogsCollection logsCollector, ILoggerFactory factory, IUserProfilesService userProfiles, UserProfile userProfile)
        {            
            _logsCollector = logsCollector;            
            _userProfiles = userProfiles;
            _userProfile = userProfile;

            _log = factory.CreateLogger("CollectLogsHandler");
        }

        public void Handle(CollectLogs command)
        {
            try
            {                
                // This runs before collection, so if it throws, the collector is not invoked and
                // the error is only logged.
                _userProfiles.RestoreSynchronization(_userProfile.UserId);

                this._logsCollector.Execute(command.PackageId, command.PackageName, _userProfile.UserId);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error during logs collection, {PackageId}, {PackageName}", command.PackageId, command.PackageName);
            }
        }
    }
}
