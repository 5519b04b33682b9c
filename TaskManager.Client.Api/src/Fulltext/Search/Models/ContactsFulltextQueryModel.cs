/*
 * Request body for contact full-text search, with the same checks as the collaborator model: a
 * required query of at most 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Fulltext.Search.Models
{
    public class ContactsFulltextQueryModel
    {
        [Required]
        [StringLength(200)]
        public string Query { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public bool OnlyRealUsers { get; set; }
    }
}
