/*
 * Turns a culture name into a CultureInfo, returning null instead of throwing when the name is not
 * recognized.
 */
using System.Globalization;

namespace TaskManager.Resources
{
    public static class CultureInfoHelper
    {
        public static CultureInfo CreateFromString(string culture)
        {
            try
            {
                return new CultureInfo(culture);
            }
            catch (CultureNotFoundException)
            {
                // Callers must check for null here, while a null name still throws
                // ArgumentNullException.
                return null;
            }
        }
    }
}
