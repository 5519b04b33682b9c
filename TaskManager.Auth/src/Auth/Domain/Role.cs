/*
 * Role has no members; ApiKey records a key, a name and an owning account id, set by its
 * constructor and writable only by subclasses.
 */
namespace TaskManager.Auth.Domain
{
    public class Role
    {
    }

    public class ApiKey
    {
        public string Key { get; protected set; }
        public string Name { get; protected set; }
        public long AccountId { get; protected set; }

        public ApiKey(string key, string name, long accountId)
        {
            Key = key;
            Name = name;
            AccountId = accountId;
        }
    }
}
