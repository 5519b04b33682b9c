/*
 * Code-exchange input. The attributes map snake_case names such as redirect_uri and client_id for
 * both form posts and Newtonsoft JSON; only ClientSecret and KnownLanguage are optional.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace TaskManager.Client.Api.Accounts.Model;

public class ConnectModel
{
    [Required]
    public string Code { get; set; }
    [Required]
    [JsonProperty("redirect_uri")]
    [FromForm(Name = "redirect_uri")]
    public string RedirectUri { get; set; }

    [Required]
    [JsonProperty("client_id")]
    [FromForm(Name = "client_id")]
    public string ClientId { get; set; }
        
    [JsonProperty("client_secret")]
    [FromForm(Name = "client_secret")]
    public string ClientSecret { get; set; }
        
    public string KnownLanguage { get; set; }
}
