/*
 * Declares one asynchronous call that takes a key name and returns a string.
 */
namespace TaskManager.Infrastructure.ApiKeys;

public interface IApiKeysRemoteRepository
{
    Task<string> GenerateApiKey(string keyName);
}
