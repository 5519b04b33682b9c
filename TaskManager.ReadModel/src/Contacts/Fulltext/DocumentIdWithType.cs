/*
 * Id and type of one full-text hit; Type is compared against "collaborator" and "workgroup".
 */
using TaskManager.Common.Fulltext;

namespace TaskManager.ReadModel.Contacts.Fulltext
{
    public class DocumentIdWithType : IDocumentIdWithType
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }
}
