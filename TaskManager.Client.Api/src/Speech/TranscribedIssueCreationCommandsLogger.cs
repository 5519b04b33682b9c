/*
 * Writes one row per transcribed issue command to [logs].[IssuesTranscriptionLog] in the
 * background, so the caller never waits on a database error or sees one.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Speech
{
    public class TranscribedIssueCreationCommandsLogger
    {
        private readonly IDbConnectionFactory _dbConnectionFactory;

        public TranscribedIssueCreationCommandsLogger(IDbConnectionFactory dbConnectionFactory)
        {
            _dbConnectionFactory = dbConnectionFactory;
        }

        public void Log(Id<Issue> issueId, string transcription, double? confidence)
        {
            // Log returns before the insert runs; the task goes to FireAndForget rather than being
            // awaited.
            Task.Run(async () =>
                {
                    // Both opening the connection and the insert are inside the try, so any
                    // failure is swallowed.
                    try
                    {
                        using IDbConnection db = _dbConnectionFactory.Create();
                        var insertStatement = @"
INSERT INTO [logs].[IssuesTranscriptionLog](IssueId, Transcription, Confidence)
VALUES (@issueId, @transcription, @confidence)";

                        await db.ExecuteAsync(insertStatement,
                            new
                            {
                                issueId, transcription, confidence
                            });
                    }
                    catch
                    {
                        // Note: Logger should not throw any exception
                    }
                })
                .FireAndForget();
        }
    }
}
