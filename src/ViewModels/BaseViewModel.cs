/*
 * Shared view-model base for the app's screens. It drives Xamarin.Forms navigation, syncs
 * accounts, notes, categories and stats between a REST API and per-type local folders, checks
 * store purchases and reports them to the server, and prompts for app ratings. Data moves in two
 * steps: the Load methods fetch lists with the current user's token and write each item as its own
 * JSON file, and the LoadLocal methods later read those files back into view collections. Save,
 * update and delete calls post to the API and, on success, refetch the list or remove the matching
 * local file. File access goes through GetFolder, which maps a FolderEmum value to a folder-name
 * constant, and then through the platform IFileOperation service; failures in the network calls
 * are logged to App Center crash tracking rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using mPass.Helpers;
using mPass.Interfaces;
using mPass.Models;
using mPass.Views;
using mPassCore.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    /// <summary>
    /// Extends the MvvmHelpers base, whose SetProperty raises change notifications for the bindable
    /// properties below.
    /// </summary>
    public class BaseViewModel : MvvmHelpers.BaseViewModel
    {

        #region Constants

        /// <summary>
        /// Folder names handed to the platform file service; GetFolder picks one per FolderEmum
        /// value, and each synced item is stored in one of them as a file named by its Id.
        /// </summary>
        public const string NotesFolderPath = "mPass-Notes";
        public const string AccountsFolderPath = "mPass-Accounts";
        public const string CategoriesFolderPath = "mPass-Categories";
        public const string GeneralFolderPath = "mPass-General";        

        #endregion


        #region ObserverCollections

        private ObservableCollection<Account> _accounts;
        private ObservableCollection<Note> _notes;
        private List<Category> _categories;

        /// <summary>
        /// Setters go through SetProperty, which raises PropertyChanged only when a different
        /// collection reference is assigned; adding or removing items relies on the
        /// ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<Account> AllAccounts
        {
            get => _accounts;
            set => SetProperty(ref _accounts, value);
        }

        public ObservableCollection<Note> AllNotes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        /// <summary>
        /// A plain List, so unlike the two collections above, adding or removing categories raises
        /// no change notification; only assigning a new list does.
        /// </summary>
        public List<Category> AllCategories
        {
            get => _categories;
            set => SetProperty(ref _categories, value);
        }


        #endregion


        #region Properties

        protected Color _color;

        public bool IsBackButtonVisible => true;

        /// <summary>
        /// Both read the current user's premium flag on each access; no setter here raises a change
        /// notice for them.
        /// </summary>
        public bool ShowAds => !IsPremium;

        public bool IsPremium => AppInstance.Essentials.CurrentUser.IsPremium;

        /// <summary>
        /// Recomputed on every read through GetAdUnitId.
        /// </summary>
        public string AdUnitId => GetAdUnitId();

        /// <summary>
        /// Casts the running Xamarin.Forms application to the app's own App type to reach
        /// Essentials.CurrentUser, whose Token authorizes every API call in this class.
        /// </summary>
        public App AppInstance => (App)Application.Current;

        #endregion


        #region Commands

        /// <summary>
        /// Each read of these properties creates a new Command instance wrapping the navigation
        /// method.
        /// </summary>
        private ICommand BackCommand => new Command(PopMasterDetails);

        private ICommand ShowMenuCommand => new Command(ShowMenu);

        #endregion


        #region PageMethods

        public void ShowMenu()
        {
            // Toggles the dashboard flyout only when the root's visible page is a
            // MasterDetailPage; otherwise nothing happens. The cast expects MainPage to be a
            // NavigationPage, which is what SetMainPage installs.
            if (((Application.Current.MainPage as NavigationPage).CurrentPage is MasterDetailPage mastRoot))
                mastRoot.IsPresented = !mastRoot.IsPresented;
        }

        /// <summary>
        /// Makes a login page the new navigation root. It is inserted below the current first page,
        /// and PopToRootAsync then removes everything above it. The ExistingUser preference reads
        /// as false when it was never set, so a fresh install gets NewLoginPage.
        /// </summary>
        protected async void Logout()
        {
            // Determine the page to navigate based on whether the user already exists.
            if (Preferences.Get("ExistingUser", false))
                AppInstance.MainPage.Navigation.InsertPageBefore(new MasterLoginPage(), AppInstance.MainPage.Navigation.NavigationStack.First());
            else
                AppInstance.MainPage.Navigation.InsertPageBefore(new NewLoginPage(), AppInstance.MainPage.Navigation.NavigationStack.First());

            // Popping only after the insert matters: the inserted login page is by then the root,
            // so it ends up as the only page left on the stack.
            await AppInstance.MainPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Replaces the whole navigation tree on the UI thread, wrapping the page in a
        /// NavigationPage that the casts in ShowMenu, LoadMasterDetails and PopMasterDetails depend
        /// on.
        /// </summary>
        protected void SetMainPage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new NavigationPage(page);
            });
        }

        /// <summary>
        /// These helpers act on the root navigation stack, not on a dashboard's Detail stack, which
        /// LoadMasterDetails and PopMasterDetails handle.
        /// </summary>
        protected Task PushPageAsync(Page page)
        {
            return Application.Current.MainPage.Navigation.PushAsync(page);
        }

        protected Task PushModalAsync(Page page)
        {
            return Application.Current.MainPage.Navigation.PushModalAsync(page);
        }

        protected Task PopPageAsync()
        {
            return Application.Current.MainPage.Navigation.PopAsync();
        }

        protected Task PopPopupAsync()
        {
            // PopPopupAsync is the Rg.Plugins.Popup extension; it removes the top popup page
            // rather than a regular navigation page.
            return Application.Current.MainPage.Navigation.PopPopupAsync();
        }

        public async void LoadMasterDetails(Page detailPage, bool removePage = false)
        {
            // Pushes onto the dashboard's Detail stack so the flyout stays available, then closes
            // the flyout. If the root's current page is not a MasterDetailPage, the page is not
            // shown. Being async void, callers cannot await the push.
            if ((Application.Current.MainPage as NavigationPage).CurrentPage is MasterDetailPage page)
            {
                await page.Detail.Navigation.PushAsync(detailPage);
                page.IsPresented = false;
            }
        }

        public void PopMasterDetails()
        {
            // The page is captured before dispatching. The pop then runs on the UI thread: with a
            // MasterDetailPage it pops the Detail stack, otherwise it pops the root stack.
            var page = (Application.Current.MainPage as NavigationPage).CurrentPage as MasterDetailPage;

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (page != null)
                    await page.Detail.Navigation.PopAsync();
                else
                    await AppInstance.MainPage.Navigation.PopAsync();
            });
        }

        public void PopMasterDetails(Page detailPage)
        {
            // Resets the app to a fresh dashboard whose Detail shows the given page inside its own
            // NavigationPage, discarding the current navigation history. A null page leaves
            // everything unchanged.
            if (detailPage != null)
            {
                var masterDetailsPage = new DashboardMasterDetailPage
                {
                    Detail = new NavigationPage(detailPage)
                };
                SetMainPage(masterDetailsPage);
            }
        }

        #endregion


        #region Operations

        private string GetAdUnitId()
        {
            var adUnitId = string.Empty;

            // Picks a per-platform ad unit constant. Any other RuntimePlatform value falls to
            // default and yields an empty string.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    adUnitId = "ANDROID_AD_UNIT_ID";
                    break;
                case Device.iOS:
                    adUnitId = "IOS_AD_UNIT_ID";
                    break;
                case Device.UWP:
                    adUnitId = "UWP_AD_UNIT_ID";
                    break;
                default:
                    break;
            }

            return adUnitId;
        }

        public string GetTranslation(string key)
        {
            // Pass-through to TranslationHelper so views and dialogs can resolve localized text by
            // key.
            return TranslationHelper.GetValue(key);
        }

        public async Task<bool> UpdatePremium(bool isPremium, DateTimeOffset expiry)
        {
            // Posts a User carrying only the premium flag and expiry, authorized with the current
            // user's token. Returns true only when the response reports success; an unsuccessful
            // response, or any exception (logged), gives false.
            var url = $"https://vault-api.example/api/user/premium/update";

            var user = new User
            {
                ExpiryDate = expiry,
                IsPremium = isPremium
            };

            try
            {
                // add update premium
                var response = await ApiCaller.Post(url, user, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return false;
        }

        #endregion


        #region PurchaseManager

        /// <summary>
        /// Check available purchases
        /// </summary>
        public async void CheckPurchase()
        {
            // Async void, so callers cannot await it or observe errors. Every exception path is
            // caught and logged, and the finally block disconnects billing even after the early
            // returns below.
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync();

                if (connected)
                {
                    var itemType = ItemType.Subscription;

                    // On UWP the purchases are queried as in-app purchases instead of
                    // subscriptions.
                    if (Device.RuntimePlatform == "UWP")
                        itemType = ItemType.InAppPurchase;

                    var purchases = await billing.GetPurchasesAsync(itemType);

                    if (purchases != null)
                    {
                        try
                        {
                            // get ProOne purchase
                            var currentOnePurchase = new InAppBillingPurchase();
                            // productId ends up holding the id of the last purchase enumerated.
                            // The one-pro loop runs after the full-pro loop, so a one-pro id wins
                            // when both tiers exist.
                            var productId = string.Empty;
                            // Each tier matches either of two product ids. Where is lazily
                            // evaluated, so these filters only run when the loops below enumerate
                            // them.
                            var proOnePurchases = purchases.Where(p => p.ProductId == "mpassonepro" || p.ProductId == "onepro");
                            var proFullPurchases = purchases.Where(p => p.ProductId == "mpassfullpro" || p.ProductId == "fullpro");

                            // get all the purchases to update server information
                            var userPurchases = new List<UserPurchase>();
                            if (proFullPurchases != null)
                            {
                                foreach (var purchase in proFullPurchases)
                                {
                                    productId = purchase.ProductId;
                                    // Copies each store purchase into the server model, converting
                                    // the purchase state enum to its integer value.
                                    userPurchases.Add(new UserPurchase
                                    {
                                        Id = purchase.Id,
                                        ProductId = purchase.ProductId,
                                        PurchaseToken = purchase.PurchaseToken,
                                        State = (int)purchase.State,
                                        TransactionDateUtc = purchase.TransactionDateUtc,
                                        AutoRenewing = purchase.AutoRenewing,
                                    });
                                }
                            }
                            if (proOnePurchases != null)
                            {
                                foreach (var purchase in proOnePurchases)
                                {
                                    productId = purchase.ProductId;
                                    userPurchases.Add(new UserPurchase
                                    {
                                        Id = purchase.Id,
                                        ProductId = purchase.ProductId,
                                        PurchaseToken = purchase.PurchaseToken,
                                        State = (int)purchase.State,
                                        TransactionDateUtc = purchase.TransactionDateUtc,
                                        AutoRenewing = purchase.AutoRenewing,
                                    });
                                }
                            }

                            // update the purchases in server
                            UpdateAllPurchases(userPurchases);


                            // if pro purchase is null then remove it from user
                            if (proOnePurchases == null && proFullPurchases == null)
                            {
                                Preferences.Set("mpassfullpro", false);
                                Preferences.Set("mpassonepro", false);
                                return;
                            }

                            // Writes false under the preference key named by productId. When no
                            // purchase matched either tier, productId is still empty and this
                            // write is skipped.
                            if (!string.IsNullOrWhiteSpace(productId))
                                Preferences.Set(productId, false);
                            return;

                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                            return;
                        }
                    }

                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                //Billing Exception handle this based on the type
                Microsoft.AppCenter.Crashes.Crashes.TrackError(purchaseEx);
            }
            catch (Exception ex)
            {
                //Something else has gone wrong, log it
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // Runs on every exit, including the returns inside the try and failures of
                // ConnectAsync, so DisconnectAsync is called on every path.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Save or update one product only
        /// </summary>
        public async void SavePurchase(UserPurchase userPurchase)
        {
            // SavePurchase, UpdateAllPurchases and UpdatePurchase are async void, so callers
            // cannot await them. The response is only checked for success, and failures are only
            // logged, so the caller never learns the outcome.
            var url = $"https://vault-api.example/api/user/purchase/save";

            try
            {
                var response = await ApiCaller.Post(url, userPurchase, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    return;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Update all purchases
        /// </summary>
        public async void UpdateAllPurchases(List<UserPurchase> userPurchases)
        {
            // Sends the whole list in one request. CheckPurchase calls this without awaiting, so
            // the request may still be running when CheckPurchase moves on.
            var url = $"https://vault-api.example/api/user/purchase/updateall";

            try
            {
                var response = await ApiCaller.Post(url, userPurchases, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    return;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Update product details
        /// </summary>
        public async void UpdatePurchase(UserPurchase userPurchase)
        {
            // Same shape as SavePurchase, but posts a single purchase to the update endpoint.
            var url = $"https://vault-api.example/api/user/purchase/update";

            try
            {
                var response = await ApiCaller.Post(url, userPurchase, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    return;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Revoke all premium
        /// </summary>
        private async void RevokePremium()
        {
            // Turns premium off locally first, in preferences and on the in-memory user, and only
            // then tells the server. The app therefore shows the free tier even if the server call
            // fails, and UpdatePremium's result is ignored.
            var isPremium = false;
            var expiryDate = new DateTimeOffset(DateTime.Now);

            // set premium variables
            Preferences.Set("IsPremium", isPremium);
            // Preferences receive only the date part, midnight of today's local date, while the
            // server gets the full current timestamp.
            Preferences.Set("ExpiryDate", expiryDate.Date);
            AppInstance.Essentials.CurrentUser.IsPremium = isPremium;

            await UpdatePremium(isPremium, expiryDate);
        }

        #endregion


        #region Rating

        /// <summary>
        /// Writes all three rating keys together into Application.Current.Properties, so every
        /// outcome records rated, counter and retry count at once.
        /// </summary>
        private void SaveSettings(bool rated, int counter, int retryCount)
        {
            Application.Current.Properties["rated"] = rated;
            Application.Current.Properties["retrycount"] = retryCount;
            Application.Current.Properties["counter"] = counter;
        }

        public void RatingNotifier()
        {
            // Prompts at most maxRetry times. Each prompt needs counter to reach bench times one
            // more than the retries so far: with bench 15, retryCount 0 needs counter 15 or more,
            // 1 needs 30, 2 needs 45, and 3 stops prompting.
            var maxRetry = 3;
            var bench = 15;

            // First run: seeds all three keys so the Convert calls below always find a value.
            if (!Application.Current.Properties.ContainsKey("rated"))
            {
                Application.Current.Properties["rated"] = false;
                Application.Current.Properties["retrycount"] = 0;
                Application.Current.Properties["counter"] = 0;
            }

            var rated = Convert.ToBoolean(Application.Current.Properties["rated"]);
            var counter = Convert.ToInt32(Application.Current.Properties["counter"]);
            var retryCount = Convert.ToInt32(Application.Current.Properties["retrycount"]);

            // Writes back the values just read, unchanged.
            SaveSettings(rated, counter, retryCount);

            if (!rated && retryCount < maxRetry && counter >= (bench * (retryCount + 1)))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The dialog is shown on the UI thread. The Yes and No callbacks record
                    // different outcomes through SaveSettings.
                    MessageDialog.Show(GetTranslation("RateAppText"), GetTranslation("RateMsgText"), DialogType.Question,
                        GetTranslation("YesText"), () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    var url = "https://play.google.com/store/apps/details?id=com.example.passwordmanager";

                                    // UWP opens its own store listing instead of the Android one.
                                    if (Device.RuntimePlatform == "UWP")
                                        url = "https://www.microsoft.com/store/apps/STORE_APP_ID";

                                    // The launch is not awaited. Rated is saved as true right
                                    // after starting it, which ends all future prompts without
                                    // waiting for the launch result.
                                    _ = Launcher.OpenAsync(new Uri(url));
                                    SaveSettings(true, counter, retryCount);
                                }
                                catch (Exception ex)
                                {
                                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                                }
                            });
                        },
                        GetTranslation("NoText"), () =>
                        {
                            // No counts a retry and marks rated once retries reach maxRetry. For
                            // example, retryCount 1 becomes 2 with rated false, while 2 becomes 3
                            // with rated true; counter is kept as is.
                            SaveSettings((retryCount + 1) >= maxRetry, counter, (retryCount + 1));
                        });
                });
            }
        }

        #endregion


        #region GeneralMethods

        public void RestartApp(string languageCode = null)
        {
            // Asks for confirmation first. On Yes it stores the language code when one is given,
            // then returns to the login page through Logout on the UI thread. No passes a null
            // callback, so nothing changes.
            MessageDialog.Show(GetTranslation("DefaultLanguageText"), GetTranslation("RestartAppText"), DialogType.Question, GetTranslation("YesText"), () =>
            {
                if(languageCode != null)
                    Preferences.Set("language", languageCode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Move to the login page
                    Logout();
                });
            }, GetTranslation("NoText"), null);
        }

        #endregion


        #region LoadFromServer

        public async Task LoadAccounts()
        {
            // Fetches the user's accounts and writes each one, serialized again from the model, as
            // {Id}.json in the accounts folder. It does not fill AllAccounts and does not remove
            // local files for accounts absent from the response. Any error, including a JSON parse
            // failure, is logged and stops the remaining writes.
            var url = $"https://vault-api.example/api/account";

            try
            {
                var response = await ApiCaller.Get(url, AppInstance.Essentials.CurrentUser.Token);

                if (response.Successful)
                {
                    var accounts = JsonConvert.DeserializeObject<List<Account>>(response.Response.ToString());
                    foreach (var item in accounts)
                    {
                        await SaveFile(JsonConvert.SerializeObject(item), $"{item.Id}.json", FolderEmum.Accounts);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async Task LoadNotes()
        {
            // Same flow as LoadAccounts, for notes and the notes folder.
            var url = $"https://vault-api.example/api/note";

            try
            {
                var response = await ApiCaller.Get(url, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                {
                    var notes = JsonConvert.DeserializeObject<List<Note>>(response.Response.ToString());
                    foreach (var item in notes)
                    {
                        await SaveFile(JsonConvert.SerializeObject(item), $"{item.Id}.json", FolderEmum.Notes);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async Task LoadCategories(bool sync = false)
        {
            // Same flow for categories. After saving, LoadLocalCategories is started on a
            // background thread without being awaited.
            var url = $"https://vault-api.example/api/categories";

            try
            {
                var response = await ApiCaller.Get(url, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                {
                    var categories = JsonConvert.DeserializeObject<List<Category>>(response.Response.ToString());
                    foreach (var item in categories)
                    {
                        await SaveFile(JsonConvert.SerializeObject(item), $"{item.Id}.json", FolderEmum.Categories);
                    }

                    _ = Task.Run(() => LoadLocalCategories());
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async Task LoadStats()
        {
            // Stores the raw response text in stats.json without parsing it; LoadLocalStats parses
            // it later.
            var url = $"https://vault-api.example/api/user/stats";

            try
            {
                var response = await ApiCaller.Get(url, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                {
                    await SaveFile(response.Response.ToString(), "stats.json", FolderEmum.General);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion


        #region AddUpdatePassword

        private async void SaveAccount(Account account)
        {
            // Posts a new account and, on success, starts LoadAccounts in the background to
            // refresh the local files from the server. The task is discarded, so this method
            // finishes without waiting for the refresh.
            var url = $"https://vault-api.example/api/account/new";

            try
            {
                // add account
                var response = await ApiCaller.Post(url, account, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadAccounts());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void SaveNote(Note note)
        {
            // Same create-then-refresh pattern for notes, refetching through LoadNotes.
            var url = $"https://vault-api.example/api/note/new";

            try
            {
                var response = await ApiCaller.Post(url, note, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadNotes());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void SaveCategory(Category category)
        {
            // Same create-then-refresh pattern for categories, refetching through LoadCategories.
            var url = $"https://vault-api.example/api/category/new";

            try
            {
                var response = await ApiCaller.Post(url, category, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadCategories());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void UpdateAccount(Account account)
        {
            // Updates follow the save pattern, differing only in the endpoint; a successful post
            // refetches all accounts.
            var url = $"https://vault-api.example/api/account/update";

            try
            {
                var response = await ApiCaller.Post(url, account, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadAccounts());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void UpdateNote(Note note)
        {
            // Note update; a successful post refetches all notes.
            var url = $"https://vault-api.example/api/note/update";

            try
            {
                var response = await ApiCaller.Post(url, note, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadNotes());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void UpdateCategory(Category category)
        {
            // Category update; a successful post refetches all categories.
            var url = $"https://vault-api.example/api/category/update";

            try
            {
                var response = await ApiCaller.Post(url, category, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = Task.Run(() => LoadCategories());
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion


        #region DeleteAccount

        private async void DeleteAccount(Account account)
        {
            // Deletes on the server first and removes the local {Id}.json only on success, so a
            // failed request leaves the local copy in place. The file delete's result is
            // discarded.
            var url = $"https://vault-api.example/api/account/delete";

            // delete account
            try
            {
                var response = await ApiCaller.Post(url, account, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = await DeleteFile($"{account.Id}.json", FolderEmum.Accounts);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void DeleteNote(Note note)
        {
            // Same server-then-local delete order for notes.
            var url = $"https://vault-api.example/api/note/delete";

            try
            {
                var response = await ApiCaller.Post(url, note, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = await DeleteFile($"{note.Id}.json", FolderEmum.Notes);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void DeleteCategory(Category category)
        {
            // Same server-then-local delete order for categories.
            var url = $"https://vault-api.example/api/category/delete";

            try
            {
                var response = await ApiCaller.Post(url, category, AppInstance.Essentials.CurrentUser.Token);
                if (response.Successful)
                    _ = await DeleteFile($"{category.Id}.json", FolderEmum.Categories);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion


        #region LoadFromFiles

        public async Task<ObservableCollection<Account>> LoadLocalAccounts()
        {
            // Reads every file in the accounts folder into a fresh collection. A file that fails
            // to parse is logged and skipped, and a null result is dropped. A missing category
            // becomes Uncategorized, and a missing Hex takes the ThemeColor resource as hex before
            // TransformAccount produces the item that is added.
            var accounts = new ObservableCollection<Account>();

            var accountArr = await OpenFiles(FolderEmum.Accounts);

            if (accountArr != null)
            {
                foreach (var item in accountArr)
                {
                    try
                    {
                        var account = JsonConvert.DeserializeObject<Account>(item);
                        if (account != null)
                        {
                            if (string.IsNullOrWhiteSpace(account?.Category))
                                account.Category = "Uncategorized";

                            account.Hex = string.IsNullOrWhiteSpace(account.Hex) ? ((Color)Application.Current.Resources["ThemeColor"]).ToHex() : account.Hex;
                            accounts.Add(account.TransformAccount());
                        }
                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }
            }

            return accounts;
        }

        public async Task<ObservableCollection<Note>> LoadLocalNotes()
        {
            // Notes counterpart of LoadLocalAccounts, with the same defaults; TransformNote
            // produces each item added. A file that fails to parse is logged and skipped.
            var notes = new ObservableCollection<Note>();

            var noteArr = await OpenFiles(FolderEmum.Notes);
            foreach (var item in noteArr)
            {
                try
                {
                    var note = JsonConvert.DeserializeObject<Note>(item);

                    if (string.IsNullOrWhiteSpace(note.Category))
                        note.Category = "Uncategorized";

                    note.Hex = string.IsNullOrWhiteSpace(note.Hex) ? ((Color)Application.Current.Resources["ThemeColor"]).ToHex() : note.Hex;
                    notes.Add(note.TransformNote());
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }

            return notes;
        }

        public async Task<List<Category>> LoadLocalCategories()
        {
            // Parses every non-blank file in the categories folder, skipping and logging ones that
            // fail. It then appends one default Category, removes duplicates by Category's
            // equality, and sorts by Name.
            var categories = new ObservableCollection<Category>();

            var categoryArr = await OpenFiles(FolderEmum.Categories);

            if (categoryArr != null)
            {
                foreach (var item in categoryArr)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        try
                        {
                            categories.Add(JsonConvert.DeserializeObject<Category>(item));
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }
                    }
                }
            }

            // add new categories
            categories.Add(new Category());

            return categories?.Distinct()?.OrderBy(x => x.Name)?.ToList();
        }

        public async Task<DashboardStats> LoadLocalStats()
        {
            // Returns null when the stored text is null or whitespace. Otherwise the text is
            // parsed, and a parse error reaches the caller because nothing here catches it.
            var statFile = await OpenFile("stats.json", FolderEmum.General);

            if (!string.IsNullOrWhiteSpace(statFile))
                return JsonConvert.DeserializeObject<DashboardStats>(statFile);

            return null;
        }

        #endregion


        #region FILE MANAGER

        public async Task<bool> SaveFile(string txt, string filename, FolderEmum folderType = FolderEmum.General)
        {
            // Each file helper resolves the folder name through GetFolder and delegates to the
            // IFileOperation implementation registered with DependencyService. Exceptions are not
            // caught at this level.
            var folder = GetFolder(folderType);
            return await DependencyService.Get<IFileOperation>().SaveText(folder, filename, txt);
        }

        public async Task<string> OpenFile(string filename, FolderEmum folderType = FolderEmum.General)
        {
            var folder = GetFolder(folderType);
            return await DependencyService.Get<IFileOperation>().LoadFile(folder, filename);
        }

        public async Task<List<string>> OpenFiles(FolderEmum folderType = FolderEmum.General)
        {
            // Yields one string per file in the folder; the LoadLocal methods parse each string as
            // one JSON object.
            var folder = GetFolder(folderType);
            return await DependencyService.Get<IFileOperation>().LoadAllFiles(folder);
        }

        public async Task<bool> DeleteFile(string filename, FolderEmum folderType = FolderEmum.General)
        {
            var folder = GetFolder(folderType);
            return await DependencyService.Get<IFileOperation>().DeleteFile(folder, filename);
        }

        public async Task<bool> DeleteFiles(FolderEmum folderType = FolderEmum.General)
        {
            var folder = GetFolder(folderType);
            return await DependencyService.Get<IFileOperation>().DeleteAllFiles(folder);
        }

        /// <summary>
        /// Selects the storage folder for the file helpers; General is also their default argument.
        /// </summary>
        public enum FolderEmum
        {
            Accounts,
            Notes,
            Categories,
            General
        }

        /// <summary>
        /// Gets the folder based on the input enum
        /// </summary>
        /// <returns>Folder path string</returns>
        private string GetFolder(FolderEmum folderType)
        {
            var folder = string.Empty;

            // Any value other than Accounts, Notes or Categories, including General, maps to the
            // general folder.
            switch (folderType)
            {
                case FolderEmum.Accounts:
                    folder = AccountsFolderPath;
                    break;
                case FolderEmum.Notes:
                    folder = NotesFolderPath;
                    break;
                case FolderEmum.Categories:
                    folder = CategoriesFolderPath;
                    break;
                default:
                    folder = GeneralFolderPath;
                    break;
            }

            return folder;
        }

        #endregion
    }
}
