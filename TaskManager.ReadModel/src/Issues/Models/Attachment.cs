/*
 * Read-model shape of a file attached to an issue: the issue and its owner, a collaborator user
 * id, file name, extension, an optional size, and whether a thumbnail exists along with its URL in
 * the nested type.
 */
namespace TaskManager.ReadModel.Issues.Models
{
    public class Attachment
    {
        public string Id { get; set; }

        public string IssueId { get; set; }

        public string IssueOwnerId { get; set; }

        public string CollaboratorUserId { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public long? Size { get; set; }

        public bool ThumbnailAvailable { get; set; }

        public class ThumbnailData
        {
            public string Url { get; set; }
        }

        public bool IsLoading { get; set; }

        public ThumbnailData Thumbnail { get; set; }
    }
}
