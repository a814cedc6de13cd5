using System.Text;
using System.Security.Cryptography;

namespace Galtalio.Desktop.Utils
{
    public class Passwords
    {
        static SHA1 sha = new SHA1CryptoServiceProvider();
        //returns string version of SHA representation
        public static string HashPassword(string pwd)
        {
            byte[] b1 = Encoding.ASCII.GetBytes(pwd);
            byte[] b2 = sha.ComputeHash(b1);
            
            StringBuilder sb = new StringBuilder();
            for( int i = 0; i < b2.Length; i++)
            {
                sb.Append( b2[i].ToString("X2") );
            }
            return (sb.ToString());
        }
    }
}
