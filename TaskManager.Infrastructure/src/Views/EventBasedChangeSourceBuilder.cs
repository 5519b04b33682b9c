/*
 * Collects events and records whether any of them came from outside the current user's own direct
 * action. It then lazily builds a change source that carries that flag and a device id. Each
 * Append discards the cached change source, so the next read of ChangeSource rebuilds it. Within
 * this class the external flag is only ever set to true.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Views
{
    public class EventBasedChangeSourceBuilder : IBuildEventBasedChangeSource
    {
        private readonly UserProfile _userProfile;
        private IMaterializedViewChangeSource? _changeSource;

        protected bool HasExternalEvent { get; set; }
        protected DeviceId DeviceId { get; set; }

        public EventBasedChangeSourceBuilder(UserProfile userProfile, DeviceId deviceId)
        {
            _userProfile = userProfile;
            DeviceId = deviceId;
        }

        public void Append(IEvent @event)
        {
            _changeSource = null;

            if (IsExternalEvent(@event, _userProfile))
                HasExternalEvent = true;

        }

        /// <summary>
        /// This method does not clear the cached change source. The forced flag therefore reaches
        /// ChangeSource only if it is set before ChangeSource is first read, or before a later
        /// Append.
        /// </summary>
        public void EnforceExternalChange() => HasExternalEvent = true;

        protected virtual IMaterializedViewChangeSource Build() => new EventsBasedChangeSource(HasExternalEvent, DeviceId);

        public IMaterializedViewChangeSource ChangeSource => _changeSource ??= Build();

        /// <summary>
        /// An event counts as local only when all four conditions hold: the command attempt id is
        /// default, the creator is this user, the client name is the same, and the source is
        /// "user". If any one of them differs, the event is external.
        /// </summary>
        private static bool IsExternalEvent(IEvent @event, UserProfile userProfile)
        {
            return @event.CorrelationId.CommandAttemptId != default
                || @event.CorrelationId.CreatorUserId != userProfile.UserId.Value
                || @event.CorrelationId.ClientName != userProfile.ClientName
                || @event.CorrelationId.CommandSourceId != "user";
        }

        protected class EventsBasedChangeSource : IMaterializedViewChangeSource
        {
            public EventsBasedChangeSource(bool isExternalChange, DeviceId deviceId)
            {
                IsExternalChange = isExternalChange;
                DeviceId = deviceId;
            }

            public bool IsExternalChange { get; }
            public bool HasServiceChange { get; }
            public DeviceId DeviceId { get; }
        }

    }
}
