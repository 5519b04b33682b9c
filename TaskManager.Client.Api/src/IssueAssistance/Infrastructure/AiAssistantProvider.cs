/*
 * Sends an issue's conversation messages to a remote assistance service over HTTP and returns the
 * assistant's reply as a Message. Initialize builds an initial message and passes it through
 * GetAssistantResponseMessage. That method posts the message type, text and issue as JSON, reads
 * the reply with the same settings, and stamps the reply with the current application time. The
 * serializer and its settings are static and shared by every instance, while each call creates its
 * own named client and request.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using TaskManager.Application;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

using Common = TaskManager.Common;

public partial class AiAssistantProvider :
    IProvideIssueAssistantAnswer
{
    private static readonly JsonSerializerSettings _serializerSettings;
    private static readonly JsonSerializer _serializer;

    static AiAssistantProvider()
    {
        // Both objects are kept: the serializer writes the request body, and the settings are
        // passed to JsonConvert to read the response.
        _serializerSettings = new AiAssistantJsonSerializerSettings();
        _serializer = JsonSerializer.CreateDefault(_serializerSettings);
    }

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UserProfile _userProfile;
    private readonly string? _language;
    private readonly ILogger _logger;

    public AiAssistantProvider(IHttpClientFactory httpClientFactory, UserProfile userProfile, string? language, ILoggerFactory loggerFactory)
    {
        _httpClientFactory = httpClientFactory;
        _userProfile = userProfile;
        _language = language;
        _logger = loggerFactory.CreateLogger("AiAssistantProvider");
    }

    /// <summary>
    /// Starts a conversation by posting Message.Initial, timed at the current application clock, to
    /// the user-message endpoint. The assistant's first reply is returned.
    /// </summary>
    public async Task<Message> Initialize(IssueParameters issue)
    {
        Log.Initializing(_logger, (Common.Id<Domain.Issues.Issue>)issue.Id);
        var initial = Message.Initial(Common.ApplicationTime.UtcNow);
        Message message = await GetAssistantResponseMessage(issue, initial);
        return message;
    }

    public async Task<Message> GetAssistantResponseMessage(IssueParameters issue, Message message)
    {
        Log.GettingResponse(_logger, (Common.Id<Domain.Issues.Issue>)issue.Id, message.Type.ToString());
        using var client = _httpClientFactory.CreateClient("AiIssueAssistanceHttpClient");
        // The path is relative, so it resolves against the BaseAddress of the named client.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"issues/{issue.Id!}/ai-assistance/conversations/default/messages/user");
        request.SetUserProfile(_userProfile);
        request.Content = new TaskManager.Infrastructure.Http.JsonContent(new GetAssistantResponseRequest
        {
            Type = message.Type,
            Text = message.Text,
            Issue = issue
        }, _serializer);
        // Forwards the caller's language in the same X-Ping-Language header that the controller
        // reads from its own requests.
        request.Headers.Add("X-Ping-Language", _language);

        using HttpResponseMessage response = await client.SendAsync(request);
        // Any status outside 2xx throws HttpRequestException here, before the body is read.
        response.EnsureSuccessStatusCode();
        var messageJson = await response.Content.ReadAsStringAsync();
        // Reads the whole body as a string and deserializes it with the shared settings, so the
        // registered converter applies.
        var output = JsonConvert.DeserializeObject<Message>(messageJson, _serializerSettings)!;
        // Stamps the reply with the application clock at the moment the response arrives.
        return output.WithTime(Common.ApplicationTime.UtcNow);
    }

    /// <summary>
    /// JSON body sent to the service. StringEnumConverter writes Type as the enum member's name
    /// rather than its number, and Issue carries the full issue parameters.
    /// </summary>
    public class GetAssistantResponseRequest
    {
        [Required]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MessageType Type { get; set; }
        public string? Text { get; set; }
        [Required]
        public IssueParameters Issue { get; set; } = null!;
    }

    private partial class Log
    {
        /// <summary>
        /// Source-generated logging at Trace level, so these entries appear only when the logger's
        /// minimum level is Trace.
        /// </summary>
        [LoggerMessage(
            EventId = 0,
            EventName = nameof(GettingResponse),
            Level = LogLevel.Trace,
            Message = "Getting response for issue {issueId} for message type {messageType}")]
        public static partial void GettingResponse(ILogger logger, Common.Id<Domain.Issues.Issue> issueId, string messageType);

        [LoggerMessage(
            EventId = 1,
            EventName = nameof(Initializing),
            Level = LogLevel.Trace,
            Message = "Initializing conversation for issue {issueId}")]
        public static partial void Initializing(ILogger logger, Common.Id<Domain.Issues.Issue> issueId);
    }
}
