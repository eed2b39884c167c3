/*
 * Makes detached copies of accounts and notes. One copy is filled with the display-only thumbnail
 * and strength label; the other has those fields cleared before sending. Copies go through a JSON
 * round trip, so the caller's object is not changed. ShortCode turns a name into up to two
 * initials.
 */
using System;
using System.IO;
using System.Linq;
using mPassCore.Engine.PasswordAnalyzer;
using mPassCore.Models;
using Newtonsoft.Json;

namespace mPassCore.Helpers
{
    public static class Helper
    {
        // Transform gives the display copy, Deform the copy sent to the server without the display-only fields.
        public static Account TransformAccount(this Account account)
        {
            var copy = Copy(account);
            copy.ImageThumbnail = Thumbnail(copy.Id, copy.ImageURL, copy.ImageData);
            // Strength holds the label text, such as "Medium", not the enum value.
            copy.Strength = PasswordCheck.GetPasswordStrength(PasswordCheck.GetPasswordStrength(copy.Password)).Item2;
            return copy;
        }

        public static Note TransformNote(this Note note)
        {
            var copy = Copy(note);
            copy.ImageThumbnail = Thumbnail(copy.Id, copy.ImageURL, copy.ImageData);
            return copy;
        }

        public static Account DeformAccount(this Account account)
        {
            var copy = Copy(account);
            copy.ImageThumbnail = null;
            copy.Strength = null;
            return copy;
        }

        public static Note DeformNote(this Note note)
        {
            var copy = Copy(note);
            copy.ImageThumbnail = null;
            return copy;
        }

        // "My Bank" -> "MB", "google" -> "G"
        public static string ShortCode(this string text) =>
            string.Concat(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));

        /// <summary>
        /// This is a deep copy through Newtonsoft JSON: only the members the serializer writes
        /// survive, and nested objects become new instances too.
        /// </summary>
        static T Copy<T>(T item) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));

        // The URL when there is one, else the image data written to <Id>.png in the data folder, else empty.
        static string Thumbnail(string id, string url, string data)
        {
            if (!string.IsNullOrEmpty(url))
                return url;
            if (string.IsNullOrEmpty(data))
                return "";
            // Files go under LocalApplicationData/mPass, the same root FileOperation uses. A later
            // call with the same Id overwrites the file.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, id + ".png");
            // ImageData must be Base64. Convert.FromBase64String throws otherwise, and that
            // exception passes out of the Transform method.
            File.WriteAllBytes(path, Convert.FromBase64String(data));
            return path;
        }
    }
}
