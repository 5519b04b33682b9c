/*
 * Turns an uploaded image into a proposed issue. The multipart form is first bound by hand into a
 * request, and the image is buffered twice in memory. One copy is uploaded to storage while a
 * per-user recognition engine reads the other, and the two run in parallel. If recognition
 * succeeds, the upload result becomes the attachment and any recognized summary text is dispatched
 * as a CreateIssueSummary command. The response then carries a fresh issue id. Binding failures
 * return 400 with ModelState, and an unrecognized image returns 404.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Primitives;
using TaskManager.Application;
using TaskManager.Application.IssueSummaries;
using TaskManager.Client.Api.ImagesRecognition.Model;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.Infrastructure.FilesStorage;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.Issues.Models;
using IssueSummary = TaskManager.ReadModel.IssueSummaries.IssueSummary;
using IssueSummaryContent = TaskManager.ReadModel.IssueSummaries.IssueSummaryContent;
using IssueSummaryStatus = TaskManager.ReadModel.IssueSummaries.IssueSummaryStatus;
using Attachment = TaskManager.ReadModel.Issues.Models.Attachment;

namespace TaskManager.Client.Api.ImagesRecognition;

[Route("images/recognition/issues")]
public class RecognizeIssueFromImageController : UserSpecificController
{
    private readonly UserProfile _userProfile;
    private readonly IGenerateIssueId _issuesIds;
    private readonly IGenerateIdentifier _attachmentsIdGenerator;
    private readonly IUploadFileToStorage _uploadFileToStorage;
    private readonly ICreateIssueParametersRecognitionEngine _issueParametersRecognitionEngineFactory;
    private readonly IGenerateIssueSummaryId _summaryIds;
    private readonly IDispatchCommand _commands;

    public RecognizeIssueFromImageController(
        UserProfile userProfile,
        IGenerateIssueId issuesIds,
        IGenerateIdentifier attachmentsIdGenerator,
        IUploadFileToStorage uploadFileToStorage,
        ICreateIssueParametersRecognitionEngine issueParametersRecognitionEngineFactory,
        IGenerateIssueSummaryId summaryIds,
        IDispatchCommand commands)
    {
        _userProfile = userProfile;
        _issuesIds = issuesIds;
        _attachmentsIdGenerator = attachmentsIdGenerator;
        _uploadFileToStorage = uploadFileToStorage;
        _issueParametersRecognitionEngineFactory = issueParametersRecognitionEngineFactory;
        _summaryIds = summaryIds;
        _commands = commands;
    }

    /// <summary>
    /// Both the whole request and the multipart body are capped at 20 * 1024 * 1024 = 20,971,520
    /// bytes.
    /// </summary>
    [HttpPost]
    [RequestSizeLimit(20 * 1024 * 1024)]
    [RequestFormLimits(MultipartBodyLengthLimit = 20 * 1024 * 1024)]
    public async Task<ActionResult> Recognize(CancellationToken cancellationToken, [FromQuery] RecognitionEngine parametersRecognitionEngine = default)
    {
        var form = await Request.ReadFormAsync(cancellationToken);
        // TryBindModel fills ModelState on failure, so the 400 response lists the first missing
        // field.
        if (!TryBindModel(form, out var issueFromImage))
        {
            return BadRequest(ModelState);
        }

        // Two independent buffers exist because the upload and recognition consume their streams
        // concurrently, and they cannot share one position.
        await using var fileImageCopyStream = new MemoryStream();
        await issueFromImage.ImageFile.Data.CopyToAsync(fileImageCopyStream, cancellationToken);

        // CopyToAsync leaves the position at the end, so without this rewind the second copy would
        // be empty.
        fileImageCopyStream.Position = 0;
        await using var fileImageCopyStream0 = new MemoryStream();
        await fileImageCopyStream.CopyToAsync(fileImageCopyStream0, cancellationToken);
        // Both buffers are rewound before being handed off, so each consumer reads from the first
        // byte.
        fileImageCopyStream0.Position = fileImageCopyStream.Position = 0;

        // The size comes from the bound stream. For base64 input that is the decoded byte count,
        // not the text length.
        var fileSize = issueFromImage.ImageFile.Data.Length;
        // The issue id is generated before any work so that the storage upload, recognition and
        // the response all refer to the same issue.
        var issueId = _issuesIds.GenerateNext();
        var fileId = _attachmentsIdGenerator.Next();

        // Started but not awaited here, so the upload runs while the engine is created and
        // recognition proceeds.
        var uploadFileTask =
            _uploadFileToStorage.Upload(
                _userProfile, UserId, fileId.ToString(), issueId, fileImageCopyStream0, cancellationToken);

        // The engine is chosen per user with an empty context. It uses the query's engine, or the
        // enum default when the parameter is omitted.
        var recognitionParameters =
            await _issueParametersRecognitionEngineFactory
                .CreateForUser(Request.GetUserId(), RecognitionContextParams.Empty, parametersRecognitionEngine);

        var imageParams = recognitionParameters;

        var recognitionTask =
            imageParams
                .RecognizeParametersFromImage(
                    issueId, fileImageCopyStream, issueFromImage.ImageFile.MimeType, issueFromImage.Language, cancellationToken);

        // Awaiting WhenAll rethrows if either task faulted, so the attachment below only reads
        // results from completed tasks.
        await Task.WhenAll(uploadFileTask, recognitionTask);

        // The extension is taken from the client file name; for example, "scan.png" gives ".png".
        var attachment = new Attachment
        {
            Id = fileId.ToString(),
            CollaboratorUserId = _userProfile.UserId.ToString(),
            Extension = Path.GetExtension(issueFromImage.ImageFile.Name),
            IssueId = issueId.ToString(),
            IssueOwnerId = _userProfile.UserId.ToString(),
            Name = issueFromImage.ImageFile.Name,
            Size = fileSize,
            ThumbnailAvailable = uploadFileTask.Result.ThumbnailAvailable,
            Thumbnail = new Attachment.ThumbnailData { Url = uploadFileTask.Result.ThumbnailUrl },
            IsLoading = false
        };

        var recognitionResult = recognitionTask.Result;

        // The upload has already finished by this point, even when the response is 404.
        if (!recognitionResult.Recognized)
        {
            return NotFound();
        }

        IssueSummary? suggestIssueSummary = null;
        var issueParameters = recognitionResult.Parameters;
        // A summary is suggested only for non-empty text; otherwise the response's Summary stays
        // null.
        if (!string.IsNullOrEmpty(issueParameters.SummaryText))
        {
            var summaryId = _summaryIds.GenerateNext();
            // The command is awaited before responding, and the same summaryId is returned with
            // status Available.
            await _commands.SendAsync(new CreateIssueSummary
            {
                SummaryId = summaryId,
                Text = issueParameters.SummaryText
            });

            suggestIssueSummary = new IssueSummary
            {
                SummaryId = summaryId,
                Content = new IssueSummaryContent
                {
                    Text = issueParameters.SummaryText
                },
                Status = IssueSummaryStatus.Available
            };
        }

        return Ok(new IssueFromImageRecognitionResponse
        {
            Id = issueId,
            Title = issueParameters.Title,
            Summary = suggestIssueSummary,
            Attachments = [attachment]
        });
    }

    /// <summary>
    /// Fields are checked in the order format, filename, mime-type, language, file. The first one
    /// missing adds a single ModelState error and returns false with a null request.
    /// </summary>
    private bool TryBindModel(IFormCollection form, out IssueFromImageRecognitionRequest? request)
    {
        if (!form.TryGetValue("format", out var format))
        {
            ModelState.AddModelError("format", "Format is required.");
            request = null;
            return false;
        }

        if (!form.TryGetValue("filename", out var filename))
        {
            ModelState.AddModelError("filename", "Filename is required.");
            request = null;
            return false;
        }

        // A missing or empty mime-type falls back to a lookup by the filename's extension; for
        // example, "photo.jpg" maps to "image/jpeg". An unknown extension fails binding.
        if (!form.TryGetValue("mime-type", out var mimeType) || !mimeType.Any())
        {
            var fileExtensionProvider = new FileExtensionContentTypeProvider();
            if(fileExtensionProvider.TryGetContentType(filename!, out var contentType))
            {
                mimeType = contentType;
            }
            else
            {
                ModelState.AddModelError("mime-type", "MimeType or file extension is required.");
                request = null;
                return false;
            }
        }

        if (!form.TryGetValue("language", out var language))
        {
            ModelState.AddModelError("language", "Language is required.");
            request = null;
            return false;
        }

        Stream? fileData = null;
        // Only the exact value "binary" reads the first uploaded form file. Any other format value
        // expects base64 text in the "file" field.
        if (format == "binary")
        {
            fileData = Request.Form.Files[0].OpenReadStream();
        }
        else
        {
            if (!form.TryGetValue("file", out var file))
            {
                ModelState.AddModelError("file", "File is required.");
                request = null;
                return false;
            }
            else
            {
                // The base64 text is decoded fully into memory. Malformed text makes
                // Convert.FromBase64String throw a FormatException rather than add a model error.
                fileData = new MemoryStream(Convert.FromBase64String(file.ToString()));
            }
        }

        // The form values are converted to plain strings here, completing the request that
        // Recognize reads.
        request = new IssueFromImageRecognitionRequest
        {
            ImageFile = new IssueFromImageRecognitionRequest.ImageFileData
            {
                Data = fileData!,
                MimeType = mimeType!,
                Name = filename!
            },
            Language = language!,
        };

        return true;
    }
}
