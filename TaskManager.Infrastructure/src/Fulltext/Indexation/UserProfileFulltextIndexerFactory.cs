/*
 * Keeps one child DI scope and one indexer per user, in static maps shared by every instance of
 * the same closed generic type. Indexers are handed out through the subclass's PooledIndexer. Each
 * scope starts from the parent with user and background-service registrations. The scope's writer
 * factory supplies the writer list that goes to the indexer's constructor. Every change to the
 * maps happens under one SyncRoot.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Autofac;

using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Fulltext;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Infrastructure.Fulltext.Indexation
{
	public abstract class UserProfileFulltextIndexerFactory<TEntity, TIndexer>
		where TIndexer : class, IFulltextIndexer
	{
		private readonly ILifetimeScope _parentScope;
		private static readonly ConcurrentDictionary<Id<User>, ILifetimeScope> ScopesByUser;
		private static readonly ConcurrentDictionary<Id<User>, TIndexer> Indexers;

		private static readonly object SyncRoot = new object();

		static UserProfileFulltextIndexerFactory()
		{
			ScopesByUser = new ConcurrentDictionary<Id<User>, ILifetimeScope>();
			Indexers = new ConcurrentDictionary<Id<User>, TIndexer>();
		}

		/// <summary>
		/// Receives the cached indexer on every hand-out, so the subclass decides what callers
		/// actually get.
		/// </summary>
		protected abstract TIndexer PooledIndexer(TIndexer indexer);

		public UserProfileFulltextIndexerFactory(ILifetimeScope parentScope)
		{
			_parentScope = parentScope;
		}

		public TIndexer CreateForUser(UserProfile profile)
		{
			// This lookup skips the lock; the recheck inside the lock keeps concurrent first calls
			// for one user from building two indexers.
			if (!Indexers.TryGetValue(profile.UserId, out TIndexer indexer))
			{
				lock (SyncRoot)
				{
					if (!Indexers.TryGetValue(profile.UserId, out indexer))
					{
						// A scope can exist without an indexer, so it is reused rather than
						// started again.
						if (!ScopesByUser.TryGetValue(profile.UserId, out ILifetimeScope scope))
						{
							scope = _parentScope.BeginLifetimeScope(c =>
							{
								c.SetupUserScopeServices(profile);
								c.SetupBackgroundServiceServices();
							});
							ScopesByUser.TryAdd(profile.UserId, scope);
						}

						ICreateDocumentWriters<TEntity> documentWritersFactory = scope.Resolve<ICreateDocumentWriters<TEntity>>();
						indexer = scope.Resolve<TIndexer>(
							TypedParameter.From(documentWritersFactory.Create()));

						Indexers.TryAdd(profile.UserId, indexer);
					}
				}
			}

			return PooledIndexer(indexer);
		}

		public void DestroyForUser(UserProfile profile)
		{
			// Order is writers, then indexer, then scope. Each step swallows its own exceptions,
			// so a failure still lets both map entries be removed.
			lock (SyncRoot)
			{
				if (ScopesByUser.TryGetValue(profile.UserId, out ILifetimeScope scope))
				{
					try
					{
						IDestroyDocumentWriters<TEntity> writersCleaner = scope.Resolve<IDestroyDocumentWriters<TEntity>>();
						writersCleaner.DestroyWriters();
					}
					catch
					{ }
				}

				if (Indexers.Remove(profile.UserId, out TIndexer indexer))
				{
					try
					{
						indexer?.Dispose();
					}
					catch
					{ }
					finally
					{
						indexer = default;
					}
				}

				if (ScopesByUser.Remove(profile.UserId, out scope))
				{
					try
					{
						scope?.Dispose();
					}
					catch
					{ }
					finally
					{
						scope = default;
					}
				}
			}
		}

		/// <summary>
		/// Unlike DestroyForUser, disposal errors here propagate, and the index files are wiped
		/// before the new writers are created.
		/// </summary>
		public TIndexer CreateIndexRebuilderForUser(UserProfile profile)
		{
			TIndexer indexer;

			lock (SyncRoot)
			{
				if (Indexers.Remove(profile.UserId, out indexer))
				{
					indexer?.Dispose();
					indexer = default;
				}
				if (ScopesByUser.Remove(profile.UserId, out ILifetimeScope scope))
				{
					scope?.Dispose();
					scope = default;
				}

				scope = _parentScope.BeginLifetimeScope(c =>
				{
					c.SetupUserScopeServices(profile);
					c.SetupBackgroundServiceServices();
				});

				ScopesByUser.TryAdd(profile.UserId, scope);

				IDestroyIndex<TEntity> indexCleaner = scope.Resolve<IDestroyIndex<TEntity>>();
				// Must run before Create: it deletes every file in the index directories and drops
				// the writer factory's cached list, so Create opens new writers on empty
				// directories.
				indexCleaner.DestroyIndex();

				ICreateDocumentWriters<TEntity> documentWritersFactory = scope.Resolve<ICreateDocumentWriters<TEntity>>();
				indexer = scope.Resolve<TIndexer>(
					TypedParameter.From(documentWritersFactory.Create()));

				Indexers.TryAdd(profile.UserId, indexer);
			}

			return PooledIndexer(indexer);
		}
	}
}
