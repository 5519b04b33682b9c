/*
 * Stores attachment duplication requests in the attachments_duplication_queue table through Dapper
 * on one connection, with at most one row per target issue. Rows are added once, handed out one at
 * a time by a claim that raises Attempt and stamps LastPeekAt, and deleted after processing. A
 * claimed row becomes eligible again one minute after its last peek, as long as Attempt is below
 * five.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Newtonsoft.Json;
using TaskManager.Common;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class AttachmentsDuplicationQueueRepository
{
	private static readonly string NextItemQueryText = BuildNextItemQuery();
	private static readonly string AddItemQueryText = BuildAddItemQuery();
	private static readonly string UpdatePeekedItemQueryText = BuildUpdateItemAttemptQueryText();
	private static readonly string RemoveItemQueryText = BuildRemoveItemQueryText();

	private readonly IDbConnection _connection;

	static AttachmentsDuplicationQueueRepository()
	{
		// Dapper type handlers are process-wide, so from here on every Dictionary<string, string>
		// parameter or column goes through JSON text, not just this table's.
		SqlMapper.AddTypeHandler(typeof(Dictionary<string, string>), new JsonTypeHandler());
	}

	public AttachmentsDuplicationQueueRepository(IDbConnection connection)
	{
		_connection = connection;
	}

	public async Task<AttachmentsDuplicationQueueItem?> GetNextItem()
	{
		var now = ApplicationTime.UtcNow;
		// An item peeked 30 seconds ago is held back for another 30 seconds.
		var minRetryDate = now.Subtract(TimeSpan.FromMinutes(1));

		var item = await _connection.QueryFirstOrDefaultAsync<AttachmentsDuplicationQueueItem>(
			NextItemQueryText,
			new { minRetryDate });

		if (item is null)
		{
			return null;
		}

		// Optimistic claim: the update matches only if Attempt still holds the value just read.
		// For example, reading 2 writes 3. A second poller that read the same row finds 0 affected
		// rows and gets null.
		var affectedCount = await _connection.ExecuteAsync(
			UpdatePeekedItemQueryText, new
			{
				attempt = item.Attempt + 1,
				targetIssueId = item.TargetIssueId,
				previousAttempt = item.Attempt,
				peekDate = now,
			});

		return affectedCount == 1 ? item : null;
	}

	public async Task AddItem(AttachmentsDuplicationQueueItem queueItem)
	{
		await _connection.ExecuteAsync(
			AddItemQueryText, new
			{
				sourceIssueId = queueItem.SourceIssueId,
				sourceIssueOwnerId = queueItem.SourceIssueOwnerId,
				targetIssueId = queueItem.TargetIssueId,
				targetIssueOwnerId = queueItem.TargetIssueOwnerId,
				attachmentsMap = queueItem.AttachmentsMap,
			});
	}

	public async Task RemoveItem(AttachmentsDuplicationQueueItem queueItem)
	{
		// Deletes by target issue alone, which is enough because AddItem keeps one row per target.
		await _connection.ExecuteAsync(RemoveItemQueryText, new
		{
			targetIssueId = queueItem.TargetIssueId.Value,
		});
	}

	private static string BuildNextItemQuery()
	{
		var builder = new StringBuilder();

		builder.AppendLine("select Attempt");
		builder.AppendLine("     , SourceIssueId");
		builder.AppendLine("     , SourceIssueOwnerId");
		builder.AppendLine("     , TargetIssueId");
		builder.AppendLine("     , TargetIssueOwnerId");
		builder.AppendLine("     , AttachmentsMap");
		builder.AppendLine("from attachments_duplication_queue");
		// Rows that reach five attempts are never selected again and remain in the table.
		builder.AppendLine("where Attempt < 5 AND ((LastPeekAt IS NULL) OR (LastPeekAt < @minRetryDate))");
		// Lowest target issue id comes first, then the oldest peek; limit 1 returns a single row.
		builder.AppendLine("order by TargetIssueId asc, LastPeekAt asc limit 1");

		return builder.ToString();
	}

	private static string BuildAddItemQuery()
	{
		var builder = new StringBuilder();

		builder.AppendLine("insert into attachments_duplication_queue (SourceIssueId, SourceIssueOwnerId, TargetIssueId, TargetIssueOwnerId, AttachmentsMap, Attempt)");
		builder.AppendLine("select @sourceIssueId, @sourceIssueOwnerId, @targetIssueId, @targetIssueOwnerId, @attachmentsMap, 0");
		// A second request for the same target issue inserts nothing, so the first mapping queued
		// wins.
		builder.AppendLine(" where not exists(select 1 from attachments_duplication_queue where TargetIssueId = @targetIssueId)");

		return builder.ToString();
	}

	private static string BuildUpdateItemAttemptQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("update attachments_duplication_queue");
		builder.AppendLine("set Attempt = @attempt, LastPeekAt = @peekDate");
		builder.AppendLine("where TargetIssueId = @targetIssueId AND Attempt = @previousAttempt");

		return builder.ToString();
	}

	private static string BuildRemoveItemQueryText()
	{
		var builder = new StringBuilder();

		builder.AppendLine("delete from attachments_duplication_queue");
		builder.AppendLine("where TargetIssueId = @targetIssueId");

		return builder.ToString();
	}
}
