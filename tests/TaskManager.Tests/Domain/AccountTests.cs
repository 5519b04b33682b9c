using TaskManager.Auth.Domain;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Domain;

public class AccountTests
{
    [Fact]
    public void ConfirmEmail_WithoutAccountManager_ThrowsAccountManagerRequired()
    {
        var account = new Account(1, "alice@example.com");

        var error = Assert.Throws<AccountManagerRequired>(() => account.ConfirmEmail(null!, "alice@example.com"));

        Assert.Equal("accountManager", error.Message);
        Assert.False(account.HasEmailConfirmed);
    }
}
