/*
 * Maps an issue view to a Lucene document keyed by its id, with analyzed title, description and
 * assignee fields and an owner field that is not stored.
 */
using Lucene.Net.Documents;
using Lucene.Net.Documents.Extensions;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public class IssueDocumentTransformer : ITransformDocument<IssueDetailsView>, IIssueDetailsDocumentTransformer
{
    public Document Transform(IssueDetailsView source)
    {
        var d = new Document();

        d.AddStringField("id", GetDocumentId(source), Field.Store.YES);
        d.AddTextField("title", source.Title ?? "", Field.Store.YES);
        d.AddTextField("description", source.DescriptionText ?? "", Field.Store.YES);
        d.AddTextField("assigneeId", source.AssigneeId ?? "", Field.Store.YES);
        d.AddStringField("ownerUserId", source.OwnerUserId, Field.Store.NO);

        return d;
    }

    /// <summary>
    /// The issues indexer builds its delete terms from this same method, so ids in added and
    /// deleted documents always match.
    /// </summary>
    public string GetDocumentId(IssueDetailsView source)
    {
        return source.Id;
    }
}
