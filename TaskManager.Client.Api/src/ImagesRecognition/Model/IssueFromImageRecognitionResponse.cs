/*
 * Immutable response for an issue built from image recognition. Id, title and attachments must be
 * set when the record is created; the summary is optional and may be null. Attachment here refers
 * to the read-model type.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.IssueSummaries;
using Attachment = TaskManager.ReadModel.Issues.Models.Attachment;

namespace TaskManager.Client.Api.ImagesRecognition.Model
{
    public record IssueFromImageRecognitionResponse
    {
        public required Id<Issue> Id { get; init; }

        public required string Title { get; init; }

        public required IReadOnlyCollection<Attachment> Attachments { get; init; }

        public IssueSummary? Summary { get; init; }
    }
}
