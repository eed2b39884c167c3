/*
 * End-to-end jobs run on the harnessed app and the in-process VaultServer. Each test starts a
 * fresh phone, or restarts one on the same data folder. It drives pages by typing texts and
 * pressing elements found by their Text, and reads dialogs through Answer. Results are checked in
 * the server's static Store, the phone's data files, Preferences and the mail queue. Some tests
 * point MPASS_API_URL at port 1, where nothing listens, to force a network failure, then restore
 * Api.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CarouselView.FormsPlugin.Abstractions;
using mPass.Host;
using mPass.Views;
using mPassCore.Models;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static mPass.Tests.AppHarness;
using static mPass.Tests.Session;

namespace mPass.Tests
{
    // J1–J7, J23, J29, J30: getting into the app and out of it.
    public class JobsAccessTests
    {
        // Texts typed and the button pressed.
        static async Task Go(Page page, string button, params string[] texts)
        {
            await Fill(page, texts);
            // The button is matched by its exact Text on the page.
            await Press(Find<Button>(page, button));
        }

        // The same, and the dialog that answers it closed; its texts.
        static async Task<string[]> Try(Page page, string button, params string[] texts)
        {
            await Go(page, button, texts);
            // Answer is awaited only after the press, so the dialog read is the one that press
            // raised.
            return Texts(await Answer());
        }

        /// <summary>
        /// Any element with a matching Text, such as a label or a span, can be tapped. Press then
        /// looks for the tap gesture on it, under it or above it. First throws when no element has
        /// the text.
        /// </summary>
        static Task Tap(Page page, string text) => Press(Tree(page).First(e => e.GetType().GetProperty("Text")?.GetValue(e) as string == text));

        /// <summary>
        /// Sends the back button to the main page, as the device's hardware button would.
        /// </summary>
        static Task Back() => Ui(() => Application.Current.MainPage.SendBackButtonPressed());

        /// <summary>
        /// XDG_DATA_HOME is a new temporary folder set by Start, so each phone's files are
        /// separate.
        /// </summary>
        static string Data(string file) => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "mPass", file);

        // A local sign-in to the dashboard, until its background sign-in on the server has written User.json with a new token (so no late write reaches a later phone).
        static async Task Locally(string email, Func<Task> signIn)
        {
            // The User object is the one the server holds and updates, so a new token shows up
            // here without a request.
            var user = VaultServer.Store.Users[email].User;
            var token = user.Token;
            await signIn();
            await WaitPage<PasswordCategoryPage>();
            await Until(() => user.Token != token && File.ReadAllText(Data("mPass-General/User.json")).Contains(user.Token));
        }

        // A new phone with a registered account whose e-mail is not confirmed yet, on NewLoginPage.
        static async Task<(string, NewLoginPage)> Registered()
        {
            await Start();
            await Press(Find<Button>(await WaitPage<WalkthroughPage>(), "Get started"));
            // A new address per test, because the server's Store lives for the whole test process
            // and is shared by every test.
            var email = $"user{Guid.NewGuid():N}@mail.example";
            await Go(await WaitPage<SignupPage>(), "Register", email, Secret, Secret);
            return (email, await WaitPage<NewLoginPage>());
        }

        [Fact]
        public async Task J01_FirstStartAndWalkthrough()
        {
            await Start();
            var walk = await WaitPage<WalkthroughPage>();
            // The walkthrough carousel shows three slides.
            Assert.Equal(3, Find<CarouselViewControl>(walk).ItemsSource.Cast<object>().Count());
            await Press(Find<Button>(walk, "Get started"));
            await WaitPage<SignupPage>();
            await Back();
            await Tap(await WaitPage<WalkthroughPage>(), "Sign in");
            await WaitPage<NewLoginPage>();
            // With ExistingUser set, the next start opens MasterLoginPage instead of the
            // walkthrough.
            Preferences.Set("ExistingUser", true);
            await Restart();
            await WaitPage<MasterLoginPage>();
        }

        [Fact]
        public async Task J02_SignUp()
        {
            await Start();
            await Press(Find<Button>(await WaitPage<WalkthroughPage>(), "Get started"));
            var page = await WaitPage<SignupPage>();
            var email = $"user{Guid.NewGuid():N}@mail.example";
            // An e-mail made only of spaces counts as missing.
            Assert.Contains("Please enter your email address.", await Try(page, "Register", " ", Secret, Secret));
            Assert.Contains("Please enter a password.", await Try(page, "Register", email, "", Secret));
            Assert.Contains("The passwords do not match.", await Try(page, "Register", email, Secret, "other"));
            await Go(page, "Register", email, Secret, Secret);
            await WaitPage<NewLoginPage>();
            // Registration mails a link to the server's confirm endpoint.
            Assert.Contains("/api/email/confirm?", Mail(email));
            // The DeviceId that the server holds for the account is stored on the phone.
            Assert.Equal(VaultServer.Store.Users[email].User.DeviceId, Preferences.Get("DeviceId", null));
        }

        [Fact]
        public async Task J03_SignInOnTheServer()
        {
            var (email, page) = await Registered();
            Assert.Contains("Please enter your email address.", await Try(page, "Enter", "", Secret));
            await Go(page, "Enter", email, Secret);
            Assert.Contains("Please confirm your e-mail address first.", Texts(await Answer(false)));
            // A second mail to the address is awaited, and its last word is taken as the link.
            var link = await Until(() => VaultServer.Store.Mails.Count(m => m.To == email) == 2 ? Mail(email).Split(' ').Last() : null);
            // A wrong password is checked before confirming, so its message differs from the one
            // for an unconfirmed address.
            Assert.Contains("Wrong e-mail or password.", await Try(page, "Enter", email, "wrong"));
            // Only the link's path and query are used, appended to the harness's server address.
            await new System.Net.Http.HttpClient().GetAsync(Api + new Uri(link).PathAndQuery);
            var member = VaultServer.Store.Users[email];
            // Data added on the server before signing in must be downloaded into one JSON file per
            // item, named by its Id.
            member.Accounts.Add(new Account { Id = "a1", AccountName = "Mail", Password = "x" });
            member.Notes.Add(new Note { Id = "n1", NoteName = "Pin" });
            member.Categories.Add(new Category { Id = "c1", Name = "Work" });
            await Go(page, "Enter", email, Secret);
            await WaitPage<PasswordCategoryPage>();
            foreach (var file in new[] { "mPass-General/User.json", "mPass-Accounts/a1.json", "mPass-Notes/n1.json", "mPass-Categories/c1.json" })
                Assert.True(File.Exists(Data(file)), file);
            // stats.json appears later than the other files, so it is polled for.
            await Until(() => File.Exists(Data("mPass-General/stats.json")));
            Assert.True(Preferences.Get("ExistingUser", false));
        }

        [Fact]
        public async Task J04_LocalSignIn()
        {
            var email = await SignedIn();
            await Restart();
            var page = await WaitPage<MasterLoginPage>();
            Assert.Contains("Please enter a password.", await Try(page, "Enter", " "));
            Assert.Contains("The password is wrong.", await Try(page, "Enter", "wrong"));
            // With User.json gone and the API unreachable, the correct password gives the generic
            // error. The page then stays and no popup is left open.
            File.Delete(Data("mPass-General/User.json"));
            Environment.SetEnvironmentVariable("MPASS_API_URL", "http://127.0.0.1:1");
            Assert.Contains("Something went wrong. Please try again.", await Try(page, "Enter", Secret));
            await Task.Delay(500);
            Assert.Same(page, HostApp.Shown);
            Assert.Empty(PopupNavigation.PopupStack);
            Environment.SetEnvironmentVariable("MPASS_API_URL", Api);
            // With the server reachable again, the same page signs in.
            await Locally(email, () => Go(page, "Enter", Secret));
        }

        // A second phone: a free account is sent to the purchase page; bought there, a mailed code unlocks this phone.
        [Fact]
        public async Task J05_UnlockANewDevice()
        {
            var email = await SignedIn();
            await Start();
            await Tap(await WaitPage<WalkthroughPage>(), "Sign in");
            var page = await WaitPage<NewLoginPage>();
            // A free account on a second phone is refused with this message, and the purchase page
            // follows.
            Assert.Contains("Using your account on more than one device is a premium feature. Continue to see the premium options.", await Try(page, "Enter", email, Secret));
            var purchase = await WaitPage<PurchasePage>();
            CrossInAppBilling.Current.PurchaseResult = new InAppBillingPurchase { Id = "order5", ProductId = "mpassfullpro", State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow };
            await Press(Tree(purchase).OfType<Button>().First(b => b.CommandParameter as string == "Y"));
            await Answer();
            Assert.Contains("Your account is in use on another device. Continue to get a one-time password by email and allow this device.", await Try(await WaitPage<NewLoginPage>(), "Enter", email, Secret));
            var otp = await WaitPage<OTPPage>();
            Assert.Contains("Please enter the one-time password.", await Try(otp, "Continue", ""));
            // A code that is not a number gives the generic error, while a wrong number gives
            // "Wrong code." The real code is the last word of the newest mail.
            Assert.Contains("Something went wrong. Please try again.", await Try(otp, "Continue", "abc"));
            Assert.Contains("Wrong code.", await Try(otp, "Continue", "1"));
            Assert.Contains("This device can now use your account.", await Try(otp, "Continue", Mail(email).Split(' ').Last()));
            // After the code, the server's DeviceId for the account matches this phone's.
            Assert.Equal(VaultServer.Store.Users[email].User.DeviceId, Preferences.Get("DeviceId", null));
            await Press(Find<Button>(await WaitPage<NewLoginPage>(), "Enter"));
            await WaitPage<PasswordCategoryPage>();
        }

        [Fact]
        public async Task J06_FingerprintSignIn()
        {
            var email = await SignedIn();
            await Restart();
            // On a free account, the fingerprint tap leads to the purchase page.
            await Tap(await WaitPage<MasterLoginPage>(), "Tap to sign in with fingerprint");
            await WaitPage<PurchasePage>();
            await Back();
            await Locally(email, async () => await Go(await WaitPage<MasterLoginPage>(), "Enter", Secret));
            // After going premium, the tap only asks for fingerprint sign-in to be turned on in
            // Settings.
            await GoPremium();
            await Restart();
            var page = await WaitPage<MasterLoginPage>();
            await Tap(page, "Tap to sign in with fingerprint");
            Assert.Contains("Turn on fingerprint sign-in in Settings first.", Texts(await Answer()));
            await Locally(email, () => Go(page, "Enter", Secret));
            // The second switch on SettingsPage turns fingerprint sign-in on, as the last sign-in
            // below relies on.
            await Toggle(Tree(await Menu<SettingsPage>("Settings")).OfType<Switch>().ElementAt(1));
            await Restart();
            (Plugin.Fingerprint.CrossFingerprint.Current.Available, Plugin.Fingerprint.CrossFingerprint.Current.Authenticates) = (true, true);
            await Locally(email, async () => await Tap(await WaitPage<MasterLoginPage>(), "Tap to sign in with fingerprint"));
        }

        [Fact]
        public async Task J07_ForgotPassword()
        {
            var email = await SignedIn();
            await Restart();
            await Tap(await WaitPage<MasterLoginPage>(), "Forgot password?");
            var page = await WaitPage<ForgotPasswordPage>();
            Assert.Contains("Please enter your email address.", await Try(page, "Continue", ""));
            await Go(page, "Continue", email);
            var password = await WaitPage<NewPasswordPage>();
            // A password made only of spaces counts as missing.
            Assert.Contains("Please enter a password.", await Try(password, "Continue", " ", ""));
            Assert.Contains("The passwords do not match.", await Try(password, "Continue", "New#Pass7", "New#Pass8"));
            await Go(password, "Continue", "New#Pass7", "New#Pass7");
            var otp = await WaitPage<ForgotPasswordOTPPage>();
            // "x" counts as no one-time password.
            Assert.Contains("Please enter the one-time password.", await Try(otp, "Change password", "x"));
            Assert.Contains("Wrong code.", await Try(otp, "Change password", "1"));
            Environment.SetEnvironmentVariable("MPASS_API_URL", "http://127.0.0.1:1");
            // The correct code fails only because the server is unreachable.
            Assert.Contains("Something went wrong. Please try again.", await Try(otp, "Change password", Mail(email).Split(' ').Last()));
            Environment.SetEnvironmentVariable("MPASS_API_URL", Api);
            // The same mailed code still works after the failed attempt.
            await Go(otp, "Change password", Mail(email).Split(' ').Last());
            var login = await WaitPage<NewLoginPage>();
            await Go(login, "Enter", email, "New#Pass7");
            await WaitPage<PasswordCategoryPage>();
        }

        [Fact]
        public async Task J23_PurchaseCheckAtSignIn()
        {
            var email = await SignedIn();
            CrossInAppBilling.Current.Purchases = new[] { new InAppBillingPurchase { Id = "order23", ProductId = "mpassonepro", State = PurchaseState.Purchased } };
            await Restart();
            await Locally(email, async () => await Go(await WaitPage<MasterLoginPage>(), "Enter", Secret));
            await Until(() => VaultServer.Store.Users[email].Purchases.Any(p => p.Id == "order23"));
        }

        [Fact]
        public async Task J29_LogOut()
        {
            await SignedIn();
            await Menu<MasterLoginPage>("Log out");
            // Logging out leaves MasterLoginPage as the only page on the navigation stack.
            Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);
        }

        // The 15th start asks; No counts a decline, so the 30th asks again; Yes opens the store and the 31st stays quiet.
        [Fact]
        public async Task J30_RatePrompt()
        {
            await Start();
            // Start counts as the first start, so the loop covers starts 2 to 31.
            for (var start = 2; start <= 31; start++)
            {
                await Restart();
                await WaitPage<WalkthroughPage>();
                if (start == 15 || start == 30)
                {
                    var (output, screen) = (new StringWriter(), Console.Out);
                    Console.SetOut(output);
                    // Answer(true) on the 30th start accepts the prompt, which opens the store.
                    // The 15th start declines it.
                    Assert.Contains("Do you enjoy the app? Please rate it in the store.", Texts(await Answer(start == 30)));
                    // Gives the launcher time to write before output is restored.
                    await Task.Delay(300);
                    Console.SetOut(screen);
                    Assert.Equal(start == 30, output.ToString().Contains("open: https://play.google.com/"));
                }
            }
            // The 31st start must show no prompt.
            await Task.Delay(300);
            Assert.Empty(PopupNavigation.PopupStack);
        }
    }
}
