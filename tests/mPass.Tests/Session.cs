using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using mPass.Views;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using static mPass.Tests.AppHarness;

namespace mPass.Tests
{
    // Steps that many job tests start from, done through the app's pages as a person does them.
    public static class Session
    {
        public const string Secret = "Master#Pass9";

        // A 1x1 PNG, as a phone's gallery picture.
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        // A picture put in the phone's gallery (<data folder>/Pictures); its path.
        public static string Picture(string name, byte[] data)
        {
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", "Pictures")).FullName, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        // The texts of a dialog's labels (title, then message).
        public static string[] Texts(Element page) => Tree(page).OfType<Label>().Select(l => l.Text).ToArray();

        // The top dialog answered with its OK (or Cancel) button; the dialog is returned.
        public static async Task<DialogAlert> Answer(bool ok = true)
        {
            var dialog = await WaitPopup<DialogAlert>();
            await Press(Tree(dialog).OfType<Button>().ElementAt(ok ? 0 : 1));
            await Until(() => !Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Contains(dialog));
            return dialog;
        }

        // A page's entries typed in order.
        public static Task Fill(Page page, params string[] texts) => Ui(() =>
        {
            var entries = Tree(page).OfType<Entry>().ToList();
            for (var i = 0; i < texts.Length; i++)
                entries[i].Text = texts[i];
        });

        // The side menu's label with this text tapped; the page it opens.
        public static async Task<T> Menu<T>(string text) where T : Page
        {
            var dashboard = await Until(() => (Application.Current.MainPage as NavigationPage)?.CurrentPage as DashboardMasterDetailPage);
            await Press(Tree(dashboard.Master).OfType<Label>().First(l => l.Text == text));
            return await WaitPage<T>();
        }

        // A switch tapped: focused, then turned over.
        public static Task Toggle(Switch s) => Ui(() =>
        {
            ((IElementController)s).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            s.IsToggled = !s.IsToggled;
        });

        // A new phone, a registered and confirmed account, signed in on the dashboard; its e-mail.
        public static async Task<string> SignedIn()
        {
            await Start();
            var email = $"user{Guid.NewGuid():N}@mail.example";
            await Press(Find<Button>(await WaitPage<WalkthroughPage>(), "Get started"));
            var signup = await WaitPage<SignupPage>();
            await Fill(signup, email, Secret, Secret);
            await Press(Find<Button>(signup, "Register"));
            var link = (await Until(() => Mail(email))).Split(' ').Last();
            await new HttpClient().GetAsync(Api + new Uri(link).PathAndQuery);
            var login = await WaitPage<NewLoginPage>();
            await Fill(login, email, Secret);
            await Press(Find<Button>(login, "Enter"));
            await WaitPage<PasswordCategoryPage>();
            return email;
        }

        // The app's own purchase of the yearly plan, with the store set paid by the test.
        public static async Task GoPremium()
        {
            var purchase = await Menu<PurchasePage>("Upgrade");
            CrossInAppBilling.Current.PurchaseResult = new InAppBillingPurchase { Id = "order1", ProductId = "mpassfullpro", State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow };
            await Press(Tree(purchase).OfType<Button>().First(b => b.CommandParameter as string == "Y"));
            await Answer();
            CrossInAppBilling.Current.PurchaseResult = null;
        }
    }
}
