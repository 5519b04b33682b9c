/*
 * Plain settable holder for a field's value, its stored flag and its value type.
 */
namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public class IndexDocumentField
	{
		public IndexDocumentField() { }

		public string Value { get; set; }

		public bool Stored { get; set; }

		public string ValueType { get; set; }
	}
}
