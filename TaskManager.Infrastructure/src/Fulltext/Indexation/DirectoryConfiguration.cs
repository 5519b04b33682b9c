/*
 * Pairs a Lucene directory with the analyzer to use when a writer is opened on it; both are set
 * once in the constructor.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Store;
using Directory = Lucene.Net.Store.Directory;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public class DirectoryConfiguration
	{
		public Directory Directory { get; }

		public Analyzer Analyzer { get; }

		public DirectoryConfiguration(Directory directory, Analyzer analyzer)
		{
			Directory = directory;
			Analyzer = analyzer;
		}
	}
}
