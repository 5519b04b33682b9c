/*
 * Writes collaborators and workgroups into the shared contacts index through the base
 * FulltextIndexer. Each view becomes a document through its static transformer. The document's id
 * plus the transformer's type discriminator form the key query handed to the base Index or Delete.
 * Bulk deletes use the discriminator alone, which removes every document of one type.
 */
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using TaskManager.Infrastructure.Fulltext.Common;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public class ContactsFulltextIndexer : FulltextIndexer, IContactsFulltextIndexer
{
    private static readonly CollaboratorDocumentTransformer CollaboratorsTransformer =
        new CollaboratorDocumentTransformer();

    private static readonly WorkgroupDocumentTransformer WorkgroupTransformer = new WorkgroupDocumentTransformer();

    public ContactsFulltextIndexer(IEnumerable<IndexWriter> documentWriters) : base(documentWriters)
    {
    }

    public void Index(IEnumerable<WorkgroupView> workgroups)
    {
        // ToList builds the whole batch of documents before the base Index is called.
        var documents = workgroups.Select(x => WorkgroupTransformer.Transform(x)).ToList();

        Index(BuildWorkgroupKeyQuery, documents);
    }

    /// <summary>
    /// Runs Index on a thread-pool thread, so the input sequence is also enumerated there.
    /// </summary>
    public Task IndexAsync(IEnumerable<WorkgroupView> workgroups)
    {
        return Task.Run(() => { Index(workgroups); });
    }

    /// <summary>
    /// Builds full documents only to read their id back into the key query.
    /// </summary>
    public void Delete(IEnumerable<WorkgroupView> workgroups)
    {
        Delete(
            workgroups
                .Select(x => WorkgroupTransformer.Transform(x))
                .Select(BuildWorkgroupKeyQuery)
                .ToList());
    }

    public void Index(IEnumerable<CollaboratorViewItem> collaborators)
    {
        var documents = collaborators.Select(x => CollaboratorsTransformer.Transform(x)).ToList();

        Index(BuildCollaboratorKeyQuery, documents);
    }

    public Task IndexAsync(IEnumerable<CollaboratorViewItem> collaborators)
    {
        return Task.Run(() => { Index(collaborators); });
    }

    /// <summary>
    /// Matches the type field only, so every collaborator document is removed and workgroup
    /// documents stay.
    /// </summary>
    public void DeleteAllCollaborators()
    {
        Delete(new[]
        {
            new Term(CollaboratorsTransformer.Discriminator.Key, CollaboratorsTransformer.Discriminator.Value)
        });
    }

    public void DeleteAllWorkgroups()
    {
        Delete(new[]
        {
            new Term(WorkgroupTransformer.Discriminator.Key, WorkgroupTransformer.Discriminator.Value)
        });
    }

    public void Delete(IEnumerable<CollaboratorViewItem> collaborators)
    {
        Delete(
            collaborators
                .Select(x => CollaboratorsTransformer.Transform(x))
                .Select(BuildCollaboratorKeyQuery)
                .ToList());
    }

    private Query BuildWorkgroupKeyQuery(Document document)
    {
        return BuildKeyQuery(WorkgroupTransformer.Discriminator, document);
    }

    private Query BuildCollaboratorKeyQuery(Document document)
    {
        return BuildKeyQuery(CollaboratorsTransformer.Discriminator, document);
    }

    /// <summary>
    /// Requiring both terms keeps a collaborator and a workgroup with the same id apart; for a
    /// collaborator with id 42 the query is +type:collaborator +id:42.
    /// </summary>
    private Query BuildKeyQuery(KeyValuePair<string, string> discriminator, Document document)
    {
        var idQuery = new TermQuery(new Term("id", document.Get("id")));

        var query = new BooleanQuery();
        query.Add(new TermQuery(new Term(discriminator.Key, discriminator.Value)), Occur.MUST);
        query.Add(idQuery, Occur.MUST);
        return query;
    }
}
