/*
 * Body of the API key creation response; GenerateApiKey reads ApiKey from it.
 */
namespace TaskManager.Infrastructure.ApiKeys;


public class ApiKeyResponse
{
    public string ApiKey { get; set; }
}
