/*
 * Transforms an IssueDetailsView into a Lucene Document and also derives the view's document
 * identifier string.
 */
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues;

public interface IIssueDetailsDocumentTransformer : ITransformDocument<IssueDetailsView>
{
    string GetDocumentId(IssueDetailsView source);
}
