using System.Runtime.InteropServices;

namespace Utilities
{
    public static class StrongNames
    {
        /// <summary>
        /// Test whether an assembly is strongly named.
        /// </summary>
        /// <param name="path">The full path to the assembly files.</param>
        /// <returns>True if strongly named, false otherwise.</returns>
        public static bool IsSigned(string path)
        {
            bool verified = false;
            // Without forced verification the call can succeed for assemblies on the
            // skip-verification list. Verified is then false, so only a real signature check
            // returns true.
            bool result = StrongNameSignatureVerificationEx(path, false, ref verified);
            if (result == true) { return verified; }
            else { return false; }
        }

        //The CLR API used to test if the assembly is strongly named.
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);
    }
}
