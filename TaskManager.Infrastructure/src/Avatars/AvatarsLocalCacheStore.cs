/*
 * Keeps avatar image files in a cache folder, BasePath/avatars/cache, inside the given user
 * profile. The constructor creates that folder if it is missing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Avatars
{
    public class AvatarsLocalCacheStore : IAvatarsLocalCacheStore
    {
        readonly string _basePath;

        public AvatarsLocalCacheStore(UserProfile profile)
        {
            _basePath = Path.Combine(profile.BasePath, "avatars", "cache");

            // A failure to create the folder is swallowed, so the error only shows up later when
            // File.Create throws.
            if (!Directory.Exists(_basePath))
            {
                try
                {
                    Directory.CreateDirectory(_basePath);
                }
                catch
                {
                    // ignored
                }
            }
        }

        public async Task SaveAsync(Stream stream, string fileName)
        {
            var destinationPath = Path.Combine(_basePath, fileName);

            // File.Create replaces any existing file with the same name.
            using var fileStream = File.Create(destinationPath);

            await stream.CopyToAsync(fileStream);
        }

        public Stream OpenRead(string fileName)
        {
            // Path.GetFileName keeps only the last segment, so "a/b.jpg" is read as "b.jpg" inside
            // the cache folder.
            var sourcePath = Path.Combine(_basePath, Path.GetFileName(fileName));

            if (!File.Exists(sourcePath))
            {
                // A missing file gives null rather than an exception, so callers must check the
                // result.
                return null;
            }

            return File.OpenRead(sourcePath);
        }
    }
}
