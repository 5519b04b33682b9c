/*
 * Hands out cached Lucene index writers for each user and entity type. It can also dispose those
 * writers, delete the index files, or clear leftover write locks. The outer factory keeps a static
 * map keyed by the profile's user id and creates each user's inner factory once, under a
 * double-checked lock. The inner factory caches a single writer list, opened over every directory
 * the index builder describes. The static maps exist per closed generic type, so each entity type
 * has its own per-user caches.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Fulltext.Common;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public class DocumentWritersFactory<TEntity> : ICreateDocumentWriters<TEntity>, IDestroyDocumentWriters<TEntity>, IDestroyIndex<TEntity>, IClearIndexWritersLocks<TEntity>
	{
		private class UserSpecificDocumentWritersFactory
		{
			/// <summary>
			/// The key is only the entity type name, so each inner factory holds at most one writer
			/// list; separation by user comes from the outer map.
			/// </summary>
			private static string BuildWriterKey()
			{
				return typeof(TEntity).Name;
			}

			private readonly ICreateDocumentDirectory _directoryFactory;
			private readonly IBuildIndexes<TEntity> _indexesBuilder;
			private readonly ConcurrentDictionary<string, IEnumerable<IndexWriter>> _writers;

			private readonly object _syncRoot;

			public UserSpecificDocumentWritersFactory(
				ICreateDocumentDirectory directoryFactory,
				IBuildIndexes<TEntity> indexesBuilder)
			{
				_directoryFactory = directoryFactory;
				_indexesBuilder = indexesBuilder;

				_writers = new ConcurrentDictionary<string, IEnumerable<IndexWriter>>();

				_syncRoot = new object();
			}

			public IEnumerable<IndexWriter> Create()
			{
				string key = BuildWriterKey();
				IEnumerable<IndexWriter> result;
				// This lookup skips the lock for the common case. The recheck under the lock stops
				// two racing threads from both opening writers on the same directories, where the
				// second writer would fail to get the write lock.
				if (_writers.TryGetValue(key, out result))
				{
					return result;
				}

				lock (_syncRoot)
				{
					if (!_writers.TryGetValue(key, out result))
					{
						var writers = new List<IndexWriter>();
						List<DirectoryConfiguration> indexDirectories = GetIndexDirectoriesConfigurations();
						foreach (DirectoryConfiguration indexDirectory in indexDirectories)
						{
							// Opens one writer per index definition, in the builder's order, each
							// with that definition's analyzer and Lucene 4.8 settings.
							writers.Add(new IndexWriter(indexDirectory.Directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, indexDirectory.Analyzer)));
						}

						result = writers;

						_writers.TryAdd(key, result);
					}
					return result;
				}
			}

			/// <summary>
			/// Disposes every cached writer, waiting for merges, and swallows failures so one
			/// broken writer doesn't stop the rest. The list stays in the dictionary, because the
			/// outer DestroyWriters discards this whole instance.
			/// </summary>
			public void DestroyWriters()
			{
				lock (_syncRoot)
				{
					foreach (IndexWriter indexWriter in _writers.Values.SelectMany(x => x))
					{
						try
						{
							indexWriter.Dispose(true);
						}
						catch
						{ }
					}
				}
			}

			public void ClearLock()
			{
				// Throws if this instance ever created writers. After the outer DestroyWriters, a
				// new, empty instance is made for the user, so the check then passes.
				if (!_writers.IsEmpty)
				{
					throw new InvalidOperation("There are opened writers. Close them before clearing lock.");
				}

				lock (_syncRoot)
				{
					List<DirectoryConfiguration> indexDirectories = GetIndexDirectoriesConfigurations();
					foreach (DirectoryConfiguration indexDirectory in indexDirectories)
					{
						// Removing the write lock lets a new IndexWriter obtain it on this
						// directory.
						indexDirectory.Directory.ClearLock(IndexWriter.WRITE_LOCK_NAME);
					}
				}
			}

			public void DestroyIndex()
			{
				string key = BuildWriterKey();
				lock (_syncRoot)
				{
					// Cached writers are removed and disposed first, so their files are closed
					// before deletion and the next Create opens new writers instead of returning
					// this list.
					if (_writers.Remove(key, out IEnumerable<IndexWriter> indexWriters))
					{
						foreach (var indexWriter in indexWriters)
						{
							indexWriter.Dispose();
						}
					}

					List<DirectoryConfiguration> indexDirectories = GetIndexDirectoriesConfigurations();
					foreach (DirectoryConfiguration indexDirectory in indexDirectories)
					{
						// A memory-mapped directory whose folder does not exist yet has nothing to
						// delete, so it is skipped.
						if (indexDirectory.Directory is MMapDirectory mMapIndexDirectory
							&& !mMapIndexDirectory.Directory.Exists)
						{
							continue;
						}
						foreach (var markedForDeletionFileName in indexDirectory.Directory.ListAll())
						{
							indexDirectory.Directory.DeleteFile(markedForDeletionFileName);
						}
					}
				}
			}

			/// <summary>
			/// Rebuilt on every call, pairing the directory created for each index definition with
			/// that definition's analyzer.
			/// </summary>
			private List<DirectoryConfiguration> GetIndexDirectoriesConfigurations()
			{
				var result = new List<DirectoryConfiguration>();
				foreach (IFulltextIndex indexDefinition in _indexesBuilder.Build())
				{
					result.Add(new DirectoryConfiguration(_directoryFactory.Create(indexDefinition), indexDefinition.Analyzer));
				}
				return result;
			}
		}

		private readonly ICreateDocumentDirectory _directoryFactory;
		private readonly IBuildIndexes<TEntity> _indexesBuilder;

		private readonly UserProfile _profile;

		/// <summary>
		/// Static, so every instance for the same TEntity shares one inner factory per user,
		/// whichever profile object it was built with.
		/// </summary>
		private static readonly ConcurrentDictionary<Id<User>, UserSpecificDocumentWritersFactory> Factories;

		private static readonly object SyncRoot = new object();

		static DocumentWritersFactory()
		{
			Factories = new ConcurrentDictionary<Id<User>, UserSpecificDocumentWritersFactory>();
		}

		public DocumentWritersFactory(
			UserProfile profile,
			ICreateDocumentDirectory directoryFactory,
			IBuildIndexes<TEntity> indexesBuilder)
		{
			Assert.ArgumentNotNull<ArgumentRequired>(profile, nameof(profile));

			_profile = profile;
			_directoryFactory = directoryFactory;
			_indexesBuilder = indexesBuilder;
		}

		public IEnumerable<IndexWriter> Create()
		{
			return GetUserSpecificFactory(_profile.UserId).Create();
		}

		public void DestroyWriters()
		{
			// Removing the entry before disposing means the next call for this user gets a fresh
			// inner factory with no cached writers.
			if (Factories.TryRemove(_profile.UserId, out UserSpecificDocumentWritersFactory factory))
			{
				factory.DestroyWriters();
			}
		}

		public void ClearLock()
		{
			GetUserSpecificFactory(_profile.UserId).ClearLock();
		}

		public void DestroyIndex()
		{
			GetUserSpecificFactory(_profile.UserId).DestroyIndex();
		}

		/// <summary>
		/// The recheck under SyncRoot keeps two first callers for one user from creating separate
		/// inner factories with separate writer caches.
		/// </summary>
		private UserSpecificDocumentWritersFactory GetUserSpecificFactory(Id<User> userId)
		{
			if (Factories.TryGetValue(userId, out UserSpecificDocumentWritersFactory factory))
			{
				return factory;
			}
			lock (SyncRoot)
			{
				if (!Factories.TryGetValue(userId, out factory))
				{
					factory = new UserSpecificDocumentWritersFactory(_directoryFactory, _indexesBuilder);

					Factories.TryAdd(userId, factory);
				}
				return factory;
			}
		}
	}
}
