/*
 * Hands out one Lucene MMapDirectory per user and index name. It caches them in a static map of
 * per-user factories, so every instance for the same user shares the same directories. Create
 * looks up or builds the user's factory, which then looks up or builds the directory. Both steps
 * do a lock-free read and then a locked re-check, so two threads never create duplicates. Release
 * drops the user's factory, then clears write locks and disposes its directories in the
 * background.
 */
using System.Collections.Concurrent;
using Lucene.Net.Store;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Infrastructure.Fulltext.Indexation;
using Directory = Lucene.Net.Store.Directory;

namespace TaskManager.Infrastructure.Fulltext.Common;

public class IndexDirectoryFactory : ICreateDocumentDirectory, IReleaseDocumentDirectory
{
    /// <summary>
    /// Keeps the profile it was built with, so a user's directories live under the base path of
    /// whichever profile first reached GetUserSpecificFactory.
    /// </summary>
    private class UserSpecificIndexDirectoryFactory
    {
        private readonly UserProfile _profile;
        private readonly object _syncRoot;
        private ConcurrentDictionary<string, Directory> _directories;

        public UserSpecificIndexDirectoryFactory(UserProfile profile)
        {
            _profile = profile;
            _directories = new ConcurrentDictionary<string, Directory>();
            _syncRoot = new object();
        }

        public Directory Create(IFulltextIndex index)
        {
            Directory? directory = null;

            if (_directories.TryGetValue(index.Name, out directory)) return directory;

            lock (_syncRoot)
            {
                if (_directories.TryGetValue(index.Name, out directory)) return directory;

                // The path is BasePath/fulltext/index name; for example, the "contacts" index goes
                // to BasePath/fulltext/contacts.
                directory = new MMapDirectory(Path.Combine(_profile.BasePath, "fulltext", index.Name));

                _directories.TryAdd(index.Name, directory);

                return directory;
            }
        }

        /// <summary>
        /// Each key is removed before its directory is disposed, so a concurrent Create builds a
        /// new directory instead of returning a disposed one; errors from any directory are
        /// swallowed so the rest still close.
        /// </summary>
        public Task Release()
        {
            return Task.Run(() =>
            {
                foreach (var key in _directories.Keys.ToList())
                {
                    if (_directories.TryRemove(key, out Directory? directory))
                        try
                        {
                            directory.GetLockID();

                            // Clear the write.lock file
                            directory.ClearLock("write.lock");

                            // Close the directory
                            directory.Dispose();
                        }
                        catch
                        {
                            // ignored
                        }
                }
            });
        }
    }

    #region Thread-safe singleton factory

    private static readonly ConcurrentDictionary<Id<Domain.Users.User>, UserSpecificIndexDirectoryFactory> Factories;
    private static readonly object SyncRoot;

    static IndexDirectoryFactory()
    {
        SyncRoot = new object();
        Factories = new ConcurrentDictionary<Id<Domain.Users.User>, UserSpecificIndexDirectoryFactory>();
    }

    #endregion

    private readonly UserProfile _profile;

    public IndexDirectoryFactory(UserProfile profile)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(profile, "profile");
        _profile = profile;
    }

    public Directory Create(IFulltextIndex index)
    {
        var factory = GetUserSpecificFactory(_profile);

        return factory.Create(index);
    }

    private static UserSpecificIndexDirectoryFactory GetUserSpecificFactory(UserProfile profile)
    {
        UserSpecificIndexDirectoryFactory? factory;

        if (Factories.TryGetValue(profile.UserId, out factory)) return factory;

        lock (SyncRoot)
        {
            if (!Factories.TryGetValue(profile.UserId, out factory))
            {
                factory = new UserSpecificIndexDirectoryFactory(profile);
                Factories.TryAdd(profile.UserId, factory);
            }

            return factory;
        }
    }

    public async Task Release()
    {
        // Removing the factory first means a Create for this user during the release starts a
        // fresh factory instead of reusing the one being closed.
        if (Factories.TryRemove(_profile.UserId, out UserSpecificIndexDirectoryFactory? factory))
        {
            await factory.Release();
            Factories.TryRemove(_profile.UserId, out factory);
        }
    }
}
