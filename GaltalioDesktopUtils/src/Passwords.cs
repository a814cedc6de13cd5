/*
 * Hashes passwords with salted PBKDF2 and verifies them against either that format or an older
 * unsalted SHA-1 hex form. New hashes always use a fresh 16-byte random salt and 10000 iterations.
 * Verification reads the iteration count and salt back from the stored string.
 */
using System.Text;
using System.Security.Cryptography;

namespace Galtalio.Desktop.Utils
{
    public class Passwords
    {
        /// <summary>
        /// Shared static instance, used only by the older-format check in VerifyPassword.
        /// </summary>
        static SHA1 sha = new SHA1CryptoServiceProvider();
        const int Iterations = 10000;
        //returns a salted PBKDF2 (SHA-256) hash of the password as "iterations$salt$hash"
        public static string HashPassword(string pwd)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return HashPassword(pwd, salt, Iterations);
        }

        static string HashPassword(string pwd, byte[] salt, int iterations)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pwd), salt, iterations, HashAlgorithmName.SHA256))
            {
                // The 16-byte salt encodes to 24 base64 characters and the 32-byte hash to 44,
                // giving 10000$ followed by those two fields separated by $.
                return iterations + "$" + System.Convert.ToBase64String(salt) + "$" + System.Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        //true when the password matches the stored hash; hashes stored before salting are the upper case hex of the SHA-1
        public static bool VerifyPassword(string pwd, string stored)
        {
            string[] parts = (stored ?? "").Split('$');
            // Any stored value that does not split into exactly three parts, including null, is
            // checked as the older SHA-1 hex form.
            if (parts.Length != 3)
            {
                byte[] b1 = Encoding.ASCII.GetBytes(pwd);
                byte[] b2 = sha.ComputeHash(b1);

                StringBuilder sb = new StringBuilder();
                for( int i = 0; i < b2.Length; i++)
                {
                    // X2 gives two upper-case hex digits per byte, 40 characters for SHA-1's 20
                    // bytes. The comparison below is case-sensitive.
                    sb.Append( b2[i].ToString("X2") );
                }
                return (sb.ToString() == stored);
            }
            // Recomputes with the stored salt and iteration count and compares the whole string.
            // Hashes made under an earlier Iterations value therefore still verify.
            return HashPassword(pwd, System.Convert.FromBase64String(parts[1]), int.Parse(parts[0])) == stored;
        }
    }
}
