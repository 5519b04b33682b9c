/*
 * Collects the arguments for the internal Collaborator constructor through chained setters,
 * starting from WithId, and passes them on in Build. Build checks only the user id and the avatar;
 * every other value goes through as set, or as its default when unset.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;

namespace TaskManager.Domain.Collaborators;

public class CollaboratorBuilder
{
    private readonly Id<Collaborator> _collaboratorId;
    /// <summary>
    /// Nullable so that Build can tell whether ForUser was called.
    /// </summary>
    private Id<User>? _userId;
    private bool _isVirtual;
    private bool _isVerified = false;
    private string _originalDisplayName;
    private ICollaboratorDisplayName? _collaboratorDisplayName;
    private string? _emailAddress;
    private string? _avatarPath;
    private AvatarVariant? _avatarVariant;
    private Id<User> _editorUserId;
    private Id<User>? _creatorUserId;

    private CollaboratorBuilder(Id<Collaborator> collaboratorId)
    {
        _collaboratorId = collaboratorId;
    }

    public static CollaboratorBuilder WithId(Id<Collaborator> collaboratorId)
    {
        return new CollaboratorBuilder(collaboratorId);
    }

    public CollaboratorBuilder ForUser(Id<User> userId)
    {
        _userId = userId;
        
        return this;
    }

    public CollaboratorBuilder AsVirtual(bool isVirtual = true)
    {
        _isVirtual = isVirtual;
        return this;
    }

    public CollaboratorBuilder AsVerified(bool isVerified)
    {
        _isVerified = isVerified;
        return this;
    }

    public CollaboratorBuilder WithDisplayName(string originalDisplayName, ICollaboratorDisplayName collaboratorDisplayName)
    {
        _originalDisplayName = originalDisplayName;
        _collaboratorDisplayName = collaboratorDisplayName;
        return this;
    }
    public CollaboratorBuilder WithEmail(string emailAddress)
    {
        _emailAddress = emailAddress;
        return this;
    }

    /// <summary>
    /// The two private setters are reachable only through here, so the path and the variant are set
    /// together.
    /// </summary>
    public CollaboratorBuilder WithAvatar(string? avatarPath, AvatarVariant avatarVariant)
    {
        WithAvatarPath(avatarPath);
        WithAvatarVariant(avatarVariant);

        _avatarVariant = avatarVariant;

        return this;
    }

    private CollaboratorBuilder WithAvatarPath(string? avatarPath)
    {
        _avatarPath = avatarPath;
        return this;
    }

    private CollaboratorBuilder WithAvatarVariant(AvatarVariant avatarVariant)
    {
        _avatarVariant = avatarVariant;
        return this;
    }

    public CollaboratorBuilder WithEditor(Id<User> userId)
    {
        _editorUserId = userId;
        return this;
    }

    /// <summary>
    /// Optional; only when it is set does the new collaborator record CollaboratorAddedV1.
    /// </summary>
    public CollaboratorBuilder WithCreator(Id<User> userId)
    {
        _creatorUserId = userId;
        return this;
    }

    public Collaborator Build()
    {
        if (!_userId.HasValue)
        {
            throw new InvalidOperationException("UserId is required");
        }

        // This throws only when both are unset: a builder given just WithId and ForUser fails
        // here, while any call to WithAvatar, even with a null path, passes.
        if (_avatarVariant == null && _avatarPath == null)
        {
            throw new InvalidOperationException("AvatarVariant is required");
        }

        // An unset display name, email or editor is passed on as null or the default Id; the
        // null-forgiving operators only silence compile-time warnings.
        return new Collaborator(_collaboratorId, _userId.Value, _isVirtual, _isVerified,
                                _originalDisplayName,
                                _collaboratorDisplayName!,
                                _emailAddress, _avatarPath, _avatarVariant!, _editorUserId, _creatorUserId);
    }
}
