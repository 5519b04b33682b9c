/*
 * Immutable holder of a Slack user id plus an auth client id and secret, each set once through the
 * constructor.
 */
namespace TaskManager.Infrastructure.Auth;

public class LoginWithSlackParameters
{
    public string SlackUserId { get; }
    
    public string AuthClientId { get; }
    
    public string AuthClientSecret { get; }

    public LoginWithSlackParameters(string slackUserId, string authClientId, string authClientSecret)
    {
        SlackUserId = slackUserId;
        AuthClientId = authClientId;
        AuthClientSecret = authClientSecret;
    }
}
