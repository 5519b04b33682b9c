/*
 * Holds an account's identity, email, password hash and external provider links, and replaces
 * random GUID stamps whenever credentials change. Setting Email also sets UserName, clears email
 * confirmation and issues a new SecurityStamp, while SetPassword replaces both PasswordStamp and
 * SecurityStamp. Email gets confirmed through ConfirmEmail, which needs a non-null manager and the
 * current address, or through ConnectWithExternalProvider when the provider reports the same
 * address. The public constructor also marks the account activated at creation.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Auth.Domain
{
    using System;
    using System.Linq;
    using TaskManager.Common;

    public class Account
    {
        List<ExternalAccountId> _externalAccountIds;
        string _email;

        public long Id { get; protected set; }
        public string UserName { get; protected set; }

        public string Email
        {
            get { return _email; }
            set
            {
                // UserName is kept equal to the new email, and a changed email voids the old
                // confirmation and rotates SecurityStamp.
                UserName = value;
                _email = value;
                this.HasEmailConfirmed = false;

                this.RefreshSecurityToken();
            }
        }

        public string PasswordHash { get; protected set; }

        public string PasswordStamp { get; protected set; }

        public string SecurityStamp { get; protected set; }

        public bool HasEmailConfirmed { get; protected set; }

        public DateTime CreatedDate { get; protected set; }

        public DateTime? ActivationDate { get; protected set; }

        public bool IsActivated
        {
            get { return this.ActivationDate != null; }
        }

        /// <summary>
        /// The setter copies the incoming collection into a new list, so later changes to the
        /// caller's collection are not seen here.
        /// </summary>
        public IReadOnlyCollection<ExternalAccountId> ExternalAccountIds
        {
            get
            {
                return this._externalAccountIds; 
            }
            set
            {
                this._externalAccountIds = new List<ExternalAccountId>(value);
            }
        }

        public bool DeletePending { get; protected set; }

        protected Account()
        {
            this._externalAccountIds = new List<ExternalAccountId>();
            this.CreatedDate = ApplicationTime.UtcNow;

            this.RefreshSecurityToken();
        }

        /// <summary>
        /// Throws ArgumentRequired for a null or empty email; the Email setter already set UserName
        /// and a stamp, and SecurityStamp is rotated once more after ActivationDate.
        /// </summary>
        public Account(long id, string email)
            : this()
        {
            Assert.False<ArgumentRequired>(string.IsNullOrEmpty(email), "email");

            this.Id = id;
            this.Email = email;
            this.UserName = email;
            this.ActivationDate = ApplicationTime.UtcNow;

            this.RefreshSecurityToken();
        }

        public void SetPassword(string newPasswordHash)
        {
            Assert.False<ArgumentRequired>(string.IsNullOrEmpty(newPasswordHash), "newPasswordHash");

            this.PasswordHash = newPasswordHash;
            this.RefreshPasswordSecurityToken();
            this.RefreshSecurityToken();
        }

        public void ConfirmEmail(ICanConfirmAccountEmail accountManager, string email)
        {
            Assert.ArgumentNotNull<AccountManagerRequired>(accountManager);
            Assert.True<InvalidOperation>(this.Email.Equals(email, StringComparison.OrdinalIgnoreCase), "Account email has changed, cannot confirm");

            this.HasEmailConfirmed = true;
        }

        private void RefreshSecurityToken()
        {
            this.SecurityStamp = Guid.NewGuid().ToString();
        }

        private void RefreshPasswordSecurityToken()
        {
            this.PasswordStamp = Guid.NewGuid().ToString();
        }

        public void ConnectWithExternalProvider(string providerName, string externalId, string externalEmail)
        {
            // Linking the same provider and external id twice is a no-op, so no duplicate pair is
            // added and no stamp changes.
            if (this._externalAccountIds.Any(x => x.ProviderName == providerName && x.ExternalId == externalId))
                return;

            this._externalAccountIds.Add(new ExternalAccountId(providerName, externalId));

            if (!this.HasEmailConfirmed && !string.IsNullOrWhiteSpace(externalEmail) && string.Compare(this.Email, externalEmail, StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.HasEmailConfirmed = true;
            }

            // PasswordStamp stays null until SetPassword runs, so a passwordless account gets one
            // on its first link.
            if (string.IsNullOrEmpty(this.PasswordStamp))
            {
                this.RefreshPasswordSecurityToken();
            }

            if (string.IsNullOrEmpty(this.SecurityStamp))
            {
                this.RefreshSecurityToken();
            }
        }

        public void DisconnectExternalProvider(string providerName, string externalId)
        {
            // SingleOrDefault throws if the pair appears more than once; a missing pair leaves the
            // list unchanged.
            var found = this._externalAccountIds.SingleOrDefault(x => x.ProviderName == providerName && x.ExternalId == externalId);
            if (found != null)
            {
                this._externalAccountIds.Remove(found);
            }
        }
    }
}
