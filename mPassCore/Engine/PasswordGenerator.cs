/*
 * Builds a random password from the chosen character classes using a cryptographic random source,
 * and returns it together with its strength label.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using mPassCore.Engine.PasswordAnalyzer;

namespace mPassCore.Engine
{
    public static class PasswordGenerator
    {
        // The first characters are drawn one from each chosen class, the rest from all of them, then all are shuffled.
        public static (string, string) GeneratePassword(bool includeLowercase, bool includeUppercase, bool includeNumeric, bool includeSymbol, bool includeSpaces, int length)
        {
            var sets = new[]
            {
                includeLowercase ? "abcdefghijklmnopqrstuvwxyz" : null,
                includeUppercase ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : null,
                includeNumeric ? "0123456789" : null,
                includeSymbol ? "!@#$%^&*()-_=+[]{};:,.<>?/|~" : null,
                includeSpaces ? " " : null
            }.Where(s => s != null).ToArray();
            var all = string.Concat(sets);
            // A negative length is treated as zero, which gives an empty password labelled
            // "Blank".
            var chars = new char[Math.Max(0, length)];
            using (var rng = RandomNumberGenerator.Create())
            {
                int Next(int max)
                {
                    var bytes = new byte[4];
                    rng.GetBytes(bytes);
                    // Reads four random bytes as an unsigned integer and reduces it into 0..max-1.
                    // max must be above zero: with no class chosen and a length above zero, the
                    // first draw divides by zero and throws.
                    return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)max);
                }
                for (int i = 0; i < chars.Length; i++)
                {
                    // Position i takes class i while classes remain. With lower, upper and digit
                    // chosen and a length of 2, only the lower and upper case characters are
                    // guaranteed.
                    var set = i < sets.Length ? sets[i] : all;
                    chars[i] = set[Next(set.Length)];
                }
                // A Fisher–Yates shuffle moves the guaranteed characters away from the front.
                for (int i = chars.Length - 1; i > 0; i--)
                {
                    int j = Next(i + 1);
                    (chars[i], chars[j]) = (chars[j], chars[i]);
                }
            }
            var password = new string(chars);
            return (password, PasswordCheck.GetPasswordStrength(PasswordCheck.GetPasswordStrength(password)).Item2);
        }
    }
}
