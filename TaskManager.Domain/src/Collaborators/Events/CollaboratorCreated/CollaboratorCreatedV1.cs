/*
 * Seven successive versions of the collaborator-created event, each a plain property bag on
 * DomainEvent. The shape changes step by step: V2 adds an avatar background colour and a verified
 * flag, and V3 adds the original display name. V4 drops short name, display name and alias, V5
 * adds the IInitializeStream interface, and V6 swaps the background colour for an AvatarVariant.
 * V1 to V6 have only a protected parameterless constructor, so their values can be filled only by
 * derived types or by reflection. V7 is the one type with public constructors.
 */
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorCreated
{
    /// <summary>
    /// First shape: names, alias, user id, virtual flag, email and avatar path, with no verified
    /// flag.
    /// </summary>
    public class CollaboratorCreatedV1 : DomainEvent
    {
        protected CollaboratorCreatedV1()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string ShortName { get; protected set; }
        public string DisplayName { get; protected set; }
        public string Alias { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
    }

    /// <summary>
    /// Adds AvatarBackgroundColor and IsVerified to the V1 values.
    /// </summary>
    public class CollaboratorCreatedV2 : DomainEvent
    {
        protected CollaboratorCreatedV2()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string ShortName { get; protected set; }
        public string DisplayName { get; protected set; }
        public string Alias { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        public string AvatarBackgroundColor { get; protected set; }
        public bool IsVerified { get; protected set; }
    }

    /// <summary>
    /// Keeps every V2 value and adds OriginalDisplayName alongside ShortName, DisplayName and
    /// Alias.
    /// </summary>
    public class CollaboratorCreatedV3 : DomainEvent
    {
        protected CollaboratorCreatedV3()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string ShortName { get; protected set; }
        public string DisplayName { get; protected set; }
        public string OriginalDisplayName { get; protected set; }
        public string Alias { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        public string AvatarBackgroundColor { get; protected set; }
        public bool IsVerified { get; protected set; }
    }

    /// <summary>
    /// Keeps only OriginalDisplayName of the name values; ShortName, DisplayName and Alias are
    /// gone.
    /// </summary>
    public class CollaboratorCreatedV4 : DomainEvent
    {
        protected CollaboratorCreatedV4()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string OriginalDisplayName { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        public string AvatarBackgroundColor { get; protected set; }
        public bool IsVerified { get; protected set; }
    }

    /// <summary>
    /// Has the same properties as V4; the only difference is that it implements IInitializeStream,
    /// which V1 to V4 do not.
    /// </summary>
    public class CollaboratorCreatedV5 : DomainEvent, IInitializeStream
    {
        protected CollaboratorCreatedV5()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string OriginalDisplayName { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        public string AvatarBackgroundColor { get; protected set; }
        public bool IsVerified { get; protected set; }
    }

    /// <summary>
    /// Replaces AvatarBackgroundColor with AvatarVariant; the whole class is marked obsolete in
    /// favour of V7, which has the same properties.
    /// </summary>
    [System.Obsolete("Use CollaboratorCreatedV7 instead")]
    public class CollaboratorCreatedV6 : DomainEvent, IInitializeStream
    {
        protected CollaboratorCreatedV6()
        {
        }

        public Id<Collaborator> Id { get; protected set; }
        public string OriginalDisplayName { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        /// <summary>
        /// From this version on, AvatarVariant takes the place of the AvatarBackgroundColor string
        /// used by V2 to V5.
        /// </summary>
        public AvatarVariant AvatarVariant { get; protected set; }
        public bool IsVerified { get; protected set; }
    }

    public class CollaboratorCreatedV7 : DomainEvent, IInitializeStream
    {
        protected CollaboratorCreatedV7()
        {
        }

        /// <summary>
        /// Stores each value as given; isVerifiedUser goes into IsVerified, the only property whose
        /// name differs from its parameter.
        /// </summary>
        public CollaboratorCreatedV7(
            Id<Collaborator> id,
            Id<User> userId,
            bool isVirtualUser,
            bool isVerifiedUser,
            string originalDisplayName,
            string emailAddress,
            string avatarPath,
            AvatarVariant avatarVariant)
        {
            this.Id = id;
            this.UserId = userId;
            this.IsVirtualUser = isVirtualUser;
            this.OriginalDisplayName = originalDisplayName;
            this.EmailAddress = emailAddress;
            this.AvatarPath = avatarPath;
            this.AvatarVariant = avatarVariant;
            this.IsVerified = isVerifiedUser;
        }

        /// <summary>
        /// Its fourth parameter is named isConfirmed but is passed in the same position, so it too
        /// becomes IsVerified; after the plain constructor runs, the shared DomainEvent properties
        /// are copied from sourceEvent.
        /// </summary>
        public CollaboratorCreatedV7(
            Id<Collaborator> id,
            Id<User> userId,
            bool isVirtualUser,
            bool isConfirmed,
            string originalDisplayName,
            string emailAddress,
            string avatarPath,
            AvatarVariant avatarVariant,
            IDomainEvent sourceEvent) : this(id, userId, isVirtualUser, isConfirmed, originalDisplayName, emailAddress,
            avatarPath, avatarVariant)
        {
            this.CloneCommonProperties(sourceEvent);
        }

        /// <summary>
        /// The property set matches V6 name for name, so each V6 value has a direct counterpart
        /// here.
        /// </summary>
        public Id<Collaborator> Id { get; protected set; }
        public string OriginalDisplayName { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public bool IsVirtualUser { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string AvatarPath { get; protected set; }
        public AvatarVariant AvatarVariant { get; protected set; }
        public bool IsVerified { get; protected set; }
    }
}
