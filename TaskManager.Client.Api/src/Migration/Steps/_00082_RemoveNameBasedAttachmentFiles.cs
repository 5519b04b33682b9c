/*
 * Deletes attachment files whose names don't follow the numeric scheme, only when running as the
 * local API. Under the profile's base path, a file in "attachments" is kept only if its whole name
 * parses as a long. A file in "attachments/thumbnails" is kept only if its name matches
 * digits_digitsxdigits. Each directory is handled by the same helper, which skips missing folders
 * and keeps going when a delete throws.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TaskManager.Application;
using TaskManager.Common;

namespace TaskManager.Client.Api.Migration.Steps
{
    public class _00082_RemoveNameBasedAttachmentFiles : IMigrationStep
    {
        private static readonly Regex ThumbnailFileNameRegex = new Regex(@"^\d+_\d+x\d+$");
        private readonly UserProfile _userProfile;
        public _00082_RemoveNameBasedAttachmentFiles(UserProfile userProfile)
        {
            _userProfile = userProfile;
        }

        public void Migrate(ApplicationInfo applicationInfo)
        {
            if (applicationInfo.Name != PingApplications.LocalApi)
            {
                return;
            }

            var attachmentsPath = Path.Combine(_userProfile.BasePath, "attachments");
            // File names include any extension, so "42" is kept while "42.png" and "photo.jpg" are
            // deleted.
            RemoveFiles(attachmentsPath, fileName => !long.TryParse(fileName, out _));
            // Example: "42_64x64" is kept, while "42_64x64.png" and "42.png" are deleted.
            RemoveFiles(Path.Combine(attachmentsPath, "thumbnails"), fileName => !ThumbnailFileNameRegex.IsMatch(fileName));
        }

        private static void RemoveFiles(string directoryPath, Func<string, bool> isLegacyFileName)
        {
            // A missing directory means there is nothing to clean, so the step ends without error.
            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            // Only the top-level files are enumerated, so the first call never reaches the
            // thumbnails subfolder.
            foreach (var filePath in Directory.EnumerateFiles(directoryPath))
            {
                if (!isLegacyFileName(Path.GetFileName(filePath)))
                {
                    continue;
                }

                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    // Cleanup is best-effort. Continue instead of failing startup on one bad file.
                }
            }
        }
	}
}
