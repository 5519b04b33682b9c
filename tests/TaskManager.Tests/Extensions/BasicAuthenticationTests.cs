/*
 * Checks BasicAuthenticationMiddleware with headers made by BasicAuthenticationHeader.Create. A
 * matching header reaches the next delegate with status 200, even with a non-ASCII password that
 * holds a colon. Empty, non-Basic, non-Base64 and password-less headers, and a wrong password, get
 * 401 without next being called.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using TaskManager.Extensions.Auth.BasicAuthentication;
using Xunit;

namespace TaskManager.Tests.Extensions;

public class BasicAuthenticationTests
{
    private static async Task<(int Status, bool NextCalled)> Send(string header)
    {
        var nextCalled = false;
        // The user name is "Admin" while the headers send "admin", so passing needs a
        // case-insensitive user name; WrongPassword shows the password is compared with case.
        var middleware = new BasicAuthenticationMiddleware(_ => { nextCalled = true; return Task.CompletedTask; },
            new BasicAuthenticationOptions { Username = "Admin", Password = "pässword:1", Realm = "logs" });
        var context = new DefaultHttpContext();
        context.Request.Headers.Authorization = header;
        await middleware.Invoke(context);
        return (context.Response.StatusCode, nextCalled);
    }

    [Fact]
    public async Task OutgoingCallsHeader_WithNonAsciiPassword_PassesTheMiddleware()
    {
        // The colon inside the password must not split it, so only the first colon separates user
        // and password.
        var header = BasicAuthenticationHeader.Create("admin", "pässword:1").ToString();

        var (status, nextCalled) = await Send(header);

        Assert.True(nextCalled);
        Assert.Equal(200, status);
    }

    [Theory]
    [InlineData("Basic ")]
    [InlineData("Bearer abc")]
    [InlineData("Basic not-base64")]
    [InlineData("Basic YWRtaW4=")]
    public async Task EmptyOrOtherCredentials_Get401_WithoutCallingNext(string header)
    {
        var (status, nextCalled) = await Send(header);

        Assert.False(nextCalled);
        Assert.Equal(401, status);
    }

    [Fact]
    public async Task WrongPassword_Gets401()
    {
        var (status, nextCalled) = await Send(BasicAuthenticationHeader.Create("admin", "PÄSSWORD:1").ToString());

        Assert.False(nextCalled);
        Assert.Equal(401, status);
    }
}
