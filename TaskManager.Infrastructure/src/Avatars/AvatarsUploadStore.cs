/*
 * Holds pending avatar uploads as files in BasePath/avatars/upload inside the user profile.
 * SaveAsync writes a stream to a new random name and returns that name. The queue stores the name
 * in its row, and the processor later opens and deletes the file by that name. Opening a missing
 * file gives null, and deleting a missing file does nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Avatars
{
    public class AvatarsUploadStore : IAvatarsUploadStore
    {
        readonly string _basePath;

        public AvatarsUploadStore(UserProfile profile)
        {
            _basePath = Path.Combine(profile.BasePath, "avatars", "upload");

            // Errors while creating the folder are swallowed, so they only surface when a file is
            // later written.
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

        public async Task<string> SaveAsync(Stream stream)
        {
            // Format "N" gives 32 hex digits with no hyphens, so each save gets a fresh file name.
            var fileName = Guid.NewGuid().ToString("N");
            var destinationPath = Path.Combine(_basePath, fileName);

            using var fileStream = File.Create(destinationPath);

            // Copies from the source stream's current position to its end.
            await stream.CopyToAsync(fileStream);

            return fileName;
        }

        public Stream OpenRead(string fileName)
        {
            // Only the last path segment is used, so lookups stay inside the upload folder.
            var sourcePath = Path.Combine(_basePath, Path.GetFileName(fileName));

            if (!File.Exists(sourcePath))
            {
                return null;
            }

            return File.OpenRead(sourcePath);
        }

        public void Delete(string fileName)
        {
            var sourcePath = Path.Combine(_basePath, fileName);

            // A missing file is a no-op and delete errors are ignored, so calling this twice for
            // the same name is harmless.
            if (!File.Exists(sourcePath))
            {
                return;
            }

            try
            {
                File.Delete(sourcePath);
            }
            catch
            {
                // ignored
            }
        }
    }
}
