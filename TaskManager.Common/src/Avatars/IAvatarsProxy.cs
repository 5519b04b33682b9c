namespace TaskManager.Common.Avatars;

/// <summary>
/// Gives avatar urls and files from wherever avatars are stored.
/// </summary>
public interface IAvatarsProxy
{
    string RewriteUrl(string path);

    Task<Stream?> Get(string avatarFileName);
}
