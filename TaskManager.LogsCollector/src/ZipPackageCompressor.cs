/*
 * Zips a package folder into a sibling .zip file, deletes the folder, and returns a package that
 * points at the zip.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Extensions.Logging;

namespace TaskManager.LogsCollector
{
    internal class ZipPackageCompressor : ICompressLogsPackage
    {
        private class ZippedLogsPackage : ILogsPackage
        {
            public ZippedLogsPackage(string name, string fullName)
            {
                Name = name;
                FullName = fullName;
            }

            public string Name { get; }

            public string FullName { get; }
        }

        /// <summary>
        /// Example: FullName /data/packages/abc gives /data/packages/abc.zip with the same Name. A
        /// failure to delete the folder is ignored, so the zip is still returned, while an error
        /// creating the zip propagates.
        /// </summary>
        public ILogsPackage Compress(ILogsPackage package)
        {
            var packagePath = $"{package.FullName}.zip";

            ZipFile.CreateFromDirectory(package.FullName, packagePath);

            try
            {
                Directory.Delete(package.FullName, true);
            }
            catch (Exception)
            {
            }

            return new ZippedLogsPackage(package.Name, packagePath);
        }
    }
}
