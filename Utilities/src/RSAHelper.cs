/*
 * Keeps a single shared RSA key in a static field. Initialize loads a key from XML, and
 * CreateRSAKeys makes a new 4096-bit pair and writes both halves to the desktop. Encrypt and
 * Decrypt then use that key with PKCS#1 v1.5 padding, and the string overloads pass text through
 * the default encoding and Base64. One of the two setup calls must come first.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using LogFramework;

namespace Utilities
{
    public static class RSAHelper
    {
        private static RSACryptoServiceProvider RSA;

        public static void Initialize(string publicXml)
        {
            try
            {
                RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(publicXml);
            }
            catch (Exception e)
            {
                Logger.LogError("Error while loading RSA key! Exception: " + e.Message);
                // No key is kept, so Encrypt and Decrypt fail instead of using a random key pair.
                RSA = null;
            }
        }

        public static void CreateRSAKeys()
        {
            // Replaces any previously loaded key.
            RSA = new RSACryptoServiceProvider(4096);
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            File.WriteAllText(Path.Combine(desktopPath, "public.xml"), RSA.ToXmlString(false));
            // Passing true includes the private parameters, so this file can decrypt.
            File.WriteAllText(Path.Combine(desktopPath, "private.xml"), RSA.ToXmlString(true));
        }

        public static string Decrypt(string input)
        {
            var decrypted = Decrypt(Base64.Base64ToByte(input));
            // Must use the same encoding as the string Encrypt, or characters change on the way
            // back.
            return System.Text.Encoding.Default.GetString(decrypted);
        }
        public static byte[] Decrypt(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // A key loaded from public-only XML cannot decrypt and is rejected here.
            if (RSA.PublicOnly) throw new InvalidOperationException("Private key is not loaded");
            return RSA.Decrypt(data, false);
        }
        public static string Encrypt(string input)
        {
            var bytes = System.Text.Encoding.Default.GetBytes(input);
            var encrypted = Encrypt(bytes);
            return Base64.ByteToBase64(encrypted);
        }

        public static byte[] Encrypt(byte[] plainData)
        {
            if (plainData == null) throw new ArgumentNullException(nameof(plainData));
            // PKCS#1 v1.5 padding limits plain data to the key size in bytes minus 11, for example
            // 501 bytes with a 4096-bit key.
            return RSA.Encrypt(plainData, false);
        }
    }
}
