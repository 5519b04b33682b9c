/*
 * Turns a workgroup view into a Lucene document for the shared contacts index: Transform copies
 * the id, name and owner, writes fixed defaults for the person-only fields, and tags the document
 * with the discriminator term.
 */
using Lucene.Net.Documents;
using Lucene.Net.Documents.Extensions;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

internal class WorkgroupDocumentTransformer : ITransformDocument<WorkgroupView>
{
    /// <summary>
    /// Transform writes this pair as an untokenized term, so the term type:workgroup matches only
    /// workgroup documents.
    /// </summary>
    public KeyValuePair<string, string> Discriminator => new KeyValuePair<string, string>("type", "workgroup");

    public Document Transform(WorkgroupView source)
    {
        var d = new Document();

        // Workgroups fill every collaborator field, with empty or false values, so both kinds
        // share one field layout in the contacts index.
        d.AddStringField("id", source.WorkgroupId, Field.Store.YES);
        d.AddTextField("displayName", source.Name ?? "", Field.Store.YES);
        // Written only for workgroups; collaborator documents have no alias field.
        d.AddTextField("alias", "", Field.Store.YES);
        d.AddTextField("email", "", Field.Store.YES);
        d.AddTextField("shortName", "", Field.Store.YES);
        // false.ToString() gives "False", the same casing collaborator booleans use, so a filter
        // such as isRemoved:False also matches workgroups.
        d.AddStringField("isConverted", false.ToString(), Field.Store.YES);
        d.AddStringField("isVirtualUser", false.ToString(), Field.Store.YES);
        d.AddStringField("isRemoved", false.ToString(), Field.Store.NO);
        d.AddStringField(Discriminator.Key, Discriminator.Value, Field.Store.YES);
        d.AddTextField("additionalEmails", string.Empty, Field.Store.YES);
        // Indexed as one exact term but not stored: it can filter results but cannot be read back
        // from hits.
        d.AddStringField("ownerUserId", source.OwnerUserId, Field.Store.NO);

        // Same field settings as collaborators, fed from the workgroup name; a null name is
        // indexed as empty text.
        var field = new Field("displayName.grams",
            source.Name ?? "",
            new FieldType
            {
                IsIndexed = true,
                IsTokenized = true,
                IsStored = false,
                StoreTermVectors = true
            });
        d.Add(field);

        return d;
    }
}
