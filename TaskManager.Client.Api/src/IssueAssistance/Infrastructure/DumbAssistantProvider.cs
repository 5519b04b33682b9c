/*
 * Answers without any remote call. Initialize returns a fixed greeting at once, and every reply is
 * the same text proposal with no options after a random delay.
 */
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public class DumbAssistantProvider :
    IProvideIssueAssistantAnswer
{
    private static readonly Random _random = new Random();
    public Task<Message> Initialize(IssueParameters issue)
    {
        return Task.FromResult(Message.UserText("Hello, I'm your assistant", DateTime.UtcNow));
    }

    public async Task<Message> GetAssistantResponseMessage(IssueParameters issue, Message message)
    {
        // Random.Next excludes the upper bound, so the delay is 500 to 1999 ms.
        await Task.Delay(TimeSpan.FromMilliseconds(_random.Next(500, 2000)));
        return Message.ResponseProposal("I'm not sure what you mean", Array.Empty<ResponseOption>(), DateTime.UtcNow);
    }
}
