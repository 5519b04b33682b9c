/*
 * Keeps attachment upload requests in the attachments_upload_queue table, one row per attachment
 * id, using Dapper over one connection. Rows are inserted unprocessed and claimed one at a time by
 * raising AttemptsCount and stamping LastPeekAt. They are finished by setting ProcessedAt, either
 * through RemoveItem or through MarkUploaded, which also sets Uploaded. Finished rows stay in the
 * table. A claimed but unfinished row becomes eligible again one minute after its last peek, and
 * selection applies no attempt limit.
 */
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using TaskManager.Application.Attachments;
using TaskManager.Common;
using TaskManager.Domain.AttachmentsUploadQueue;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class AttachmentsUploadQueueRepository : IAttachmentsUploadQueueRepository
{
	private static readonly string NextItemQueryText = BuildNextItemQuery();
	private static readonly string ItemByAttachmentIdQueryText = BuildGetItemByAttachmentIdQuery();
	private static readonly string AddItemQueryText = BuildAddItemQuery();
	private static readonly string UpdatePeekedItemQueryText = BuildUpdateItemAttemptQueryText();
	private static readonly string MarkUploadedQueryText = BuildMarkUploadedQueryText();
	private static readonly string RequestAddToIssueQueryText = BuildRequestAddToIssueAfterUploadQueryText();
	private static readonly string RemoveItemQueryText = BuildRemoveItemQueryText();

	private readonly IDbConnection _connection;

	public AttachmentsUploadQueueRepository(IDbConnection connection)
	{
		_connection = connection;
	}

	public AttachmentsUploadQueueItem? GetNextItem()
	{
		// A claimed row gets one minute before another poll may take it again.
		var minRetryDate = ApplicationTime.UtcNow.Subtract(TimeSpan.FromMinutes(1));
		int previousAttempt;
		AttachmentsUploadQueueItem? item;
		// A raw reader is used so the attempt count can be read by position alongside the mapped
		// item.
		using (var reader = _connection.ExecuteReader(NextItemQueryText, new { minRetryDate }))
		{
			if (!reader.Read())
			{
				return null;
			}

			// GetRowParser maps the current row onto the item type by column name.
			var parser = reader.GetRowParser<AttachmentsUploadQueueItem>();

			// Index 0 is AttemptsCount, because it is first in BuildNextItemQuery's select list.
			previousAttempt = reader.GetInt32(0);
			item = parser(reader);
			if (item is null)
			{
				return null;
			}
		}

		// The reader block has closed by now, so the same connection can run the update. The claim
		// only matches if AttemptsCount is unchanged: reading 0 writes 1, and a concurrent claimer
		// gets 0 rows and so a null item.
		var affectedCount = _connection.Execute(
			UpdatePeekedItemQueryText, new
			{
				attempt = previousAttempt + 1,
				attachmentId = item.AttachmentId,
				previousAttempt,
				peekDate = ApplicationTime.UtcNow,
			});

		return affectedCount == 1 ? item : null;
	}

	/// <summary>
	/// Dapper's QuerySingleOrDefault yields null when no row matches and throws when several do;
	/// AddItem's insert guard keeps it to one.
	/// </summary>
	public async Task<AttachmentsUploadQueueItem?> GetByAttachmentId(long attachmentId)
	{
		var item = await _connection.QuerySingleOrDefaultAsync<AttachmentsUploadQueueItem>(ItemByAttachmentIdQueryText, new
		{
			attachmentId,
		});

		return item;
	}

	/// <summary>
	/// CreatedAt is stamped here and sets queue order. The SQL starts AttemptsCount and Uploaded at
	/// 0.
	/// </summary>
	public void AddItem(AttachmentsUploadQueueItem queueItem)
	{
		_connection.Execute(
			AddItemQueryText, new
			{
				attachmentId = queueItem.AttachmentId,
				issueId = queueItem.IssueId,
				issueCreatorId = queueItem.IssueCreatorId,
				uploaderId = queueItem.UploaderId,
				name = queueItem.Name,
				extension = queueItem.Extension,
				size = queueItem.Size,
				isThumbnailAvailable = queueItem.IsThumbnailAvailable,
				addToIssueAfterUpload = queueItem.AddToIssueAfterUpload,
				createdAt = ApplicationTime.UtcNow,
			});
	}

	/// <summary>
	/// Does not delete. It sets ProcessedAt only on a row not yet processed, so a repeat call keeps
	/// the first time.
	/// </summary>
	public void RemoveItem(long attachmentId)
	{
		_connection.Execute(RemoveItemQueryText, new
		{
			attachmentId,
			processDate = ApplicationTime.UtcNow,
		});
	}

	/// <summary>
	/// Sets Uploaded and ProcessedAt with no ProcessedAt check, so it also overwrites the time of a
	/// row already finished.
	/// </summary>
	public void MarkUploaded(long attachmentId)
	{
		_connection.Execute(MarkUploadedQueryText, new
		{
			attachmentId,
			processDate = ApplicationTime.UtcNow,
		});
	}

	/// <summary>
	/// Only sets the flag; it does not reopen a processed row or move it in the queue.
	/// </summary>
	public async Task RequestAddToIssueAfterUpload(long attachmentId)
	{
		await _connection.ExecuteAsync(RequestAddToIssueQueryText, new
		{
			attachmentId,
		});
	}

	private static string BuildNextItemQuery()
	{
		var builder = new StringBuilder();

		// AttemptsCount must stay the first column, since GetNextItem reads it by index 0.
		builder.AppendLine("select AttemptsCount");
		builder.AppendLine("     , AttachmentId");
		builder.AppendLine("     , IssueCreatorId");
		builder.AppendLine("     , IssueId");
		builder.AppendLine("     , UploaderId");
		builder.AppendLine("     , Name");
		builder.AppendLine("     , Extension");
		builder.AppendLine("     , Size");
		builder.AppendLine("     , AddToIssueAfterUpload");
		builder.AppendLine("     , IsThumbnailAvailable");
		builder.AppendLine("     , Uploaded");
		builder.AppendLine("from attachments_upload_queue");
		// Processed rows are never returned, whatever their Uploaded flag.
		builder.AppendLine("where ProcessedAt IS NULL");
		builder.AppendLine("  and ((LastPeekAt IS NULL) OR (LastPeekAt < @minRetryDate))");
		// Oldest created first; LastPeekAt only orders rows that share a CreatedAt.
		builder.AppendLine("order by CreatedAt asc, LastPeekAt asc limit 1");

		return builder.ToString();
	}

	private static string BuildGetItemByAttachmentIdQuery()
	{
		var builder = new StringBuilder();

		builder.AppendLine("select AttemptsCount");
		builder.AppendLine("     , AttachmentId");
		builder.AppendLine("     , IssueCreatorId");
		builder.AppendLine("     , IssueId");
		builder.AppendLine("     , UploaderId");
		builder.AppendLine("     , Name");
		builder.AppendLine("     , Extension");
		builder.AppendLine("     , Size");
		builder.AppendLine("     , AddToIssueAfterUpload");
		builder.AppendLine("     , IsThumbnailAvailable");
		builder.AppendLine("     , Uploaded");
		builder.AppendLine("from attachments_upload_queue");
		builder.AppendLine("where AttachmentId = @attachmentId");

		return builder.ToString();
	}

	private static string BuildAddItemQuery()
	{
		var builder = new StringBuilder();

		builder.AppendLine("insert into attachments_upload_queue (AttachmentId, IssueId, IssueCreatorId, UploaderId, Name, Extension, Size, IsThumbnailAvailable, AttemptsCount, AddToIssueAfterUpload, CreatedAt, Uploaded)");
		builder.AppendLine("select @attachmentId, @issueId, @issueCreatorId, @uploaderId, @name, @extension, @size, @isThumbnailAvailable, 0, @addToIssueAfterUpload, @createdAt, 0");
		// The guard ignores ProcessedAt, so adding an attachment that was already finished does
		// nothing.
		builder.AppendLine(" where not exists(select 1 from attachments_upload_queue where AttachmentId = @attachmentId)");

		return builder.ToString();
	}

	private static string BuildUpdateItemAttemptQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("update attachments_upload_queue");
		builder.AppendLine("set AttemptsCount = @attempt, LastPeekAt = @peekDate");
		builder.AppendLine("where AttachmentId = @attachmentId AND AttemptsCount = @previousAttempt");

		return builder.ToString();
	}

	private static string BuildRemoveItemQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("update attachments_upload_queue");
		builder.AppendLine("set ProcessedAt = @processDate");
		builder.AppendLine("where AttachmentId = @attachmentId and ProcessedAt is null");

		return builder.ToString();
	}

	private static string BuildMarkUploadedQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("update attachments_upload_queue");
		builder.AppendLine("set Uploaded = 1, ProcessedAt = @processDate");
		builder.AppendLine("where AttachmentId = @attachmentId");

		return builder.ToString();
	}

	private static string BuildRequestAddToIssueAfterUploadQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("update attachments_upload_queue");
		builder.AppendLine("set AddToIssueAfterUpload = 1");
		builder.AppendLine("where AttachmentId = @attachmentId");

		return builder.ToString();
	}
}
