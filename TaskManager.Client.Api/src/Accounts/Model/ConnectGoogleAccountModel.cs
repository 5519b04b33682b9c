/*
 * Google connect input, bound from the query string by the GET connect action and also accepted by
 * the POST action.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TaskManager.Client.Api.Accounts.Model;

public class ConnectGoogleAccountModel: IValidatableObject
{
    public string AccessToken { get; set; }
    public string Code { get; set; }
    public string IdToken { get; set; }
    public string RegistrationCode { get; set; }

    public string KnownLanguage { get; set; }
    public string TimeZone { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Passes when any one of the four credential fields is non-blank. When all four are blank,
        // a single error is returned, attached to AccessToken, Code and RegistrationCode.
        if (string.IsNullOrWhiteSpace(AccessToken) && string.IsNullOrWhiteSpace(Code) && string.IsNullOrWhiteSpace(RegistrationCode) && string.IsNullOrWhiteSpace(IdToken))
        {
            return new[] { new ValidationResult("AccessToken or Code or RegistrationCode must be provided", 
                new[] { nameof(AccessToken), nameof(Code), nameof(RegistrationCode) }) };
        }
        return Enumerable.Empty<ValidationResult>();
    }
}
