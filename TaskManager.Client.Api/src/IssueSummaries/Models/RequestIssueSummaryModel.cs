/*
 * Request body for asking for a new summary: free input text, plus an optional nested record of
 * issue fields. Any of these fields may be left out, and the controller maps them into domain
 * parameters.
 */
using System;

namespace TaskManager.Client.Api.IssueSummaries.Models
{
    public class RequestIssueSummaryModel
    {               
        public string Input { get; set; }

        public ExistingIssueParameters IssueParameters { get; set; }

        public record ExistingIssueParameters
        {
            public string? Title { get; set; }
            
            public string? AssigneeName { get; set; }
            
            public DateTime? DueDate { get; set; }
            
            public DateTime? Reminder { get; set; }
            
            public string? ProjectName { get; set; }
        }
    }
}
