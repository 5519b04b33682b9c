/*
 * Apple connect request whose Validate method adds cross-field rules that attributes cannot
 * express.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TaskManager.Client.Api.Accounts.Model;

public class ConnectAppleAccountModel: IValidatableObject
{
    public string IdentityToken { get; set; }
    public string Code { get; set; }
    public string RegistrationCode { get; set; }
    public string KnownLanguage { get; set; }
    public string TimeZone { get; set; }
    public string Name { get; set; }
    public string AppleClientId { get; set; }
    
    /// <summary>
    /// Whitespace-only values count as absent, both in these flags and in Validate.
    /// </summary>
    public bool RegistrationCodeProvided => !string.IsNullOrWhiteSpace(RegistrationCode);
    public bool IdentityTokenProvided => !string.IsNullOrWhiteSpace(IdentityToken);
    
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // At least one of IdentityToken, Code or RegistrationCode must be non-blank; otherwise a
        // single error is returned.
        if (string.IsNullOrWhiteSpace(IdentityToken) && string.IsNullOrWhiteSpace(Code) && string.IsNullOrWhiteSpace(RegistrationCode))
        {
            return new[] { new ValidationResult("IdentityToken or Code or RegistrationCode must be provided", 
                new[] { nameof(IdentityToken), nameof(Code), nameof(RegistrationCode) }) };
        }

        // With an IdentityToken present, this rule fails only when Code and Name are both blank;
        // supplying either one passes it.
        if (!string.IsNullOrWhiteSpace(IdentityToken) && string.IsNullOrWhiteSpace(Code) && string.IsNullOrWhiteSpace(Name))
        {
            return new[] { new ValidationResult("With IdentityToken there must be also Code and ame provided", 
                new[] { nameof(IdentityToken), nameof(Code), nameof(RegistrationCode) }) };
        }

        return Enumerable.Empty<ValidationResult>();
    }
}
