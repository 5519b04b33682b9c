/*
 * A database-backed queue of pending avatar uploads, kept per user and accessed with Dapper on the
 * avatars_upload_queue table. The push methods copy a local file into the upload store, then
 * insert a row with a generated id, the stored file name, the profile's user id and, for
 * workgroups, the workgroup id. FetchNext returns the row with the lowest Id for that user, and
 * Remove deletes a row by id and user. Every query is limited to the profile's user.
 */
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Dapper;
using TaskManager.Application;
using TaskManager.Application.Users.Avatars;
using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.Avatars
{
    public class UploadAvatarsQueue : IUploadAvatarsQueue
    {
        /// <summary>
        /// 25 × 1024 × 1024 = 26,214,400 bytes. A file of exactly that size is accepted, and one
        /// byte more is rejected.
        /// </summary>
        const int AvatartMaxSize = 25 * 1024 * 1024;

        readonly IDbConnection _db;
        readonly IAvatarsUploadStore _avatarsUploadStore;
        readonly IGenerateIdentifier _idGenerator;
        readonly UserProfile _userProfile;

        public UploadAvatarsQueue(IDbConnection db, IAvatarsUploadStore avatarsUploadStore,
            IGenerateIdentifier idGenerator, UserProfile userProfile)
        {
            _db = db;
            _avatarsUploadStore = avatarsUploadStore;
            _idGenerator = idGenerator;
            _userProfile = userProfile;
        }

        public async Task PushForUserAsync(string filePath)
        {
            // A path that does not exist is silently ignored, and nothing is queued.
            if (!File.Exists(filePath))
            {
                return;
            }

            using var fileStream = File.OpenRead(filePath);

            // The size is checked before anything is copied, so a file that is too large leaves no
            // temp file and no row.
            if (fileStream.Length > AvatartMaxSize)
            {
                throw new AvatarSizeException();
            }

            // The file is saved before the insert, so a row always names a file that was written.
            var fileName = await _avatarsUploadStore.SaveAsync(fileStream);

            var id = _idGenerator.Next();

            await _db.ExecuteAsync("INSERT INTO avatars_upload_queue (Id, FileName, UserId) VALUES (@id, @fileName, @userId)",
                new { id = id, fileName = fileName, userId = _userProfile.UserId.Value });
        }

        public async Task PushForWorkgroupAsync(string workgroupId, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            using var fileStream = File.OpenRead(filePath);

            if (fileStream.Length > AvatartMaxSize)
            {
                throw new AvatarSizeException();
            }

            var fileName = await _avatarsUploadStore.SaveAsync(fileStream);

            var id = _idGenerator.Next();

            // Same steps as the user push, but the stored workgroup id later makes the processor
            // set the workgroup's avatar instead of the user's.
            await _db.ExecuteAsync(
                "INSERT INTO avatars_upload_queue (Id, FileName, UserId, WorkgroupId) VALUES (@id, @fileName, @userId, @workgroupId)",
                new { id = id, fileName = fileName, userId = _userProfile.UserId.Value, workgroupId = workgroupId });
        }

        public AvatarUploadQueueItem FetchNext()
        {
            // ORDER BY Id with LIMIT 1 picks the oldest entry by Id. QuerySingleOrDefault gives
            // null when the user has no rows.
            var res = _db.QuerySingleOrDefault("SELECT * FROM avatars_upload_queue WHERE UserId = @userId ORDER BY Id ASC LIMIT 1",
                new { userId = _userProfile.UserId.Value });

            if (res == null)
            {
                return null;
            }

            // The dynamic row's columns are copied into typed locals. WorkgroupId is null for user
            // avatars.
            long id = res.Id;
            string fileName = res.FileName;
            string userId = res.UserId;
            string workgroupId = res.WorkgroupId;

            return new AvatarUploadQueueItem(id, fileName, userId) { WorkgroupId = workgroupId };
        }

        public void Remove(AvatarUploadQueueItem item)
        {
            // Filtering by user id as well means a row that belongs to another user is never
            // deleted here.
            _db.Execute("DELETE FROM avatars_upload_queue WHERE Id = @id and userId = @userId",
                new { id = item.Id, userId = _userProfile.UserId.Value });
        }
    }
}
