/*
 * Wraps strings with Windows DPAPI in machine scope: Protect turns UTF-8 text into Base64
 * ciphertext and Unprotect reverses those steps in the opposite order. Any account on the same
 * machine can unprotect the result, but another machine cannot.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace lifelineweb_addons
{
    public static class SecureStoreUtils
    {
        public static string Protect(string plaintext)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plaintext);
            // The entropy bytes must be identical in both methods, or Unprotect throws.
            var entropy = Encoding.UTF8.GetBytes("YOUR-DPAPI-ENTROPY");

            var protectedBytes = ProtectedData.Protect(
                plainBytes,
                entropy,
                DataProtectionScope.LocalMachine
            );

            return Convert.ToBase64String(protectedBytes);
        }

        public static string Unprotect(string protectedBase64)
        {
            var protectedBytes = Convert.FromBase64String(protectedBase64);

            var entropy = Encoding.UTF8.GetBytes("YOUR-DPAPI-ENTROPY");

            var plainBytes = ProtectedData.Unprotect(
                protectedBytes,
                entropy,
                DataProtectionScope.LocalMachine
            );

            return Encoding.UTF8.GetString(plainBytes);
        }
    }
}
