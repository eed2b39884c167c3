/*
 * Scores a password into one of six strength levels and maps each level to a display colour and
 * label. The password generator and the account display copy both call the scoring method first
 * and then pass its result to the label overload.
 */
using System;
using System.Drawing;
using System.Linq;

namespace mPassCore.Engine.PasswordAnalyzer
{
    public enum PasswordStrength { Blank, VeryWeak, Weak, Medium, Strong, VeryStrong }

    public static class PasswordCheck
    {
        // One point per character class (lower, upper, digit, other) and per length step of 8, 12 and 16.
        public static PasswordStrength GetPasswordStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
                return PasswordStrength.Blank;
            var score = (password.Any(char.IsLower) ? 1 : 0) + (password.Any(char.IsUpper) ? 1 : 0)
                + (password.Any(char.IsDigit) ? 1 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0)
                + (password.Length >= 8 ? 1 : 0) + (password.Length >= 12 ? 1 : 0) + (password.Length >= 16 ? 1 : 0);
            // The raw score runs from 0 to 7. It is lowered by one and held to 1..5, so a
            // non-empty password is never Blank. For example, "abc" scores 1 and becomes VeryWeak,
            // while the 12-character "Abcdef12!xyz" scores 6 and becomes VeryStrong.
            return (PasswordStrength)Math.Max(1, Math.Min(5, score - 1));
        }

        public static (Color, string) GetPasswordStrength(PasswordStrength strength)
        {
            switch (strength)
            {
                case PasswordStrength.VeryWeak: return (Color.Red, "Very Weak");
                case PasswordStrength.Weak: return (Color.OrangeRed, "Weak");
                case PasswordStrength.Medium: return (Color.Orange, "Medium");
                case PasswordStrength.Strong: return (Color.YellowGreen, "Strong");
                case PasswordStrength.VeryStrong: return (Color.Green, "Very Strong");
                default: return (Color.Gray, "Blank");
            }
        }
    }
}
