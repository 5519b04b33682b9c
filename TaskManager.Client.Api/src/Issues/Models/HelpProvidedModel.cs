/*
 * A Range from true to true means validation accepts HelpProvided only when it is true.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

public class HelpProvidedModel
{
    [Range(typeof(bool), "true", "true")]
    public bool HelpProvided { get; set; }
}
