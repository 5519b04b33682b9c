/*
 * Request body for adding a watcher: a required collaborator with user id, email and display
 * names, plus an optional avatar path and variant.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Domain.Users;
using TaskManager.Common;

namespace TaskManager.Client.Api.IssueWatchers.Models
{
    public class AddWatcherModel
    {
        /// <summary>
        /// Required makes a body without Watcher fail ModelState, which the controller answers with
        /// 400.
        /// </summary>
        [Required]
        public CollaboratorModel Watcher { get; set; }
        
        public class CollaboratorModel
        {
            public Id<User> UserId { get; set; }

            public string Email { get; set; }

            public string DisplayName { get; set; }

            public string OriginalDisplayName { get; set; }

            public string? AvatarPath { get; set; }

            public string? AvatarVariant { get; set; }
        }
    }
}
