using System.IO;
using System.Linq;

namespace FileRecovery.Classes
{
    public static class PathUtils
    {
        /// <summary>
        /// Each character that cannot stand in a file name becomes '_'.
        /// </summary>
        public static string MakeFileNameValid(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (name, c) => name.Replace(c, '_'));
        }
    }
}
