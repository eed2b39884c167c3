/*
 * Static lists for pickers: a palette of colour codes, named icon glyphs, and the languages the
 * app offers. Each call builds new objects, so a caller may change what it receives without
 * affecting later results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using mPass.Models;
using mPass.Views.Popups;

namespace mPass.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// Eighteen #RRGGBB codes, each wrapped in a ColorHex whose FillColor parses the code with
        /// Color.FromHex when read. The list keeps the order written here.
        /// </summary>
        public static List<ColorHex> GetColors()
        {
            // The strings are projected into ColorHex objects and materialised with ToList, giving
            // a fresh list for each call.
            return new[]
            {
                "#F44336", "#E91E63", "#9C27B0", "#673AB7", "#3F51B5", "#2196F3", "#03A9F4", "#00BCD4",
                "#009688", "#4CAF50", "#8BC34A", "#CDDC39", "#FFC107", "#FF9800", "#FF5722", "#795548",
                "#607D8B", "#2F3891"
            }.Select(hex => new ColorHex { Hex = hex }).ToList();
        }

        // Glyphs of Font Awesome 5 Free Solid, the font of IconFontSolid.
        public static ObservableCollection<FontIcons> GetIcons()
        {
            // Each Code is a single glyph character for that font, and Name is the text paired
            // with it. Entries keep the order written here. A new entry needs a code point that
            // the font actually contains.
            return new ObservableCollection<FontIcons>
            {
                new FontIcons { Name = "Image", Code = "\uf03e" },
                new FontIcons { Name = "Key", Code = "\uf084" },
                new FontIcons { Name = "Lock", Code = "\uf023" },
                new FontIcons { Name = "Unlock", Code = "\uf09c" },
                new FontIcons { Name = "Shield", Code = "\uf3ed" },
                new FontIcons { Name = "Fingerprint", Code = "\uf577" },
                new FontIcons { Name = "Eye", Code = "\uf06e" },
                new FontIcons { Name = "Sticky note", Code = "\uf249" },
                new FontIcons { Name = "User", Code = "\uf007" },
                new FontIcons { Name = "Users", Code = "\uf0c0" },
                new FontIcons { Name = "Id card", Code = "\uf2c2" },
                new FontIcons { Name = "Passport", Code = "\uf5ab" },
                new FontIcons { Name = "Home", Code = "\uf015" },
                new FontIcons { Name = "Building", Code = "\uf1ad" },
                new FontIcons { Name = "Bank", Code = "\uf19c" },
                new FontIcons { Name = "Briefcase", Code = "\uf0b1" },
                new FontIcons { Name = "Credit card", Code = "\uf09d" },
                new FontIcons { Name = "Wallet", Code = "\uf555" },
                new FontIcons { Name = "Money", Code = "\uf0d6" },
                new FontIcons { Name = "Dollar", Code = "\uf155" },
                new FontIcons { Name = "Piggy bank", Code = "\uf4d3" },
                new FontIcons { Name = "Shopping cart", Code = "\uf07a" },
                new FontIcons { Name = "Shopping bag", Code = "\uf290" },
                new FontIcons { Name = "Gift", Code = "\uf06b" },
                new FontIcons { Name = "Tag", Code = "\uf02b" },
                new FontIcons { Name = "Envelope", Code = "\uf0e0" },
                new FontIcons { Name = "Comments", Code = "\uf086" },
                new FontIcons { Name = "Phone", Code = "\uf095" },
                new FontIcons { Name = "Mobile", Code = "\uf3cd" },
                new FontIcons { Name = "Laptop", Code = "\uf109" },
                new FontIcons { Name = "Desktop", Code = "\uf108" },
                new FontIcons { Name = "Server", Code = "\uf233" },
                new FontIcons { Name = "Database", Code = "\uf1c0" },
                new FontIcons { Name = "Cloud", Code = "\uf0c2" },
                new FontIcons { Name = "Wifi", Code = "\uf1eb" },
                new FontIcons { Name = "Globe", Code = "\uf0ac" },
                new FontIcons { Name = "Code", Code = "\uf121" },
                new FontIcons { Name = "Cog", Code = "\uf013" },
                new FontIcons { Name = "Tools", Code = "\uf7d9" },
                new FontIcons { Name = "Chart", Code = "\uf201" },
                new FontIcons { Name = "Folder", Code = "\uf07b" },
                new FontIcons { Name = "File", Code = "\uf15b" },
                new FontIcons { Name = "Book", Code = "\uf02d" },
                new FontIcons { Name = "Graduation cap", Code = "\uf19d" },
                new FontIcons { Name = "School", Code = "\uf549" },
                new FontIcons { Name = "Calendar", Code = "\uf073" },
                new FontIcons { Name = "Bell", Code = "\uf0f3" },
                new FontIcons { Name = "Lightbulb", Code = "\uf0eb" },
                new FontIcons { Name = "Star", Code = "\uf005" },
                new FontIcons { Name = "Heart", Code = "\uf004" },
                new FontIcons { Name = "Heartbeat", Code = "\uf21e" },
                new FontIcons { Name = "Hospital", Code = "\uf0f8" },
                new FontIcons { Name = "Medkit", Code = "\uf0fa" },
                new FontIcons { Name = "Music", Code = "\uf001" },
                new FontIcons { Name = "Film", Code = "\uf008" },
                new FontIcons { Name = "Camera", Code = "\uf030" },
                new FontIcons { Name = "Gamepad", Code = "\uf11b" },
                new FontIcons { Name = "Football", Code = "\uf1e3" },
                new FontIcons { Name = "Coffee", Code = "\uf0f4" },
                new FontIcons { Name = "Utensils", Code = "\uf2e7" },
                new FontIcons { Name = "Plane", Code = "\uf072" },
                new FontIcons { Name = "Car", Code = "\uf1b9" },
                new FontIcons { Name = "Bus", Code = "\uf207" },
                new FontIcons { Name = "Bicycle", Code = "\uf206" },
                new FontIcons { Name = "Tree", Code = "\uf1bb" },
                new FontIcons { Name = "Paw", Code = "\uf1b0" }
            };
        }

        // The languages whose strings are shipped (src/Resx).
        public static List<Language> GetLanguages()
        {
            // SettingsViewModel stores LanguageCode in the "language" preference, and
            // TranslationHelper passes it to CultureInfo, so each code must be a valid culture
            // name. SettingsViewModel also looks up the display name by this code; a stored code
            // missing from this list leaves its LanguageName null.
            return new List<Language>
            {
                new Language { LanguageName = "English", LanguageCode = "en" },
                new Language { LanguageName = "Español", LanguageCode = "es" }
            };
        }
    }
}
