/*
 * Converts between strings and UTF-8 or UTF-16 byte arrays; the manifests' FromXml methods use the
 * UTF-16 form.
 */
using System.Text;

namespace Galtalio.Services.Update.Shared.Text
{
    class EncodingHelper
    {
        public static string UTF8ByteArrayToString(byte[] characters)
        {
            // The default UTF8Encoding replaces invalid byte sequences with U+FFFD instead of
            // throwing.
            UTF8Encoding encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters);
            return constructedString;
        }

        public static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static string UTF16ByteArrayToString(byte[] characters)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            string constructedString = encoding.GetString(characters);
            return constructedString;
        }

        public static byte[] StringToUTF16ByteArray(string pXmlString)
        {
            // UnicodeEncoding is little-endian and GetBytes adds no byte order mark, so "<a/>"
            // becomes 8 bytes, two per character.
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }
    }
}
