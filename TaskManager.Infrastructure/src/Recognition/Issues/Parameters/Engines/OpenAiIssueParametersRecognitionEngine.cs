/*
 * Recognizes issue parameters by posting issue text or an image to a recognition service over a
 * named HttpClient and mapping its JSON reply. Text requests send the joined lines, the context's
 * collaborators, the requested fields and the user's local now; image requests send a multipart
 * form. Both paths attach the user profile, turn a non-success status into NotRecognized, and
 * share ParseIssueParameters. That method prefixes the emoji to the title, normalizes the result,
 * and converts the assignee and deadline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IdGen;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.ReadModel.IssueParametersRecognition;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters.Engines
{
    public class OpenAiIssueParametersRecognitionEngine : IRecognizeIssueParameters
    {
        /// <summary>
        /// Set only by the four-argument constructor; the text path reads Collaborators from it.
        /// </summary>
        private readonly ChatGptIssuesParametersRecognitionContext _context;
        private readonly UserProfile _userProfile;
        private readonly IHandleUserLocalTime _userClock;
        private readonly IHttpClientFactory _httpClientFactory;

        public OpenAiIssueParametersRecognitionEngine(ChatGptIssuesParametersRecognitionContext context, IHttpClientFactory httpClientFactory, UserProfile userProfile,  IHandleUserLocalTime userClock)
        {
            _context = context;
            _httpClientFactory = httpClientFactory;
            _userProfile = userProfile;
            _userClock = userClock;
        }

        public OpenAiIssueParametersRecognitionEngine(IHttpClientFactory httpClientFactory, UserProfile userProfile, IHandleUserLocalTime userClock)
        {
            _httpClientFactory = httpClientFactory;
            _userProfile = userProfile;
            _userClock = userClock;
        }

        /// <summary>
        /// The three shorter overloads fill in RecognitionFields.All and/or CancellationToken.None,
        /// then delegate to the full overload.
        /// </summary>
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines) => await RecognizeParameters(issueId, lines, IRecognizeIssueParameters.RecognitionFields.All, CancellationToken.None);
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields fields) => await RecognizeParameters(issueId, lines, fields, CancellationToken.None);
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, CancellationToken cancellationToken) => await RecognizeParameters(issueId, lines, IRecognizeIssueParameters.RecognitionFields.All, cancellationToken);
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields fields, CancellationToken cancellationToken)
        {
            // Only the first line is checked: if it is null, empty or whitespace, nothing is sent,
            // even when later lines hold text.
            if (string.IsNullOrWhiteSpace(lines.FirstOrDefault()))
                return ParametersRecognitionResult.NotRecognized();

            // The request URI is relative, so the named client must supply the base address.
            using var client = _httpClientFactory.CreateClient("ChatGptIssueParametersRecognitionHttpClient");
            using var request = new HttpRequestMessage(HttpMethod.Post, "recognition/issue-parameters");
            request.SetUserProfile(_userProfile);
            // Lines are joined with carriage returns only, so the lines "Buy milk" and "tomorrow"
            // are sent as "Buy milk\rtomorrow". The value sent as today is local time, not UTC.
            request.Content = new JsonContent(new
            {
                issueId = issueId.Value,
                message = string.Join('\r', (IEnumerable<string>)lines),
                collaborators = _context.Collaborators.Select(x => new { userId = x.UserId, displayName = x.DisplayName }).ToList(),
                fields = fields,
                today = _userClock.LocalNow
            });
            // Cancellation surfaces as an exception from SendAsync, not as a NotRecognized result.
            using var response = await client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return ParametersRecognitionResult.NotRecognized();

            return await ParseIssueParameters(issueId, response, cancellationToken);
        }

        /// <summary>
        /// Unlike the text path, this path has no empty-input check and sends neither collaborators
        /// nor fields.
        /// </summary>
        public async Task<ParametersRecognitionResult> RecognizeParametersFromImage(Id<Issue> issueId, Stream imageStream, string mime, string language, CancellationToken cancellationToken)
        {
            using var client = _httpClientFactory.CreateClient("ChatGptIssueParametersRecognitionHttpClient");
            // Disposing the multipart content at the end of the method also disposes the
            // StreamContent and, with it, the caller's imageStream.
            using var content = new MultipartFormDataContent
            {
                { new StreamContent(imageStream), "file", "file" },
                { new StringContent(mime), "mime-type" },
                { new StringContent(language), "user-language" },
                { new StringContent((string)issueId), "issueId" }
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, "recognition/images/issue-parameters");
            request.SetUserProfile(_userProfile);
            request.Content = content;
            using var response = await client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return ParametersRecognitionResult.NotRecognized();

            return await ParseIssueParameters(issueId, response, cancellationToken);
        }

        private static async Task<ParametersRecognitionResult> ParseIssueParameters(Id<Issue> issueId, HttpResponseMessage response, CancellationToken cancellationToken)
        {
            // Newtonsoft returns null for an empty body or a literal null, which leads to
            // NotRecognized; malformed JSON throws instead.
            var data = JsonConvert.DeserializeObject<IssueParameters>(await response.Content.ReadAsStringAsync(cancellationToken));
            if (data == null)
                return ParametersRecognitionResult.NotRecognized();

            // Emoji "🛒" with Title "Buy milk" gives "🛒 Buy milk" before normalization. A blank
            // Emoji leaves the title as it is, even when the title is null.
            var titleWithEmoji = string.IsNullOrWhiteSpace(data.Emoji) ? data.Title : $"{data.Emoji} {data.Title}";
            titleWithEmoji = Title.Normalize(titleWithEmoji);

            // AssigneeId is cast to Id<User> and marked not virtual. A missing Deadline leaves
            // DueDate null, while Reminder passes through unchanged.
            return ParametersRecognitionResult.Success(new Parameters.IssueParameters
            {
                Description = data.Description,
                Title = titleWithEmoji,
                Reminder = data.Reminder,
                Assignee = data.AssigneeId == null
                    ? null
                    : new CollaboratorParameter { UserId = (Id<User>)data.AssigneeId, IsVirtual = false },
                DueDate = !data.Deadline.HasValue
                    ? null
                    : Common.Types.DateOnly.ExtractFromDatetime(data.Deadline.Value),
                IssueId = issueId,
                SummaryText = data.SummaryText
            });
        }

        /// <summary>
        /// Shape of the service's JSON reply. Newtonsoft matches property names case-insensitively
        /// by default, so a key "title" fills Title.
        /// </summary>
        public record IssueParameters
        {
            public string? Title { get; set; }
            public string? Description { get; set; }
            public string? AssigneeId { get; set; }
            public DateTime? Deadline { get; set; }
            public DateTime? Reminder { get; set; }
            public string? Emoji { get; set; }
            public string? SummaryText { get; set; }
        }
    }
}
