/*
 * Turns a collaborator view into a Lucene document for the contacts index, with exact-match string
 * fields for ids and flags and analyzed text fields for names and emails.
 */
using Lucene.Net.Documents;
using Lucene.Net.Documents.Extensions;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

internal class CollaboratorDocumentTransformer : ITransformDocument<CollaboratorViewItem>
{
    public KeyValuePair<string, string> Discriminator => new KeyValuePair<string, string>("type", "collaborator");

    public Document Transform(CollaboratorViewItem source)
    {
        var d = new Document();

        d.AddStringField("id", source.CollaboratorId, Field.Store.YES);
        d.AddTextField("displayName", source.DisplayName ?? "", Field.Store.YES);
        d.AddTextField("email", source.EmailAddress ?? "", Field.Store.YES);
        d.AddTextField("shortName", source.ShortName ?? "", Field.Store.YES);
        // Flags are written with bool.ToString(), so queries must match "True" or "False" exactly.
        d.AddStringField("isConverted", source.IsConverted.ToString(), Field.Store.YES);
        d.AddStringField("isVirtualUser", source.IsVirtualUser.ToString(), Field.Store.YES);
        d.AddStringField("isRemoved", source.IsRemoved.ToString(), Field.Store.NO);
        d.AddStringField(Discriminator.Key, Discriminator.Value, Field.Store.YES);

        // Joining with spaces lets the email analyzer split the addresses into separate tokens; a
        // null list gives an empty field.
        var additionalEmails = string.Join(" ", source.AdditionalEmails ?? Enumerable.Empty<string>());
        d.AddTextField("additionalEmails", additionalEmails, Field.Store.YES);
        d.AddStringField("ownerUserId", source.OwnerUserId, Field.Store.NO);

        // Holds the same text as displayName but is analyzed as n-grams through the field mapping
        // in ContactsIndexBuilder; it is indexed with term vectors and not stored.
        var field = new Field("displayName.grams",
            source.DisplayName ?? "",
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
