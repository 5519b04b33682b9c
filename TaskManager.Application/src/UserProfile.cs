/*
 * Holds one user's session settings: identity, storage base path, database connection string,
 * token credentials and a few lifecycle flags. The public constructor fills identity and
 * credentials and fixes the starting flag values. The protected parameterless constructor leaves
 * everything at its defaults and serves NullUserProfile. Setters are protected, so outside code
 * changes state only through SetAuth and the one-way flag methods.
 */
using TaskManager.Application.Attachments;
using TaskManager.Domain.Users;
using TaskManager.Common;


namespace TaskManager.Application
{
    public class CommandOptimisticConcurrencyException : Exception
    {
        public CommandOptimisticConcurrencyException(string message) : base(message)
        {
        }
    }

    public class NullUserProfile : UserProfile
    {
        /// <summary>
        /// Runs the empty base constructor, so every property except UserId keeps its default: null
        /// strings, false flags, zero numbers and DateTime.MinValue, which also makes
        /// HasCredentials false.
        /// </summary>
        public NullUserProfile() : base()
        {
            this.UserId = Id<User>.Unknown;
        }

        /// <summary>
        /// One shared instance is created at type initialization, so every caller reading Instance
        /// gets the same object.
        /// </summary>
        public static NullUserProfile Instance { get; } = new NullUserProfile();
    }

    public class UserProfile
    {
        public UserProfile(
            Id<User> userId, 
            string displayName, 
            string basePath, 
            string connectionString, 
            string accessToken, 
            string refreshToken, 
            string tokenType,
            DateTime expiresAt
        )
        {
            this.UserId = userId;
            this.BasePath = basePath;
            this.ConnectionString = connectionString;
            this.DisplayName = displayName;
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            this.TokenType = tokenType;
            this.ExpiresAt = expiresAt;
            // A new profile starts with HasSchemaUpgraded false, synchronization on and no view
            // rebuild; IsInitialized stays false until MarkAsInitialized is called.
            this.HasSchemaUpgraded = false;
            this.HasSynchronizationEnabled = true;
            this.RebuildViews = false;
        }

        protected UserProfile()
        {
        }

        public string BasePath { get; protected set; }
        public string ConnectionString { get; protected set; }
        public Id<User> UserId { get; protected set; }
        public string DisplayName { get; protected set; }
        public string AccessToken { get; protected set; }
        public string RefreshToken { get;  protected set; }
        public string TokenType { get;  protected set; }
        public DateTime ExpiresAt { get;  protected set; }
        public bool IsInitialized { get; protected set; }
        public bool HasSchemaUpgraded { get; protected set; }
        /// <summary>
        /// Only the access token counts: null, empty or whitespace-only means no credentials,
        /// whatever RefreshToken holds.
        /// </summary>
        public bool HasCredentials => !string.IsNullOrWhiteSpace(this.AccessToken);
        public int GeneratorId { get;  protected set; }
        public int HasPassword { get; protected set; }
        public string ClientName { get; protected set; }
        public bool HasSynchronizationEnabled { get; protected set; }
        public bool RebuildViews { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public string InstanceId { get; protected set; }
        
        public IAttachmentsStore GetAttachmentsStore()
        {
            // Returns a new store on each call; for example, BasePath "/data/u1" gives the root
            // "/data/u1/attachments" on Unix. Path.Combine throws ArgumentNullException when
            // BasePath is null, as it is on NullUserProfile.
            return new FileSystemAttachmentsStore(Path.Combine(BasePath, "attachments"));
        }

        /// <summary>
        /// Replaces all four token values together and leaves the flags untouched.
        /// </summary>
        public void SetAuth(string tokenType, string accessToken, string refreshToken, DateTime expiresAt)
        {
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            this.TokenType = tokenType;
            this.ExpiresAt = expiresAt;
        }

        public void MarkAsInitialized()
        {
            this.IsInitialized = true;
        }

        public void MarkAsUpgraded()
        {
            this.HasSchemaUpgraded = true;
        }

        public void ResetRebuildViews()
        {
            this.RebuildViews = false;
        }

        public void DisableSynchronization()
        {
            this.HasSynchronizationEnabled = false;
        }
    }

}
