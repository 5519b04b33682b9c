/*
 * When a push conflict cannot be resolved, this turns synchronization off for the injected user
 * profile. It then hands the failed push result to the notifier and logs the outcome. Resolve
 * returns false whatever the arguments.
 */
using System;
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution
{
    public class DisableSynchronization : IResolvePushConflict
    {
        private readonly INotifyAboutDisabledSynchronization _notifier;
        private readonly IUserProfilesService _userProfilesService;
        private readonly UserProfile _userProfile;
        private readonly ILogger _logger;
 
        public DisableSynchronization(
            ICreatePushConflictResolverLogger loggerFactory,
            INotifyAboutDisabledSynchronization notifier,
            IUserProfilesService userProfilesService,
            UserProfile userProfile)
        {
            _logger = loggerFactory.Create();
            _notifier = notifier;
            _userProfilesService = userProfilesService;
            _userProfile = userProfile;
        }

        public bool Resolve(
            PhaseResult<IPushChangesData> pushLocalChangesResult,
            PhaseResult<StreamTypesRemoteChanges> fetchChangesResult,
            StateSynchronizationContext context)
        {
            // Synchronization is disabled before notifying, so a failure in the notifier below
            // cannot leave it enabled.
            _userProfilesService.DisableSynchronization(_userProfile);

            try
            {
                // Wait blocks on the asynchronous notification, and any failure it raises is
                // caught and only logged, so Resolve still completes.
                _notifier.Notify(_userProfile.UserId, pushLocalChangesResult).Wait();
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Error during notifying of disabled synchronization");
            }

            _logger.LogError("Synchronization disabled, because of unresolvable conflict");
            
            // False reports that the conflict stayed unresolved.
            return false;
        }
    }
}
