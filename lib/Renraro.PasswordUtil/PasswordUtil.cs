/*
 * Password rules, PBKDF2 hashing and the expiry check of an activation link, each as a stateless
 * helper. HashPassword draws a new random salt on each call, so hashing the same password twice
 * gives different strings.
 */
using Renraro.Model;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Renraro.PasswordUtil
{
    /// <summary>
    /// A new password must be entered twice alike, with at least 8 characters, a letter and a digit
    /// </summary>
    public class PasswordValidator
    {
        public static PasswordValidator Instance { get; } = new PasswordValidator();

        public void ValidatePassword(string password, string passwordRetyped)
        {
            // Compared first, so two nulls pass this check and then fail the next one, and a
            // mismatch is reported before any rule.
            if (password != passwordRetyped)
            {
                throw new ArgumentException("The passwords are not the same.");
            }
            if (password == null || password.Length < 8 || !password.Any(char.IsLetter) || !password.Any(char.IsDigit))
            {
                throw new ArgumentException("A password needs at least 8 characters, with a letter and a digit.");
            }
        }
    }

    /// <summary>
    /// Salted PBKDF2 (SHA-256) hashes of passwords: "iterations.salt.hash", salt and hash in base64
    /// </summary>
    public class PasswordHasher
    {
        private const int iterations = 10000;

        public static PasswordHasher Instance { get; } = new PasswordHasher();

        public string HashPassword(string password)
        {
            // A 16-byte salt size makes the class generate a random salt, and 32 key bytes are
            // taken; the result is "10000.", 24 base64 characters of salt, a dot, and 44 base64
            // characters of hash.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, iterations, HashAlgorithmName.SHA256))
            {
                return $"{iterations}.{Convert.ToBase64String(pbkdf2.Salt)}.{Convert.ToBase64String(pbkdf2.GetBytes(32))}";
            }
        }
    }

    public static class ActivationExpiryUtil
    {
        public static void CheckIfActivationLinkIsStillActive(OrganizationUser organizationUser)
        {
            // A missing expiry counts as expired. DateTime comparison ignores Kind, so the stored
            // expiry must be in UTC for this to be right.
            if (organizationUser.ActivationGuidExpiry == null || organizationUser.ActivationGuidExpiry < DateTime.UtcNow)
            {
                throw new ArgumentException("The activation link has expired.");
            }
        }
    }
}
