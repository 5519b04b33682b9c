/*
 * Request body for issue search: a single required query of at most 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Fulltext.Search.Models
{
    public class IssuesFulltextQueryModel
    {
        [Required]
        [StringLength(200)]
        public string Query { get; set; }
    }
}
