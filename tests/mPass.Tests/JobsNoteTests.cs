/*
 * UI tests for the secure-notes screens. Each test drives the running app through the statically
 * imported AppHarness and Session helpers, then checks both the view models and the in-memory
 * VaultServer store. The private helpers chain together. Notes goes from the dashboard menu to the
 * category page. Uncategorized taps a tile on that page to reach the notes list. WithNotes signs
 * in and adds notes through that list. Open taps a listed note to reach its details page. Every
 * test signs in first, directly or through WithNotes, because the helpers expect the dashboard to
 * be the current page. Waiting is done with Until, WaitPage and WaitPopup, not fixed delays.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mPass.Controls;
using mPass.Host;
using mPass.ViewModels;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Models;
using Xamarin.Forms;
using Xunit;
using static mPass.Tests.AppHarness;
using static mPass.Tests.Session;

namespace mPass.Tests
{
    public class JobsNoteTests
    {
        // The menu's "Secure notes" from the dashboard; the note category page shown.
        static async Task<NoteCategoryPage> Notes()
        {
            // The cast chain requires the main page to be a NavigationPage whose current page is
            // the dashboard; any other page there throws InvalidCastException.
            var dashboard = await Ui(() => (DashboardMasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage);
            await Press(Find<Label>(dashboard.Master, "Secure notes"));
            return await WaitPage<NoteCategoryPage>();
        }

        // The tile of the category named name on the page, once shown.
        static Task<Category> Tile(NoteCategoryPage page, string name) =>
            Until(() => ((NoteCategoryViewModel)page.BindingContext).Categories?.FirstOrDefault(c => c.Name == name));

        // The notes page of the "Uncategorized" tile, tapped.
        static async Task<SecureNotesPage> Uncategorized(NoteCategoryPage page)
        {
            // Tile waits until the category list has loaded and holds the named category, because
            // Categories is null before the load. Item then yields the list's view for that
            // category, and the press lands on it.
            await Press(await Item(Find<CollectionView>(page), await Tile(page, "Uncategorized")));
            return await WaitPage<SecureNotesPage>();
        }

        // A signed-in user's "Uncategorized" notes page, with a note added by its add button for each title and details pair.
        static async Task<(string, SecureNotesPage)> WithNotes(params string[] texts)
        {
            var email = await SignedIn();
            var list = await Uncategorized(await Notes());
            // The texts come in title and details pairs, so i steps by two. With ("Bank", "PIN
            // 1234", "Alarm", "code 9999") the loop runs for i = 0 and i = 2 and adds two notes.
            // An odd count would index past the end at texts[i + 1].
            for (var i = 0; i < texts.Length; i += 2)
            {
                await Press(Find<AddButton>(list));
                var page = await WaitPage<NewNotePage>();
                // Sets the title Entry and the details Editor in one call.
                await Ui(() => (Find<Entry>(page).Text, Find<Editor>(page).Text) = (texts[i], texts[i + 1]));
                // The save button is taken as the last image button in the page's tree.
                await Press(Tree(page).OfType<ImageButton>().Last());
                // Waits until the list page is back on screen and its count matches the notes
                // added so far. For example, i = 2 requires 2 notes. Without this wait, the next
                // add press could hit NewNotePage or a list that has not reloaded yet.
                await Until(() => HostApp.Shown == list && ((NoteManagementViewModel)list.BindingContext).Notes.Count == i / 2 + 1);
            }
            return (email, list);
        }

        // The details page of the note named name, tapped in the list.
        static async Task<NoteDetailsPage> Open(SecureNotesPage list, string name)
        {
            // Waits until the note appears in the loaded list. If several notes share the name,
            // the first one is tapped.
            await Press(await Item(Find<CollectionView>(list), await Until(() => ((NoteManagementViewModel)list.BindingContext).Notes.FirstOrDefault(n => n.NoteName == name))));
            return await WaitPage<NoteDetailsPage>();
        }

        // The page's back button (its template's first image button).
        static Task Back(Page page) => Press(Tree(page).OfType<ImageButton>().First());

        [Fact]
        public async Task J14_NoteCategories()
        {
            var email = await SignedIn();
            var page = await Notes();
            // A new user starts with an "Uncategorized" tile whose count is zero.
            Assert.Equal(0, (await Tile(page, "Uncategorized")).Count);
            await Press(Find<AddButton>(page));
            await Press(Find<Label>(await WaitPopup<NewDialog>(), "Add category"));
            var dialog = await WaitPopup<NewCategoryDialog>();
            // Pressing Done with an empty name must raise an alert whose first text is "Error";
            // the dialog stays open for the retry.
            await Press(Find<Label>(dialog, "Done"));
            Assert.Equal("Error", Texts(await Answer())[0]);
            await Ui(() => Find<Entry>(dialog).Text = "Work");
            await Press(Find<Label>(dialog, "Done"));
            // The new tile must belong to the "Note" module, and the server store must hold the
            // same category.
            Assert.Equal("Note", (await Tile(page, "Work")).ModuleName);
            Assert.Contains(VaultServer.Store.Users[email].Categories, c => c.Name == "Work" && c.ModuleName == "Note");
        }

        [Fact]
        public async Task J15_NewNote()
        {
            var email = await SignedIn();
            var notes = await Notes();
            await Press(Find<AddButton>(notes));
            await Press(Find<Label>(await WaitPopup<NewDialog>(), "Add note"));
            var page = await WaitPage<NewNotePage>();
            var vm = (NewNoteViewModel)page.BindingContext;
            var buttons = Tree(page).OfType<ImageButton>().ToList(); // back, colour, image, category, save
            // The save button pressed with no title must be refused with "Note title". With a
            // title but no details, the refusal text is "Note".
            await Press(buttons[4]);
            Assert.Equal("Note title", Texts(await Answer())[0]);
            await Ui(() => Find<Entry>(page).Text = "Bank");
            await Press(buttons[4]);
            Assert.Equal("Note", Texts(await Answer())[0]);
            await Ui(() => Find<Editor>(page).Text = "PIN 1234");

            await Press(buttons[1]);
            var colors = Find<CollectionView>(await WaitPopup<SelectColorDialog>());
            // Selects the third colour. The assignment's value is that item, and it is later
            // compared through its ColorHex.Hex with the stored note.
            var color = await Ui(() => colors.SelectedItem = ((System.Collections.IList)colors.ItemsSource)[2]);
            await Press(buttons[3]);
            var cats = Find<CollectionView>(await WaitPopup<SelectCategoryDialog>());
            // Tapping the first entry of the category picker opens NewCategoryDialog. The new
            // "Home" category then appears in the picker and is tapped, so the view model's
            // Category becomes it.
            await Press(await Item(cats, await Until(() => ((SelectCategoryViewModel)cats.BindingContext).Categories?[0])));
            var dialog = await WaitPopup<NewCategoryDialog>();
            await Ui(() => Find<Entry>(dialog).Text = "Home");
            await Press(Find<Label>(dialog, "Done"));
            await Press(await Item(cats, await Until(() => ((SelectCategoryViewModel)cats.BindingContext).Categories.FirstOrDefault(c => c.Name == "Home"))));
            await Until(() => vm.Category.Name == "Home");

            // Without premium, the image button leads to PurchasePage, and going back returns to
            // NewNotePage.
            await Press(buttons[2]);
            await Back(await WaitPage<PurchasePage>());
            await WaitPage<NewNotePage>();
            await GoPremium();
            // After going premium, a 100001-byte picture is refused with a "File size" alert.
            Picture("big.png", new byte[100001]);
            await Press(buttons[2]);
            Assert.Equal("File size", Texts(await Answer())[0]);
            // Setting cat.png's write time a minute ahead makes it the most recently written
            // picture, newer than big.png.
            File.SetLastWriteTimeUtc(Picture("cat.png", Png), DateTime.UtcNow.AddMinutes(1));
            await Press(buttons[2]);
            await Until(() => vm.IsImageVisible);

            await Press(buttons[4]);
            // notes is still the category page from the start of the test. After saving, its
            // "Home" tile must count exactly one note.
            await Until(() => ((NoteCategoryViewModel)notes.BindingContext).Categories.Any(c => c.Name == "Home" && c.Count == 1));
            var note = VaultServer.Store.Users[email].Notes.Single();
            // All five stored fields are checked together. The image must be stored as the Base64
            // text of the PNG bytes.
            Assert.Equal(("Bank", "PIN 1234", "Home", ((mPass.Models.ColorHex)color).Hex, Convert.ToBase64String(Png)), (note.NoteName, note.NoteDetails, note.Category, note.Hex, note.ImageData));
        }

        [Fact]
        public async Task J16_NotesOfACategory()
        {
            var (_, page) = await WithNotes("Bank", "PIN 1234", "Alarm", "code 9999", "Wifi", "bank router");
            var vm = (NoteManagementViewModel)page.BindingContext;
            string Names() => string.Join(",", vm.Notes.Select(n => n.NoteName));
            var buttons = Tree(page).OfType<ImageButton>().ToList(); // back, search, order
            // Records the order of the list before any ordering is picked, so the empty search at
            // the end can be compared against it.
            var all = await Ui(Names);
            // "Recently modified" must give Wifi, Alarm, Bank. That is the reverse of the order
            // the notes were added in.
            foreach (var (option, order) in new[] { ("Title (A-Z)", "Alarm,Bank,Wifi"), ("Title (Z-A)", "Wifi,Bank,Alarm"), ("Recently modified", "Wifi,Alarm,Bank") })
            {
                await Press(buttons[2]);
                await Press(Find<Label>(await WaitPopup<OrderingPopup>(), option));
                Assert.Equal(order, await Ui(Names));
            }
            // The search button reveals the Entry. "BANKX" must match nothing. "BANK" must match
            // Bank by its title and Wifi by its details "bank router", so the match ignores case
            // and covers details. The order of those matches is not asserted, so the names are
            // sorted before comparing.
            await Press(buttons[1]);
            await Ui(() => Find<Entry>(page).Text = "BANKX");
            Assert.Equal("", await Ui(Names));
            await Ui(() => Find<Entry>(page).Text = "BANK");
            Assert.Equal(new[] { "Bank", "Wifi" }, (await Ui(Names)).Split(',').OrderBy(n => n));
            await Ui(() => Find<Entry>(page).Text = "");
            Assert.Equal(all, await Ui(Names));
        }

        [Fact]
        public async Task J17_NoteDetails()
        {
            var (email, list) = await WithNotes("Bank", "PIN 1234");
            var notes = (NoteManagementViewModel)list.BindingContext;
            // Keeps references to the server's note list and to the shown collection. Later,
            // notes.Notes != shown proves that the collection was replaced rather than edited in
            // place.
            var (server, shown) = (VaultServer.Store.Users[email].Notes, notes.Notes);
            var page = await Open(list, "Bank");
            var buttons = Tree(page).OfType<ImageButton>().ToList(); // back, favourite, share, read, edit, delete, copy
            // The share and read-aloud actions are expected to write their text to the console, so
            // it is redirected here. The finally block restores it even when an assertion fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                await Press(buttons[2]);
                await Press(buttons[6]);
                Assert.Equal("PIN 1234", await Xamarin.Essentials.Clipboard.GetTextAsync());
                // Reading aloud is a premium action: without premium it opens PurchasePage; after
                // GoPremium the same button speaks the note.
                await Press(buttons[3]);
                await Back(await WaitPage<PurchasePage>());
                await WaitPage<NoteDetailsPage>();
                await GoPremium();
                await Press(buttons[3]);
                await Until(() => output.ToString().Contains("speak: PIN 1234"));
            }
            finally
            {
                Console.SetOut(console);
            }
            // The share line must carry the note name as the subject, then the name and details
            // separated by " \r\n ".
            Assert.Contains("share: Bank: Bank \r\n PIN 1234", output.ToString());
            Assert.Contains("speak: Bank", output.ToString());

            var offMain = false;
            MessagingCenter.Subscribe<BaseViewModel>(this, "update", _ => offMain |= Device.IsInvokeRequired);
            var star = (IButtonController)buttons[1];
            // Two clicks in the same call. The test expects the note to end up a favourite on both
            // the list and the server, so the second click must not undo the first.
            await Ui(() => { star.SendClicked(); star.SendClicked(); });
            await Until(() => HostApp.Shown == list && notes.Notes != shown && notes.Notes.Single().IsFavorite);
            Assert.True(server.Single().IsFavorite);
            Assert.False(offMain);
            // Index 5 is the delete button, in the order listed for buttons above.
            await Press(Tree(await Open(list, "Bank")).OfType<ImageButton>().ElementAt(5));
            Assert.Equal("Delete note", Texts(await Answer())[0]);
            await Until(() => HostApp.Shown == list && notes.NoNotes);
            Assert.Empty(server);
        }

        [Fact]
        public async Task J18_EditNote()
        {
            var (_, list) = await WithNotes("Bank", "PIN 1234");
            await Press(Tree(await Open(list, "Bank")).OfType<ImageButton>().ElementAt(4));
            var page = await WaitPage<EditNotePage>();
            var save = Tree(page).OfType<ImageButton>().Last();
            // A title of only a space must be refused with "Note title", so a title that is only
            // whitespace counts as empty.
            await Ui(() => Find<Entry>(page).Text = " ");
            await Press(save);
            Assert.Equal("Note title", Texts(await Answer())[0]);
            await Ui(() => (Find<Entry>(page).Text, Find<Editor>(page).Text) = ("Bank card", "PIN 4321"));
            await Press(save);
            // After saving, the app returns to the category page. The Uncategorized list is
            // reopened to see the reloaded notes, and Notes may be null until that load ends.
            var notes = (NoteManagementViewModel)(await Uncategorized(await WaitPage<NoteCategoryPage>())).BindingContext;
            await Until(() => notes.Notes?.SingleOrDefault(n => n.NoteName == "Bank card" && n.NoteDetails == "PIN 4321"));
        }
    }
}
