/*
 * Round-trips a string through RSAHelper with a fresh 1024-bit key pair given as XML. The private
 * key both encrypts and decrypts, while with only the public key loaded, decrypting throws
 * InvalidOperationException. Malformed XML makes Encrypt throw.
 */
using System;
using System.Security.Cryptography;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class RSAHelperTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBackAndOnlyThePublicKeyIsRefused()
        {
            string privateXml, publicXml;
            // The keys are exported as XML strings, so the provider can be disposed right after
            // export.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                privateXml = rsa.ToXmlString(true);
                publicXml = rsa.ToXmlString(false);
            }

            RSAHelper.Initialize(privateXml);
            var encrypted = RSAHelper.Encrypt("license text");
            Assert.NotEqual("license text", encrypted);
            Assert.Equal("license text", RSAHelper.Decrypt(encrypted));

            RSAHelper.Initialize(publicXml);
            Assert.Throws<InvalidOperationException>(() => RSAHelper.Decrypt(encrypted));

            RSAHelper.Initialize("<RSAKeyValue>broken");
            Assert.ThrowsAny<Exception>(() => RSAHelper.Encrypt("license text"));
        }
    }
}
