namespace TaskManager.Common.TimeTokens;

public interface IGenerateTimeToken
{
    /// <summary>
    /// validTo is optional. Passing null leaves the expiry to the implementation.
    /// </summary>
    TimeToken GetToken(string id, string issueId, string issueOwnerId, DateTime? validTo = null);
}
