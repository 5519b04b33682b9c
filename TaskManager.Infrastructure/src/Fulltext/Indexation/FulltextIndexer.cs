/*
 * Base class for indexers that apply the same changes to every writer they were given, replacing
 * or deleting documents by query or by term. Each operation handles one writer completely,
 * flushing and committing it before moving to the next. A failure partway through therefore leaves
 * the earlier writers already committed. Dispose flushes, commits and disposes every writer, and
 * does this only once.
 */
using System;
using System.Collections.Generic;

using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public abstract class FulltextIndexer : IDisposable
	{
		private bool _disposed;

		private readonly IEnumerable<IndexWriter> _documentWriters;

		protected FulltextIndexer(
			IEnumerable<IndexWriter> documentWriters)
		{
			_documentWriters = documentWriters;
		}

		public virtual void DeleteAll()
		{
			foreach (IndexWriter documentWriter in _documentWriters)
			{
				documentWriter.DeleteAll();
			}
		}

		/// <summary>
		/// Acts as an upsert: the selector gives the query that matches the old copy, which is
		/// deleted before the new copy is added. For example, 3 documents and 2 writers give 6
		/// delete/add pairs and 2 commits.
		/// </summary>
		protected void Index(
			Func<Document, Query> documentSelector,
			IReadOnlyCollection<Document> documents)
		{
			foreach (IndexWriter documentWriter in _documentWriters)
			{
				foreach (Document document in documents)
				{
					documentWriter.DeleteDocuments(documentSelector(document));
					documentWriter.AddDocument(document);
				}
				// Applies buffered deletes without triggering merges, then commits so new readers
				// see the changes.
				documentWriter.Flush(false, true);
				documentWriter.Commit();
			}
		}

		/// <summary>
		/// Same as the query overload, except old copies are matched by an exact term.
		/// </summary>
		protected void Index(
			Func<Document, Term> documentSelector,
			IReadOnlyCollection<Document> documents)
		{
			foreach (IndexWriter documentWriter in _documentWriters)
			{
				foreach (Document document in documents)
				{
					documentWriter.DeleteDocuments(documentSelector(document));
					documentWriter.AddDocument(document);
				}
				documentWriter.Flush(false, true);
				documentWriter.Commit();
			}
		}

		/// <summary>
		/// A selector that matches nothing has no effect; every writer is still flushed and
		/// committed.
		/// </summary>
		protected void Delete(
			IReadOnlyCollection<Query> documentsSelectors)
		{
			foreach (IndexWriter documentWriter in _documentWriters)
			{
				foreach (Query documentSelector in documentsSelectors)
				{
					documentWriter.DeleteDocuments(documentSelector);
				}
				documentWriter.Flush(false, true);
				documentWriter.Commit();
			}
		}

		protected void Delete(
			IReadOnlyCollection<Term> documentsSelectors)
		{
			foreach (IndexWriter documentWriter in _documentWriters)
			{
				foreach (Term documentSelector in documentsSelectors)
				{
					documentWriter.DeleteDocuments(documentSelector);
				}
				documentWriter.Flush(false, true);
				documentWriter.Commit();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				// Closes the writers that were passed in, after a final flush and commit, since
				// this class was handed them rather than creating them.
				foreach (IndexWriter documentWriter in _documentWriters)
				{
					documentWriter.Flush(false, true);
					documentWriter.Commit();
					documentWriter.Dispose();
				}
			}

			_disposed = true;
		}
	}
}
