/*
 * Recognizes an assignee at the start of a transcribed issue text by matching collaborator display
 * names, then builds issue parameters around that match. Every text overload forwards to the
 * four-argument RecognizeParameters. That method takes the first line and asks FindCollaborator
 * for the longest matching name prefix through the read model. It then strips that name from the
 * title and, when requested, joins all lines into a description. Image input is not supported and
 * throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Common;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters.Engines
{
    public class ExactMatchingAssigneeRecognitionEngine : IRecognizeIssueParameters
    {
        private readonly IReadModel _readModel;
        /// <summary>
        /// FindCollaborator never accepts a collaborator whose UserId equals this id as the
        /// assignee.
        /// </summary>
        private readonly Id<User> _ownerUserId;

        public ExactMatchingAssigneeRecognitionEngine(IReadModel readModel, Id<TaskManager.Domain.Users.User> ownerUserId)
        {
            _readModel = readModel;
            _ownerUserId = ownerUserId;
        }

        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines)
        {
            return await RecognizeParameters(issueId, lines, null, System.Threading.CancellationToken.None);
        }
        
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields? fields)
        {
            return await RecognizeParameters(issueId, lines, fields, System.Threading.CancellationToken.None);
        }

        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, System.Threading.CancellationToken cancellationToken)
        {
            return await RecognizeParameters(issueId, lines, null, cancellationToken);
        }

        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields? fields, System.Threading.CancellationToken cancellationToken)
        {
            // A null field set means all fields. Only the Description flag is checked below, so
            // title and assignee are always filled on success.
            fields ??= IRecognizeIssueParameters.RecognitionFields.All;
            
            var transcriptionBeginning = lines.FirstOrDefault();
            // An empty or whitespace first line ends recognition before any read-model query is
            // made.
            if (string.IsNullOrWhiteSpace(transcriptionBeginning))
                return ParametersRecognitionResult.NotRecognized();
            
            var assignee = await FindCollaborator(transcriptionBeginning);
            
            if (assignee == null)
                return ParametersRecognitionResult.NotRecognized();
            
            var issueTitle = ParseIssueTitle(lines);
            // The title comes from the first line, so it starts with the matched name, which is
            // removed here.
            var assignedIssueTitle = BuildAssignedIssueTitle(issueTitle, assignee.DisplayName);
            var issueDescription = fields.Description ? ParseIssueDescription(lines) : null;
            
            return ParametersRecognitionResult.Success(new IssueParameters
            {
                Title = assignedIssueTitle,
                Description = issueDescription,
                Assignee = new CollaboratorParameter
                {
                    UserId = assignee.UserId,
                    IsVirtual = assignee.IsVirtualUser
                }
            });
        }

        /// <summary>
        /// Only text input is handled; both image overloads throw NotSupportedException.
        /// </summary>
        public Task<ParametersRecognitionResult> RecognizeParametersFromImage(Id<Issue> issueId, Stream imageStream, string mime, string language, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<ParametersRecognitionResult> RecognizeParametersFromImage(Stream imageStream, IRecognizeIssueParameters.RecognitionFields recognitionFields, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        private string BuildAssignedIssueTitle(string? title, string assigneeName)
        {
            if (title is null)
                return null!;

            // Drops as many leading characters as the display name has, then trims separators. A
            // title "Dev Team, fix login" with name "Dev Team" (8 characters) leaves ", fix
            // login", which trims to "fix login" and is returned as "Fix login".
            var issueTitleWithoutAssigneeName = RemoveAssigneeNameFromTitleBeginning(title, assigneeName)
                .Trim(' ', ',', '.', ';', ':');
            
            if (issueTitleWithoutAssigneeName.Length > 0)
                return CapitalizeFirstLetter(issueTitleWithoutAssigneeName);
            
            // When nothing but the name and separators remains, the untouched title is kept
            // instead of an empty one.
            return title;

            string RemoveAssigneeNameFromTitleBeginning(string title, string assigneeName)
            {
                // A title shorter than the name yields an empty string, which makes the caller
                // fall back to the full title.
                return title.Length >= assigneeName.Length ? title.Substring(assigneeName.Length) : string.Empty;
            }

            string CapitalizeFirstLetter(string text)
            {
                return string.Concat(text[0].ToString().ToUpper(), text.AsSpan(1));
            }
        }

        private string ParseIssueDescription(TextLines lines)
        {
            if (lines is not null && lines.Any())
            {
                // Every line, including the first one used for the title, is trimmed of spaces and
                // dots and joined with ". ". For example, ["Fix login.", " check logs "] becomes
                // "Fix login. check logs".
                return String.Join(". ", lines.Select(x => x.Trim(' ', '.')));
            }

            return null;
        }

        private string? ParseIssueTitle(TextLines lines)
        {
            var title = lines.FirstOrDefault();
            if (title == null)
                return null;
            
            var firstDot = title.IndexOf('.');
            // A dot at index 0 is ignored; otherwise only the text before the first dot is kept.
            if (firstDot > 0)
                title = title.Substring(0, firstDot);
            return Title.Normalize(title!);
        }

        private async Task<CollaboratorData?> FindCollaborator(string transcriptionBeginning)
        {
            // Only the first five space-separated words are candidates, each stripped of
            // surrounding commas, dots, semicolons and colons.
            var words = transcriptionBeginning
                .Split(" ", StringSplitOptions.TrimEntries)
                .Take(5)
                .Select(x => x.Trim(',', '.', ';', ':'))
                .ToArray();
            
            CollaboratorData? assignee = null;
            var wordsCount = words.Length;
            // Tries the longest prefix first and drops one word per query, stopping at the first
            // acceptable match. For "Dev Team, fix login" the queries run "Dev Team fix login",
            // "Dev Team fix", "Dev Team", then "Dev", so a multi-word name wins over a shorter
            // one.
            while (wordsCount >= 1)
            {
                var transcriptionBeginningFragment = String.Join(" ", words.Take(wordsCount));
                assignee = await _readModel.Query(new CollaboratorByDisplayNameQuery(transcriptionBeginningFragment));
                if (assignee is not null && assignee.IsVirtualUser is false && assignee.UserId != _ownerUserId)
                    break;

                // Rejected matches (virtual users or the owner) are cleared, so if the loop runs
                // out it returns null.
                assignee = null;
                wordsCount--;
            }
            
            return assignee;
        }
    }
}
