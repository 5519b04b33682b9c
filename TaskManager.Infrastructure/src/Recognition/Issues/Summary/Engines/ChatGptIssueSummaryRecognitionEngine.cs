/*
 * Asks a remote recognition endpoint for an issue summary and turns the reply into a
 * SummaryRecognitionResult. The input text and the existing issue parameters are posted as JSON
 * through a named HttpClient, and the request is tagged with the user profile. Blank input, or a
 * reply with blank text, gives NotRecognized, and a non-success status gives Error. Otherwise the
 * text is copied into the shared IssueSummary struct, while the nested IssueSummary record only
 * describes the shape of the reply.
 */
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Recognition.Issues.Summary.Engines;

public class ChatGptIssueSummaryRecognitionEngine : IRecognizeIssueSummary
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UserProfile _userProfile;

    public ChatGptIssueSummaryRecognitionEngine(IHttpClientFactory httpClientFactory, UserProfile userProfile)
    {
        _httpClientFactory = httpClientFactory;
        _userProfile = userProfile;
    }

    public async Task<SummaryRecognitionResult> RecognizeSummary(string input, IRecognizeIssueSummary.ExistingIssueParameters existingParameters)
    {
        // Passes CancellationToken.None, so callers of this overload cannot cancel the request.
        return await RecognizeSummary(input, existingParameters, CancellationToken.None);
    }

    public async Task<SummaryRecognitionResult> RecognizeSummary(string input, IRecognizeIssueSummary.ExistingIssueParameters existingParameters, CancellationToken cancellationToken)
    {
        // Returns before any HTTP traffic, so empty or whitespace input costs no request.
        if (string.IsNullOrWhiteSpace(input))
        {
            return SummaryRecognitionResult.NotRecognized();
        }

        using var client = this._httpClientFactory.CreateClient("ChatGptIssueParametersRecognitionHttpClient");

        // The URI is relative, so it only resolves if the named client has a BaseAddress.
        using var request = new HttpRequestMessage(HttpMethod.Post, "recognition/issue-summary");

        request.SetUserProfile(_userProfile);
        request.Content = new JsonContent(new 
        { 
            input, 
            existingParameters 
        });

        using var response = await client.SendAsync(request, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            return SummaryRecognitionResult.Error();
        }

        var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

        // If the body is the JSON literal null, the result is null, and the ?. on the next check
        // turns that into NotRecognized.
        var recognizedSummary = JsonConvert.DeserializeObject<IssueSummary>(responseContent);

        if (string.IsNullOrWhiteSpace(recognizedSummary?.Text))
        {
            return SummaryRecognitionResult.NotRecognized();
        }

        // The fully qualified name builds the shared struct, not the nested record of the same
        // short name.
        return SummaryRecognitionResult.Success(new TaskManager.Infrastructure.Recognition.Issues.Summary.IssueSummary
        {
            Text = recognizedSummary.Text
        });
    }

    public record IssueSummary
    {
        public string? Text { get; set;  }
    }
}
