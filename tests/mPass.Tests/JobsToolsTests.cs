/*
 * UI tests for the password-health dashboard, generator, analyzer, purchase page, side menu,
 * sharing, settings, profile and subscription screens. There are also two tests of the PercentView
 * and RadioButton controls. xUnit creates an instance of the class for each test and disposes it
 * afterward, so Dispose checks after every test that no error reached HostApp.Errors. Output
 * captures console lines such as the open: and share: ones. SignInAgain restarts the app and signs
 * in with Secret. Several tests check a free-tier action first, which leads to PurchasePage, then
 * call GoPremium and repeat the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mPass.Controls;
using CheckBox = Xamarin.Forms.CheckBox;
using mPass.Host;
using mPass.ViewModels;
using mPass.Views;
using mPassCore.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static mPass.Tests.AppHarness;
using static mPass.Tests.Session;

namespace mPass.Tests
{
    public class JobsToolsTests : IDisposable
    {
        // No job may leave an exception on the main loop.
        public void Dispose() => Assert.Empty(HostApp.Errors);

        // The back button of the page on screen.
        static Task Back() => Press(Tree(HostApp.Shown).OfType<ImageButton>().First());

        // What the action writes on standard output (the open:/share: lines).
        static async Task<string> Output(Func<Task> action)
        {
            var (was, text) = (Console.Out, new StringWriter());
            // The Synchronized wrapper keeps writes from other threads safe while the action runs.
            // The finally block restores the console even if the action throws.
            Console.SetOut(TextWriter.Synchronized(text));
            try { await action(); } finally { Console.SetOut(was); }
            return text.ToString();
        }

        // The app started again and signed in on its sign-in page, whose button reads enter.
        static async Task SignInAgain(string enter = "Enter")
        {
            await Restart();
            var login = await WaitPage<MasterLoginPage>();
            await Ui(() => Find<Entry>(login).Text = Secret);
            // enter exists so the same helper can press the Spanish "Entrar" after a language
            // change.
            await Press(Find<Button>(login, enter));
        }

        [Fact]
        public async Task J19_PasswordHealth()
        {
            await SignedIn();
            // Mail uses "password" and Bank uses "abc". The second save raises the Uncategorized
            // count to 2.
            foreach (var (name, password, count) in new[] { ("Mail", "password", 1), ("Bank", "abc", 2) })
            {
                await JobsPasswordTests.NewAccount(name, "me", password);
                await JobsPasswordTests.Tile("Uncategorized", count);
            }
            var page = await Menu<DashboardPage>("Password health");
            var vm = (DashboardViewModel)page.BindingContext;
            await Until(() => vm.AllAccountCount);
            Assert.Equal(("0%", "#FF0000", "Your passwords are not safe.", 0, 2, 1, 0), (Find<ShieldView>(page).Text, Find<ShieldView>(page).Hex,
                Find<Label>(page, vm.SafetyMessage).Text, vm.SafePasswords, vm.WeakPasswords, vm.CompromisedPasswords, vm.VulnerablePasswords));
            await Press(Find<Label>(page, "My passwords"));
            var all = (PasswordManagementViewModel)(await WaitPage<MyPasswordPage>()).BindingContext;
            Assert.Equal(2, await Until(() => all.Accounts?.Count));
            await Back();
            await Press(Find<Label>(await WaitPage<DashboardPage>(), "Secure notes"));
            await WaitPage<SecureNotesPage>();
            await Back();
            // Weak passwords on the free tier opens PurchasePage. After GoPremium, compromised
            // passwords opens the details list.
            await Press(Find<PercentView>(await WaitPage<DashboardPage>(), "Weak passwords"));
            await WaitPage<PurchasePage>();
            await Back();
            await GoPremium();
            await Press(Find<PercentView>(page, "Compromised passwords"));
            var details = (DashboardDetailsViewModel)(await WaitPage<DashboardDetailsPage>()).BindingContext;
            Assert.Equal("Compromised passwords Mail", details.Heading + " " + details.SelectedAccounts.Single().AccountName);
            await Back();
            await Press(Find<PercentView>(await WaitPage<DashboardPage>(), "Safe passwords"));
            // Safe passwords with a count of zero must raise an alert instead of opening a list.
            Assert.Contains("None of your passwords is safe.", Texts(await Answer()));
        }

        // A ring drawn full, then for a lower value, no longer reaches its left side.
        [Fact]
        public async Task PercentView_RingFollowsALowerValue()
        {
            await Start();
            // left collects the pixel colour at (10, 50) on every paint. That point is the middle
            // of the left edge of the 100 by 100 canvas, where a full ring is drawn.
            var (orange, left) = (SKColor.Parse("#FFAA00"), new List<SKColor>());
            var ring = await Ui(() =>
            {
                var view = new PercentView { Hex = "#FFAA00", Maximum = 4, Value = 4 };
                var canvas = Find<SKCanvasView>(view);
                canvas.WidthRequest = canvas.HeightRequest = 100;
                canvas.PaintSurface += (s, e) =>
                {
                    using var image = e.Surface.Snapshot();
                    left.Add(image.PeekPixels().GetPixelColor(10, 50));
                };
                return view;
            });
            // With Value equal to Maximum (4 of 4) the ring is full, so the left sample must
            // become orange.
            await Until(() => left.LastOrDefault() == orange);
            // Records the paint count when Value drops to 1 of 4. A later paint must then show the
            // left sample no longer orange.
            var count = await Ui(() => { ring.Value = 1; return left.Count; });
            await Until(() => left.Count > count && left.Last() != orange, 5);
        }

        [Fact]
        public async Task RadioButton_TapChecksIt()
        {
            // The control is created off any page; a press alone must check it.
            var radio = await Ui(() => new mPass.Controls.RadioButton());
            await Press(radio);
            Assert.True(await Ui(() => radio.IsChecked));
        }

        [Fact]
        public async Task J20_PasswordGenerator()
        {
            await SignedIn();
            var page = await Menu<PasswordGeneratorPage>("Generate password");
            var boxes = Tree(page).OfType<CheckBox>().ToList();
            // With every box cleared, generating must show the hint instead of a password.
            await Ui(() => boxes.ForEach(b => b.IsChecked = false));
            await Press(Find<Button>(page, "Generate password"));
            Assert.NotNull(Find<Label>(page, "Select at least one kind of character."));
            // With boxes 1 and 2 checked and length "16", the test expects exactly 16 lowercase
            // letters or digits, rated "Strong".
            await Ui(() => (boxes[1].IsChecked, boxes[2].IsChecked, Find<Entry>(page).Text) = (true, true, "16"));
            await Press(Find<Button>(page, "Generate password"));
            var vm = (PasswordViewModel)page.BindingContext;
            Assert.Matches("^[a-z0-9]{16}$", vm.GeneratedPassword);
            Assert.NotNull(Find<Label>(page, "Strong"));
            await Press(Find<Button>(page, "Copy password"));
            Assert.Equal(vm.GeneratedPassword, await Xamarin.Essentials.Clipboard.GetTextAsync());
        }

        [Fact]
        public async Task J21_PasswordAnalyzer()
        {
            await SignedIn();
            var page = await Menu<PasswordAnalyzerPage>("Analyze password");
            var (entry, check, analyze) = (Find<Entry>(page), Find<CheckBox>(page), Find<Button>(page, "Analyze password"));
            var vm = (PasswordViewModel)page.BindingContext;
            await Press(analyze);
            Assert.Contains("Please enter a password to analyze.", Texts(await Answer()));
            // A strong password, with the check box set and the prompt answered yes, must rate
            // "Very Strong" in green and clear the check box.
            await Ui(() => { entry.Text = "Str0ng#Pass99x"; check.IsChecked = true; });
            await Press(analyze);
            await Answer(true);
            Assert.Equal(("Very Strong", Color.Green, false), (vm.PasswordStrength, vm.StrengthColor, check.IsChecked));
            await Ui(() => check.IsChecked = true);
            await Press(analyze);
            // Answering no on the free tier leads to PurchasePage. After GoPremium, "password"
            // must rate "Very Weak" in red.
            await Answer(false);
            await WaitPage<PurchasePage>();
            await Back();
            await GoPremium();
            await Ui(() => { entry.Text = "password"; check.IsChecked = true; });
            await Press(analyze);
            await Until(() => vm.PasswordStrength == "Very Weak");
            Assert.Equal(Color.Red, vm.StrengthColor);
        }

        [Fact]
        public async Task J22_GoPro()
        {
            var email = await SignedIn();
            var page = await Menu<PurchasePage>("Upgrade");
            var carousel = Find<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>(page);
            var first = await Item(carousel, carousel.ItemsSource.Cast<object>().First());
            // The carousel must hold six items, and the first must mention the health report.
            Assert.Equal(6, carousel.ItemsSource.Cast<object>().Count());
            Assert.NotNull(Find<Label>(first, "Password health report"));
            // Buying before GoPremium must fail with the generic alert.
            await Press(Find<Button>(page, "$2.99/Month"));
            Assert.Contains("Something went wrong. Please try again.", Texts(await Answer()));
            await Back();
            await GoPremium();
            var user = VaultServer.Store.Users[email].User;
            // GoPremium must leave the user premium with an expiry more than 11 months ahead.
            Assert.True(user.IsPremium && user.ExpiryDate > DateTimeOffset.Now.AddMonths(11));
        }

        [Fact]
        public async Task J24_SideMenu()
        {
            await SignedIn();
            await Menu<DashboardPage>("Password health");
            await Menu<PasswordCategoryPage>("My passwords");
            await Menu<NoteCategoryPage>("Secure notes");
            await Menu<PasswordGeneratorPage>("Generate password");
            await Menu<PasswordAnalyzerPage>("Analyze password");
            await Menu<SharePage>("Share");
            await Menu<PurchasePage>("Upgrade");
            await Menu<SettingsPage>("Settings");
            // Log out comes last because it leaves the dashboard and its menu.
            await Menu<MasterLoginPage>("Log out");
        }

        [Fact]
        public async Task J25_ShareTheApp()
        {
            await SignedIn();
            var page = await Menu<SharePage>("Share");
            await Ui(() => Find<Editor>(page).Text = "Try mPass");
            // The share line must hold the app name as the subject, then the message and the site
            // link separated by " \r\n ".
            Assert.Contains("share: mPass Password Manager: Try mPass \r\n https://www.product-site.example/", await Output(() => Press(Find<Button>(page, "Share"))));
        }

        [Fact]
        public async Task J26_Settings()
        {
            var email = await SignedIn();
            var page = await Menu<SettingsPage>("Settings");
            var switches = Tree(page).OfType<Switch>().ToList();
            Assert.NotNull(Find<Label>(page, Xamarin.Essentials.AppInfo.VersionString));
            Assert.Contains("open: http://app.vendor.example", await Output(() => Press(Find<Label>(page, "Visit our website"))));
            await Press(Find<Label>(page, "Unlock all features"));
            await WaitPage<PurchasePage>();
            await Back();
            // On the free tier, each switch must lead to PurchasePage and stay off after going
            // back.
            foreach (var s in switches)
            {
                await Toggle(s);
                await WaitPage<PurchasePage>();
                await Back();
                Assert.False(s.IsToggled);
            }
            await GoPremium();
            // After GoPremium, toggling the first two switches must set AllowMultiple on the
            // server and AllowFingerprint in local preferences.
            await Toggle(switches[0]);
            await Toggle(switches[1]);
            await Until(() => VaultServer.Store.Users[email].AllowMultiple);
            Assert.True(Xamarin.Essentials.Preferences.Get("AllowFingerprint", false));
            // The menu is taken before the language change, so its labels can be checked for the
            // Spanish text too.
            var menu = await Ui(() => ((DashboardMasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Master);
            // Index 1 switches to Spanish. The restart question is asked in Spanish, and both the
            // settings page and the menu must change before signing in again.
            Assert.Contains("La aplicación cerrará tu sesión para cambiar el idioma. ¿Quieres continuar?", await Language(page, "English", 1));
            Assert.Equal(("Actualizar perfil", "Ajustes"), (Find<Label>(page, "Actualizar perfil")?.Text, Find<Label>(menu, "Ajustes")?.Text));
            await SignInAgain("Entrar");
            page = await Menu<SettingsPage>("Ajustes");
            Assert.NotNull(Find<Label>(page, "Actualizar perfil"));
            // Index 0 switches back, and the "language" preference must become "en".
            Assert.Contains("The app signs you out to change the language. Continue?", await Language(page, "Español", 0));
            Assert.Equal("en", Xamarin.Essentials.Preferences.Get("language", null));
            Assert.NotNull(Find<Label>(page, "Update profile"));
        }

        // The language label tapped, the dialog's language at index chosen and the restart question answered; its texts.
        static async Task<string[]> Language(Page settings, string shown, int index)
        {
            await Press(Find<Label>(settings, shown));
            var dialog = await WaitPopup<mPass.Views.Popups.SelectLanguageDialog>();
            // Selecting the item directly on the ListView triggers the change. Answer confirms the
            // restart, and the app must return to the sign-in page.
            await Ui(() => Find<ListView>(dialog).SelectedItem = Find<ListView>(dialog).ItemsSource.Cast<object>().ElementAt(index));
            var texts = Texts(await Answer());
            await WaitPage<MasterLoginPage>();
            return texts;
        }

        [Fact]
        public async Task J27_UpdateProfile()
        {
            var email = await SignedIn();
            await Press(Find<Label>(await Menu<SettingsPage>("Settings"), "Update profile"));
            var page = await WaitPage<UpdateProfilePage>();
            await Press(Find<Button>(page, "Save profile"));
            // Saving with empty fields must name the first name as missing.
            Assert.Contains("Please enter your first name.", Texts(await Answer()));
            await Ui(() =>
            {
                var entries = Tree(page).OfType<Entry>().ToList();
                (entries[0].Text, entries[1].Text, entries[2].Text) = ("Ada", "Lovelace", "ada");
                Find<Picker>(page).SelectedItem = "Germany";
            });
            await Press(Find<Button>(page, "Save profile"));
            Assert.Contains("Your profile has been updated.", Texts(await Answer()));
            // The server must store the new last name and country. After a restart, the form must
            // load all four values back.
            Assert.Equal("Lovelace Germany", VaultServer.Store.Users[email].User.LastName + " " + VaultServer.Store.Users[email].User.Country);
            await SignInAgain();
            await Press(Find<Label>(await Menu<SettingsPage>("Settings"), "Update profile"));
            page = await WaitPage<UpdateProfilePage>();
            Assert.Equal("Ada Lovelace ada Germany", string.Join(" ", Tree(page).OfType<Entry>().Select(e => e.Text)) + " " + Find<Picker>(page).SelectedItem);
        }

        [Fact]
        public async Task J28_SubscriptionStatus()
        {
            await SignedIn();
            var settings = await Menu<SettingsPage>("Settings");
            await Press(Find<Label>(settings, "See your subscription"));
            var page = await WaitPage<SubscriptionStatusPage>();
            Assert.NotNull(Find<Label>(page, "You are using the free version"));
            // On the free tier the last label, which holds the expiry date for premium users, must
            // be hidden.
            Assert.False(Tree(page).OfType<Label>().Last().IsVisible);
            await Press(Find<Button>(page, "See premium options"));
            await WaitPage<PurchasePage>();
            // Two backs: from PurchasePage to the subscription page, then to Settings.
            await Back();
            await Back();
            await GoPremium();
            await Press(Find<Label>(settings, "See your subscription"));
            page = await WaitPage<SubscriptionStatusPage>();
            Assert.NotNull(Find<Label>(page, "You are using the premium version"));
            // After GoPremium, the expiry must read twelve months from now in the long date
            // format.
            Assert.Equal($"Expires: {DateTime.UtcNow.AddMonths(12):dddd, MMMM dd, yyyy}", Tree(page).OfType<Label>().Last().Text);
        }
    }
}
