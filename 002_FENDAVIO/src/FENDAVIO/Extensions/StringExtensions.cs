using System.IO;
using System.Text;

namespace FENDAVIO.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Characters Windows does not allow in a folder name.
        /// </summary>
        private static readonly char[] InvalidFolderChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Makes a drive label usable as a folder name: each character Windows refuses in a name,
        /// and each control character, becomes a space. Callers trim the result.
        /// </summary>
        public static string SanitiseForFolder(this string value)
        {
            if (value == null) return null;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
                sb.Append(char.IsControl(c) || System.Array.IndexOf(InvalidFolderChars, c) >= 0 ? ' ' : c);
            return sb.ToString();
        }

        /// <summary>
        /// Cuts the text to maxLength characters, e.g. the 63 a tray tooltip holds.
        /// </summary>
        public static string TruncateLongString(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength) return value;
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Reads the whole stream as text; UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        public static string ToEncodedString(this Stream stream, Encoding encoding = null)
        {
            using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true, 4096, true))
                return reader.ReadToEnd();
        }
    }
}
