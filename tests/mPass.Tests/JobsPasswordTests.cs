/*
 * UI tests for password accounts and their categories on the dashboard. The helpers build on each
 * other. Add opens NewDialog from the category page's add button. NewAccount uses Add, then fills
 * and saves a new account. Tile waits for a tile with an exact count and checks the count label.
 * Open taps that tile and waits for a list of that size. OneAccount combines NewAccount and Open.
 * Glyph finds image buttons by their FontImageSource glyph. NewAccount and Tile are internal so
 * other test classes can reuse them. Results are checked against the view models, the VaultServer
 * store and the local data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mPass.Controls;
using mPass.Models;
using mPass.ViewModels;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Implementations;
using mPassCore.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static mPass.Tests.AppHarness;
using static mPass.Tests.Session;

namespace mPass.Tests
{
    public class JobsPasswordTests
    {
        // The dashboard's add button, then one side of NewDialog ("Add password" or "Add category").
        static async Task Add(string side)
        {
            // Waits for PasswordCategoryPage first, so Add works only while that page is shown or
            // about to be.
            await Press(Find<AddButton>(await WaitPage<PasswordCategoryPage>()));
            await Press(Find<Label>(await WaitPopup<NewDialog>(), side));
        }

        // The image button of a page that shows this glyph.
        static ImageButton Glyph(Page page, string glyph) => Tree(page).OfType<ImageButton>().First(b => (b.Source as FontImageSource)?.Glyph == glyph);

        // The image button, then the logo the search for the account's name suggests; the dialog closed.
        static async Task Logo(Page page)
        {
            await Press(Glyph(page, "\uf03e"));
            var logos = Find<CollectionView>(await WaitPopup<SelectImageDialog>());
            // The cast yields null until the search has filled the list as a List<ImageResult>, so
            // Until keeps waiting. Single then requires exactly one suggested logo.
            var logo = await Until(() => (logos.ItemsSource as System.Collections.Generic.List<ImageResult>)?.Single());
            await Ui(() => logos.SelectedItem = logo);
            // Selecting a logo must close the dialog; the popup stack being empty confirms it.
            await Until(() => PopupNavigation.PopupStack.Count == 0);
        }

        // A new account filled in on NewAccountPage and saved.
        internal static async Task NewAccount(string name, string username, string password = Secret)
        {
            await Add("Add password");
            var page = await WaitPage<NewAccountPage>();
            await Fill(page, name, username, password);
            await Press(Find<Button>(page, "Save account"));
        }

        // The tile of a category on the dashboard once it counts count accounts, as the list shows it.
        internal static async Task<View> Tile(string name, int count)
        {
            var page = await WaitPage<PasswordCategoryPage>();
            // Both the name and the count must match, so a call made right after a save waits for
            // the counts to refresh.
            var category = await Until(() => ((PasswordCategoryViewModel)page.BindingContext).Categories?.FirstOrDefault(c => c.Name == name && c.Count == count));
            var tile = await Item(Find<CollectionView>(page), category);
            // The tile's second label shows the count, so count 3 must read "3".
            Assert.Equal($"{count}", Tree(tile).OfType<Label>().ElementAt(1).Text);
            return tile;
        }

        // A category's tile tapped: its MyPasswordPage with the accounts listed.
        static async Task<MyPasswordPage> Open(string category, int count)
        {
            await Press(await Tile(category, count));
            var page = await WaitPage<MyPasswordPage>();
            // Waits until the accounts have loaded to the expected count before returning.
            await Until(() => ((PasswordManagementViewModel)page.BindingContext).Accounts?.Count == count);
            return page;
        }

        // One account made and tapped in its category's list (AccountDetailsPage opens); the list page.
        static async Task<MyPasswordPage> OneAccount(string name)
        {
            await NewAccount(name, "me");
            var list = await Open("Uncategorized", 1);
            // Single assumes exactly one account in the list. Tapping it opens AccountDetailsPage.
            await Press(await Item(Find<CollectionView>(list), ((PasswordManagementViewModel)list.BindingContext).Accounts.Single()));
            return list;
        }

        // Tiles with counts, "Uncategorized" included; the add button's NewDialog leads to a new account.
        [Fact]
        public async Task J08_PasswordCategories()
        {
            await SignedIn();
            // A new user must see an "Uncategorized" tile with zero accounts.
            await Tile("Uncategorized", 0);
            await Add("Add password");
            await WaitPage<NewAccountPage>();
        }

        // Blank name stopped; a named category with a searched icon and a colour is saved on the server and shown as a tile.
        [Fact]
        public async Task J09_NewCategory()
        {
            var email = await SignedIn();
            await Add("Add category");
            var dialog = await WaitPopup<NewCategoryDialog>();
            var vm = (NewCategoryViewModel)dialog.BindingContext;
            await Press(Find<Label>(dialog, "Done"));
            // Done with no name must raise an alert whose first text is "Error".
            Assert.Equal("Error", Texts(await Answer())[0]);
            await Fill(dialog, "Banks");
            await Press(Find<Label>(dialog, "Select icon"));
            var icons = await WaitPopup<SelectIconDialog>();
            // Searching "lock" must return exactly Lock and Unlock, so the search ignores case and
            // matches within names. found[1] selects Unlock, and the dialog's CategoryIcon takes
            // its glyph.
            await Fill(icons, "lock");
            var list = Find<CollectionView>(icons);
            var found = ((SelectIconViewModel)icons.BindingContext).AllIcons;
            Assert.Equal(new[] { "Lock", "Unlock" }, found.Select(i => i.Name));
            await Ui(() => list.SelectedItem = found[1]);
            await Until(() => vm.CategoryIcon == "\uf09c");
            await Ui(() => Find<CollectionView>(dialog).SelectedItem = vm.AllColors[3]);
            // Points the API base address at a path under Api that answers 404. The test expects
            // Done to surface "404 Not Found" and leave the dialog open. The variable is then
            // restored and the second Done succeeds.
            Environment.SetEnvironmentVariable("MPASS_API_URL", Api + "/gone");
            await Press(Find<Label>(dialog, "Done"));
            Assert.Contains("404 Not Found", Texts(await Answer()));
            Environment.SetEnvironmentVariable("MPASS_API_URL", Api);
            await Press(Find<Label>(dialog, "Done"));
            await Tile("Banks", 0);
            var saved = VaultServer.Store.Users[email].Categories.Single();
            // The fourth colour in AllColors is stored as "#673AB7", and the module is "Password".
            Assert.Equal(("Banks", "\uf09c", "#673AB7", "Password"), (saved.Name, saved.Icon, saved.Color, saved.ModuleName));
        }

        // Each blank field stopped; gallery and logo search, colour and a new category picked; saved and listed under
        // its category; a free vault's 11th account: error, then PurchasePage.
        [Fact]
        public async Task J10_NewAccount()
        {
            var email = await SignedIn();
            var picture = Picture("me.png", Png);
            await Add("Add password");
            var page = await WaitPage<NewAccountPage>();
            var vm = (NewAccountViewModel)page.BindingContext;
            // Each pass fills only the listed leading fields and expects the alert to name the
            // first missing one. With no fields the alert is "Account name"; with a name only it
            // is "Username"; with a name and username it is "Password".
            foreach (var (title, fields) in new[] { ("Account name", new string[0]), ("Username", new[] { "Google" }), ("Password", new[] { "Google", "me" }) })
            {
                await Fill(page, fields);
                await Press(Find<Button>(page, "Save account"));
                Assert.Equal(title, Texts(await Answer())[0]);
            }
            await Fill(page, "Google", "me", Secret);
            await Press(Glyph(page, "\uf03e"));
            await Press(Find<Label>(await WaitPopup<SelectImageDialog>(), "Select from gallery"));
            // The gallery picture must set the thumbnail to its file path. The logo search then
            // replaces it with the logo URL.
            await Until(() => vm.ImageThumbnail == picture);
            await Logo(page);
            await Until(() => vm.ImageThumbnail == "https://logo-service.example/logos/google.png");
            await Press(Glyph(page, "\uf53f"));
            var colors = await WaitPopup<SelectColorDialog>();
            await Ui(() => Find<CollectionView>(colors).SelectedItem = ((NewCategoryViewModel)colors.BindingContext).AllColors[2]);
            await Press(Glyph(page, "\uf5fd"));
            var picker = await WaitPopup<SelectCategoryDialog>();
            var categories = (SelectCategoryViewModel)picker.BindingContext;
            // The first picker entry opens NewCategoryDialog. The "Work" category made there
            // becomes the second entry, which is null until it appears.
            await Press(await Item(Find<CollectionView>(picker), await Until(() => categories.Categories?.First())));
            var dialog = await WaitPopup<NewCategoryDialog>();
            await Fill(dialog, "Work");
            await Press(Find<Label>(dialog, "Done"));
            await Press(await Item(Find<CollectionView>(picker), await Until(() => categories.Categories.ElementAtOrDefault(1))));
            await Until(() => vm.Category.Name == "Work" && vm.AccountColor == "#9C27B0");
            await Press(Find<Button>(page, "Save account"));
            var list = await Open("Work", 1);
            var listed = ((PasswordManagementViewModel)list.BindingContext).Accounts.Single();
            Assert.Equal(("Google", "me", "#9C27B0", "https://logo-service.example/logos/google.png"), (listed.AccountName, listed.Username, listed.Hex, listed.ImageThumbnail));
            Assert.Equal("Work", VaultServer.Store.Users[email].Accounts.Single().Category);
            // Finds the session token for this user as the last store token that maps to the
            // user's record.
            var token = VaultServer.Store.Tokens.Last(t => t.Value == VaultServer.Store.Users[email]).Key;
            // Nine more accounts are posted straight to the API, bringing the vault to 1 + 9 = 10.
            // The eleventh, saved through the UI, must be refused with "Error" and lead to
            // PurchasePage.
            for (var i = 0; i < 9; i++)
                await ApiCaller.Post("https://vault-api.example/api/account/new", new Account { AccountName = $"Site{i}", Username = "me", Password = Secret }, token);
            await Press(Find<AddButton>(list));
            page = await WaitPage<NewAccountPage>();
            await Fill(page, "Mail", "me", Secret);
            await Press(Find<Button>(page, "Save account"));
            Assert.Equal("Error", Texts(await Answer())[0]);
            await WaitPage<PurchasePage>();
        }

        // The category's accounts; search by name or username over the whole category, an empty search restores; A-Z, favourites, Z-A and
        // recently modified order them.
        [Fact]
        public async Task J11_AccountsOfACategory()
        {
            await SignedIn();
            var names = new[] { "beta", "Alpha", "gamma" };
            for (var i = 0; i < 3; i++)
            {
                // names[i][0] is a char, so the usernames become "b-user", "A-user" and "g-user".
                // Tile waits for each save to raise the count.
                await NewAccount(names[i], names[i][0] + "-user");
                await Tile("Uncategorized", i + 1);
            }
            var list = await Open("Uncategorized", 3);
            var vm = (PasswordManagementViewModel)list.BindingContext;
            var beta = vm.Accounts.First(a => a.AccountName == "beta");
            await Press(await Item(Find<CollectionView>(list), beta));
            await Press(Glyph(await WaitPage<AccountDetailsPage>(), "\uf005"));
            // a != beta is a reference comparison. It waits for the reloaded list, whose account
            // objects are new instances, to show a favourite.
            await Until(() => vm.Accounts.Any(a => a.IsFavorite && a != beta));
            string Shown() => string.Join(" ", vm.Accounts.Select(a => a.AccountName));
            // "ALPX" must match nothing. "ALP" must match Alpha by name, ignoring case. "g-us"
            // must match gamma by username. An empty search must show exactly what BackupAccounts
            // holds.
            foreach (var (search, shown) in new[] { ("ALPX", ""), ("ALP", "Alpha"), ("", null), ("g-us", "gamma"), ("", null) })
            {
                await Fill(list, search);
                Assert.Equal(shown ?? string.Join(" ", vm.BackupAccounts.Select(a => a.AccountName)), await Ui(Shown));
            }
            Assert.Equal(3, vm.Accounts.Count);
            // option indexes the popup's labels. Label 1 sorts A-Z without regard to case. Label 3
            // puts the favourite beta first. Label 2 sorts Z-A. Label 4 is recently modified, with
            // beta first because favouriting changed it last.
            foreach (var (option, shown) in new[] { (1, "Alpha beta gamma"), (3, "beta Alpha gamma"), (2, "gamma beta Alpha"), (4, "beta gamma Alpha") })
            {
                await Press(Glyph(list, "\uf1de"));
                await Press(Tree(await WaitPopup<OrderingPopup>()).OfType<Label>().ElementAt(option));
                Assert.Equal(shown, await Ui(Shown));
            }
            // After leaving the page, the Frame inside the add button must stop animating: after 6
            // s of waiting, two samples taken 400 ms apart must have the same scale.
            var blinker = Tree(Find<AddButton>(list)).OfType<Frame>().First();
            await Ui(() => Application.Current.MainPage.SendBackButtonPressed());
            await WaitPage<PasswordCategoryPage>();
            await Task.Delay(6000);
            var scale = await Ui(() => blinker.Scale);
            await Task.Delay(400);
            Assert.Equal(scale, await Ui(() => blinker.Scale));
        }

        // Password hidden, then shown; copy fills the clipboard; favourite saved; delete asks (No keeps it), then the
        // account goes from the server, the data folder and the list.
        [Fact]
        public async Task J12_AccountDetails()
        {
            var email = await SignedIn();
            var list = await OneAccount("Bank");
            var vm = (PasswordManagementViewModel)list.BindingContext;
            var account = vm.Accounts.Single();
            var page = await WaitPage<AccountDetailsPage>();
            // The password label is found by its text and must start hidden; the eye button must
            // show it.
            var password = Find<Label>(page, Secret);
            Assert.False(password.IsVisible);
            await Press(Glyph(page, (string)Application.Current.Resources["Eye"]));
            Assert.True(password.IsVisible);
            await Press(Glyph(page, "\uf0c5"));
            Assert.Equal(Secret, await Xamarin.Essentials.Clipboard.GetTextAsync());
            var star = (IButtonController)Glyph(page, "\uf005");
            // Two clicks in one call must still leave the account a favourite. Until returns null
            // until the list page is shown again with a reloaded favourite account.
            await Ui(() => { star.SendClicked(); star.SendClicked(); });
            account = await Until(() => mPass.Host.HostApp.Shown == list ? vm.Accounts.SingleOrDefault(a => a.IsFavorite && a != account) : null);
            Assert.True(VaultServer.Store.Users[email].Accounts.Single().IsFavorite);
            await Press(await Item(Find<CollectionView>(list), account));
            page = await WaitPage<AccountDetailsPage>();
            // The first delete is answered No and must keep the account. The second is answered
            // Yes and deletes it. Both alerts carry the title "Delete account".
            foreach (var yes in new[] { false, true })
            {
                await Press(Glyph(page, "\uf2ed"));
                Assert.Equal("Delete account", Texts(await Answer(yes))[0]);
            }
            await Until(() => vm.NoAccounts);
            Assert.Empty(VaultServer.Store.Users[email].Accounts);
            // Deleting must also remove the account's files from the local mPass-Accounts folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", "mPass-Accounts")));
        }

        // Blank name stopped; a new name, username and a searched logo, then a gallery picture, saved on the server and
        // shown changed.
        [Fact]
        public async Task J13_EditAccount()
        {
            var email = await SignedIn();
            await OneAccount("Movies");
            await Press(Glyph(await WaitPage<AccountDetailsPage>(), "\uf304"));
            var page = await WaitPage<EditAccountPage>();
            // A name of only a space, with the username "you", must be refused with "Account
            // name".
            await Fill(page, " ", "you");
            await Press(Find<Button>(page, "Save account"));
            Assert.Equal("Account name", Texts(await Answer())[0]);
            await Fill(page, "Netflix");
            await Logo(page);
            // A gallery picture chosen after the logo must replace it; the thumbnail path must
            // then end with "me.png".
            Picture("me.png", Png);
            await Press(Glyph(page, "\uf03e"));
            await Press(Find<Label>(await WaitPopup<SelectImageDialog>(), "Select from gallery"));
            await Until(() => ((EditAccountViewModel)page.BindingContext).ImageThumbnail.EndsWith("me.png"));
            await Press(Find<Button>(page, "Save account"));
            var vm = (PasswordManagementViewModel)(await Open("Uncategorized", 1)).BindingContext;
            var shown = await Until(() => vm.Accounts.SingleOrDefault(a => a.AccountName == "Netflix"));
            // The shown thumbnail is a file named after the account's Id plus ".png". The server's
            // ImageURL is null because the gallery picture replaced the logo URL.
            Assert.Equal(("you", $"{shown.Id}.png"), (shown.Username, Path.GetFileName(shown.ImageThumbnail)));
            var saved = VaultServer.Store.Users[email].Accounts.Single();
            Assert.Equal(("Netflix", null), (saved.AccountName, saved.ImageURL));
        }
    }
}
