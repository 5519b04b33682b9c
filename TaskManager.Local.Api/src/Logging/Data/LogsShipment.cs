/*
 * Describes one queued log package: the user it belongs to and the path of its file, with the
 * file's base name worked out on demand.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Local.Api.Logging.Data;

public class LogsShipment
{
    private string _packageName;
    
    public long Id { get; protected set; }
    public Id<User> UserId { get; protected set; }
    public string PackagePath { get; protected set; }
    /// <summary>
    /// Computed once and cached. For example, a PackagePath ending in logs-42.zip yields logs-42.
    /// </summary>
    public string PackageName
    {
        get
        {
            if (_packageName == null)
            {
                _packageName = Path.GetFileNameWithoutExtension(PackagePath);
            }
            return _packageName;
        }
    }

    public LogsShipment(long id, Id<User> userId, string packagePath)
    {
        Id = id;
        UserId = userId;
        PackagePath = packagePath;
    }
}
