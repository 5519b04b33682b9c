/*
 * Request body for looking up users by e-mail (required, at most 200 characters), with paging
 * applied after the lookup.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Fulltext.Search.Models
{
    public class UsersQueryModel
    {
        [Required]
        [StringLength(200)]
        public string Email { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
