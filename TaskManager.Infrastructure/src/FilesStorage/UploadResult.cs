/*
 * Results of attachment and recording uploads returned by the upload service.
 */
using TaskManager.Common.TimeTokens;

namespace TaskManager.Infrastructure.FilesStorage;

public record UploadResult(bool ThumbnailAvailable, string ThumbnailUrl);

public record RecordingUploadResult(TimeToken Token);
