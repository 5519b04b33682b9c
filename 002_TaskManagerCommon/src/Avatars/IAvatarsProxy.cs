using System.IO;
using System.Threading.Tasks;

namespace TaskManager.Common.Avatars
{
    /// <summary>
    /// Serves avatars through the local API: rewrites their paths and opens their files.
    /// </summary>
    public interface IAvatarsProxy
    {
        string RewriteUrl(string path);
        Task<Stream?> Get(string avatarFileName);
    }
}
