/*
 * Value type that names a lock by its string id. Two locks are equal when their ids match under
 * ordinary string equality.
 */
namespace TaskManager.Domain.Projects
{
    public struct ProjectIssueLock : IEquatable<ProjectIssueLock>
    {
        public ProjectIssueLock(string lockId)
        {
            LockId = lockId;
        }

        public string LockId { get; private set; }

        public bool Equals(ProjectIssueLock other)
        {
            return LockId == other.LockId;
        }

        public override bool Equals(object? obj)
        {
            return obj is ProjectIssueLock other && Equals(other);
        }

        /// <summary>
        /// A default struct has a null LockId, which hashes to 0 and equals any other lock whose id
        /// is also null.
        /// </summary>
        public override int GetHashCode()
        {
            return LockId is not null? LockId.GetHashCode(): 0;
        }

        public static bool operator ==(ProjectIssueLock left, ProjectIssueLock right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ProjectIssueLock left, ProjectIssueLock right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// For example, a lock with id "a" prints as ProjectIssueLock=[a].
        /// </summary>
        public override string ToString()
        {
            return "ProjectIssueLock=[" + LockId + "]";
        }
    }
}
