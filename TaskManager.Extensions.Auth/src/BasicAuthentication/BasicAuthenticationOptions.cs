using Microsoft.AspNetCore.Authentication;

namespace TaskManager.Extensions.Auth.BasicAuthentication
{
    /// <summary>
    /// Параметры базовой авторизации
    /// </summary>
    public class BasicAuthenticationOptions : AuthenticationSchemeOptions
    {
        public BasicAuthenticationOptions()
        {

        }

        /// <summary>
        /// Домен, по которому в middleware параметрах будет отправляться запрос basic авторизации
        /// </summary>
        public string Realm { get; set; }

        /// <summary>
        /// The handler rejects every request while either value is blank. The middleware does so
        /// only when a value is null.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
