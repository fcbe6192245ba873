/*
 * Builds random codes from digits and upper- and lower-case letters using a cryptographic random
 * number generator.
 */
namespace Calrevel.Connect
{
    using System.Security.Cryptography;
    using System.Text;

    public static class Generator
    {
        private static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();
        private const string AlphaChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string GetAlphanumericCode(int length)
        {
            var sb = new StringBuilder(length);
            var buffer = new byte[1];
            // Bytes at or above the largest multiple of 62 are redrawn so each character is
            // equally likely: 256 % 62 is 8, so limit is 248 and bytes 248 to 255 are rejected.
            var limit = 256 - (256 % AlphaChars.Length);
            for (var i = 0; i < length; i++)
            {
                do
                {
                    Random.GetBytes(buffer);
                }
                while (buffer[0] >= limit);

                sb.Append(AlphaChars[buffer[0] % AlphaChars.Length]);
            }

            return sb.ToString();
        }
    }
}
