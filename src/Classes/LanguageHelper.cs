using System.Windows;

namespace FileRecovery.Classes
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The string the application's resources hold under the key; the language dictionary
        /// merged last wins.
        /// </summary>
        public static string GetValue(string key)
        {
            return Application.Current.Resources[key] as string;
        }
    }
}
