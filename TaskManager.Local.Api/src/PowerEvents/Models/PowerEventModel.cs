/*
 * Request body for a power event; Event must be present.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Local.Api.PowerEvents.Models;

public class PowerEventModel
{
    [Required] public string Event { get; set; }
}
