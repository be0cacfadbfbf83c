/*
 * Makes a throwaway RSA key and self-signed certificate with OpenSSL and converts the key to
 * unencrypted PKCS#8 DER. It then signs a copy of the test apk in place and checks the signature
 * entries in the zip. A text file with an apk name must be refused and left exactly as it was.
 */
using System.IO;
using Ionic.Zip;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class SignToolTests
    {
        [Fact]
        public void AnApkIsSignedInPlaceAndAFileSignApkRefusesStaysAsItWas()
        {
            TestEnvironment.Prepare();
            var work = TestEnvironment.NewTempFolder();
            var key = Path.Combine(work, "key.pem");
            var cert = Path.Combine(work, "cert.pem");
            var pk8 = Path.Combine(work, "key.pk8");
            Assert.Equal(0, TestEnvironment.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {key} -out {cert} -days 2 -subj /CN=test"));
            // Sign takes the certificate as PEM and the key as pk8, hence this second conversion
            // step.
            Assert.Equal(0, TestEnvironment.Run("openssl", $"pkcs8 -topk8 -inform PEM -outform DER -in {key} -out {pk8} -nocrypt"));
            var apk = Path.Combine(work, "hello.apk");
            File.Copy(TestEnvironment.DataFile("hello.apk"), apk);

            Assert.True(SignTool.Sign(apk, cert, pk8));
            using (var signed = ZipFile.Read(apk))
            {
                // CERT.RSA and CERT.SF show the signature was added, and AndroidManifest.xml shows
                // the original content survived.
                Assert.True(signed.ContainsEntry("META-INF/CERT.RSA"));
                Assert.True(signed.ContainsEntry("META-INF/CERT.SF"));
                Assert.True(signed.ContainsEntry("AndroidManifest.xml"));
            }

            var notAnApk = Path.Combine(work, "notes.apk");
            File.WriteAllText(notAnApk, "text");
            Assert.False(SignTool.Sign(notAnApk, cert, pk8));
            Assert.Equal("text", File.ReadAllText(notAnApk));
        }
    }
}
