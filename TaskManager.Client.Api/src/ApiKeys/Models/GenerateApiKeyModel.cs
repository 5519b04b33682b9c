/*
 * Request body that names a new API key; Name is required.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.ApiKeys.Models;

public class GenerateApiKeyModel
{
    [Required]
    public string Name { get; set; }
}
