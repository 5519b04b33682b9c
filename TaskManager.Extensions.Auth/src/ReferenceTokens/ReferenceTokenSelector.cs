namespace TaskManager.Extensions.Auth.ReferenceTokens
{
    /// <summary>
    /// Флаг определения токена, является ли он прямым токеном или ссылочным
    /// </summary>
    public static class ReferenceTokenSelector
    {
        /// <summary>
        /// Флаг определения токена, является ли он прямым токеном или ссылочным
        /// </summary>
        /// <param name="referenceToken"></param>
        public static bool IsReferenceToken(string referenceToken)
        {
            // если подстрока '.' есть в строке токена, то это прямой токен
            return referenceToken.IndexOf('.') < 0;
        }
    }
}
