/*
 * Unit tests of core rules that need neither the app nor the server. They cover strength grading
 * by length and character classes, generated passwords and their labels, short codes from names,
 * Transform and Deform of accounts and notes, and Category equality as seen by Distinct.
 */
using System;
using System.IO;
using System.Linq;
using mPassCore.Engine;
using mPassCore.Engine.PasswordAnalyzer;
using mPassCore.Helpers;
using mPassCore.Models;
using Xunit;

namespace mPass.Tests
{
    public class CoreRulesTests
    {
        /// <summary>
        /// Each step adds one thing: "abcdefgh1" (9 characters, lower case and digit) is Weak, a
        /// capital makes it Medium, a symbol Strong, and growing to 13 characters VeryStrong.
        /// </summary>
        [Theory]
        [InlineData("", PasswordStrength.Blank)]
        [InlineData("abc", PasswordStrength.VeryWeak)]
        [InlineData("abcdefgh1", PasswordStrength.Weak)]
        [InlineData("Abcdefgh1", PasswordStrength.Medium)]
        [InlineData("Abcdefgh1!", PasswordStrength.Strong)]
        [InlineData("Abcdefgh1!xyz", PasswordStrength.VeryStrong)]
        public void PasswordCheck_RatesLengthAndClasses(string password, PasswordStrength expected) =>
            Assert.Equal(expected, PasswordCheck.GetPasswordStrength(password));

        [Theory]
        [InlineData(true, false, false, false, false, 8)]
        [InlineData(false, true, true, false, false, 12)]
        [InlineData(true, true, true, true, true, 5)]
        public void PasswordGenerator_GivesLengthFromChosenClassesEachPresent(bool lower, bool upper, bool numeric, bool symbol, bool spaces, int length)
        {
            var (password, label) = PasswordGenerator.GeneratePassword(lower, upper, numeric, symbol, spaces, length);
            // Each option is paired with a character test. A symbol is any character that is
            // neither a letter, a digit nor a space, so spaces are counted only by their own
            // option.
            var classes = new (bool on, Func<char, bool> test)[]
            {
                (lower, char.IsLower), (upper, char.IsUpper), (numeric, char.IsDigit),
                (symbol, c => !char.IsLetterOrDigit(c) && c != ' '), (spaces, c => c == ' ')
            };
            Assert.Equal(length, password.Length);
            // Every character must belong to an enabled class, and every enabled class must
            // appear. With all five classes and length 5, each class appears exactly once.
            Assert.All(password, c => Assert.Contains(classes, k => k.on && k.test(c)));
            Assert.All(classes.Where(k => k.on), k => Assert.Contains<char>(password, c => k.test(c)));
            // The inner call grades the password and the outer overload takes that grade. The
            // generator's label must equal Item2 of the overload's result.
            Assert.Equal(PasswordCheck.GetPasswordStrength(PasswordCheck.GetPasswordStrength(password)).Item2, label);
        }

        /// <summary>
        /// Initials of at most the first two words, upper cased. Leading and doubled spaces are
        /// skipped, so " the  big bank" gives "TB".
        /// </summary>
        [Theory]
        [InlineData("My Bank", "MB")]
        [InlineData("google", "G")]
        [InlineData(" the  big bank", "TB")]
        public void ShortCode_IsUpperInitialsOfTwoWords(string text, string expected) =>
            Assert.Equal(expected, text.ShortCode());

        [Fact]
        public void Transform_SetsThumbnailAndStrength_Deform_DropsThem_ArgumentsUnchanged()
        {
            var id = Guid.NewGuid().ToString();
            // The same path that TransformNote is expected to return for a note with image data.
            // The file is deleted at the end of the test.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", id + ".png");
            var fromUrl = new Account { Id = id, ImageURL = "https://logo.example/a.png", ImageData = "AQID", Password = "abc" };
            var fromData = new Note { Id = id, ImageData = Convert.ToBase64String(new byte[] { 1, 2, 3 }) };

            // ImageURL wins over ImageData as the thumbnail, and "abc" grades as "Very Weak". The
            // source object keeps a null thumbnail, so the transform returns a new object.
            var account = fromUrl.TransformAccount();
            Assert.Equal("https://logo.example/a.png", account.ImageThumbnail);
            Assert.Equal("Very Weak", account.Strength);
            Assert.Null(fromUrl.ImageThumbnail);
            Assert.Equal(path, fromData.TransformNote().ImageThumbnail);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            // A note with neither URL nor image data gets an empty thumbnail, not null.
            Assert.Equal("", new Note { Id = "x" }.TransformNote().ImageThumbnail);
            File.Delete(path);

            // Deform clears the display-only fields on a copy: the password stays, and the
            // original account still has its strength.
            var deformed = Helper.DeformAccount(account);
            Assert.Null(deformed.ImageThumbnail);
            Assert.Null(deformed.Strength);
            Assert.Equal("abc", deformed.Password);
            Assert.Equal("Very Weak", account.Strength);
            var note = new Note { Id = "n", NoteName = "x", ImageThumbnail = "t.png" };
            Assert.Null(Helper.DeformNote(note).ImageThumbnail);
            Assert.Equal("t.png", note.ImageThumbnail);
        }

        [Fact]
        public void Category_EqualByNameAndModule()
        {
            var categories = new[]
            {
                new Category { Name = "Bank", ModuleName = "Password", Id = "1" },
                new Category { Name = "Bank", ModuleName = "Password", Id = "2" },
                new Category { Name = "Bank", ModuleName = "Note" },
                new Category()
            };
            // Distinct keeps the first of the two "Bank"/"Password" categories even though their
            // Ids differ. The same name in another module, and an empty category, stay separate.
            Assert.Equal(new[] { categories[0], categories[2], categories[3] }, categories.Distinct());
        }
    }
}
