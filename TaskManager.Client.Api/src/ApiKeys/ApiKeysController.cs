/*
 * Exposes one POST route under api-keys for the signed-in user. The route asks the remote
 * repository to generate a key under the requested name and returns that key wrapped in an
 * ApiKeyResponse.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.ApiKeys.Models;
using TaskManager.Infrastructure.ApiKeys;

namespace TaskManager.Client.Api.ApiKeys;

[Route("api-keys")]
public class ApiKeysController : UserSpecificController
{
    private readonly IApiKeysRemoteRepository _apiKeys;

    public ApiKeysController(IApiKeysRemoteRepository apiKeys)
    {
        _apiKeys = apiKeys;
    }

    [HttpPost]
    public async Task<ActionResult<ApiKeyResponse>> GenerateApiKey(GenerateApiKeyModel model)
    {
        var key = await _apiKeys.GenerateApiKey(model.Name);

        return Ok(
            new ApiKeyResponse
            {
                ApiKey = key,
            });
    }
}
