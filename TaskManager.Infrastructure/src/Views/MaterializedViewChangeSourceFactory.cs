/*
 * Creates change sources for materialized views. It either runs a single event through a fresh
 * builder, or returns one shared instance that always reports an external change. The public
 * constructor supplies builders with DeviceId.Unknown, and the protected constructor lets
 * subclasses provide their own builder factory.
 */
using System;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Views
{
    public class MaterializedViewChangeSourceFactory : ICreateMaterializedViewChangeSource
    {
        private readonly UserProfile _profile;
        private readonly Func<UserProfile, IBuildEventBasedChangeSource> _changeSourceBuilderFactory;

        public MaterializedViewChangeSourceFactory(UserProfile profile) : this(profile, userProfile => new EventBasedChangeSourceBuilder(userProfile, DeviceId.Unknown))
        {
            _profile = profile;
        }

        protected MaterializedViewChangeSourceFactory(UserProfile profile, Func<UserProfile, IBuildEventBasedChangeSource> changeSourceBuilderFactory)
        {
            _profile = profile;
            _changeSourceBuilderFactory = changeSourceBuilderFactory;
        }

        public IBuildEventBasedChangeSource CreateEventBasedChangeSourceBuilder() => _changeSourceBuilderFactory.Invoke(_profile);

        public IMaterializedViewChangeSource CreateEventBasedChangeSource(IEvent @event)
        {
            // A new builder is made on each call, so the external flag from earlier events never
            // carries over.
            var builder = CreateEventBasedChangeSourceBuilder();
            builder.Append(@event);
            return builder.ChangeSource;
        }

        public IMaterializedViewChangeSource CreateExternalChangeSource() => ExternalSource;

        /// <summary>
        /// One static instance is shared by every factory, and CreateExternalChangeSource returns
        /// it each time.
        /// </summary>
        public static readonly IMaterializedViewChangeSource ExternalSource = new ExternalChangeSource();
        
        private class ExternalChangeSource : IMaterializedViewChangeSource
        {
            public bool IsExternalChange => true;
            /// <summary>
            /// A new DeviceId with the same fixed string is constructed on every read.
            /// </summary>
            public DeviceId DeviceId => new DeviceId("MaterializedViewChangeSource:External");
        }

    }
}
