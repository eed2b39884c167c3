/*
 * Backs the premium purchase screen. It builds a fixed list of premium feature cards and fetches
 * the store's localized prices in the background, replacing the default price and savings strings
 * when they arrive. It then lets the user pick a monthly or yearly plan and buys it through
 * CrossInAppBilling. The plan choice lives in MonthlyChecked and YearlyChecked, which the commands
 * and Subscribe set before Purchase reads them. Both store routines connect before their billing
 * calls and disconnect in a finally block. A successful purchase is written to Preferences, to the
 * current user and through SavePurchase before the page is popped.
 */
using mPassCore.Models;
using mPass.Models;
using mPass.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.InAppBilling;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Plugin.InAppBilling.Abstractions;

namespace mPass.ViewModels
{
    public class PurchaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Feature cards shown on the screen, filled once by LoadPurchaseItems from the
        /// constructor.
        /// </summary>
        private ObservableCollection<Walkthrough> purchaseItems;
        private bool monthlyChecked;
        /// <summary>
        /// Default savings text shown until LoadAllPrice computes one from real store prices; it
        /// stays as is if the prices cannot be read or either price is zero.
        /// </summary>
        private string saveText = "(Saves 80%. 12 months at $0.62/mo). LIMITED OFFER!";
        /// <summary>
        /// Yearly is the preselected plan; Purchase treats any state where MonthlyChecked is false
        /// as yearly.
        /// </summary>
        private bool yearlyChecked = true;
        private string yearlyPrice = "$7.49";
        private string monthlyPrice = "$2.99";

        /// <summary>
        /// Cards are built synchronously. Price loading runs on a thread-pool task without being
        /// awaited, so the page first shows the default prices and updates them once the store
        /// answers.
        /// </summary>
        public PurchaseViewModel()
        {
            LoadPurchaseItems();
            Task.Run(()=> { LoadAllPrice(); });
        }

        public ObservableCollection<Walkthrough> PurchaseItems
        {
            get => purchaseItems;
            set => SetProperty(ref purchaseItems, value);
        }

        public string SaveText
        {
            get => saveText;
            set => SetProperty(ref saveText, value);
        }

        public bool MonthlyChecked
        {
            get => monthlyChecked;
            set => SetProperty(ref monthlyChecked, value);
        }

        public bool YearlyChecked
        {
            get => yearlyChecked;
            set => SetProperty(ref yearlyChecked, value);
        }

        public string YearlyPrice
        {
            get => yearlyPrice;
            set => SetProperty(ref yearlyPrice, value);
        }

        public string MonthlyPrice
        {
            get => monthlyPrice;
            set => SetProperty(ref monthlyPrice, value);
        }

        /// <summary>
        /// Each read of a command property creates a new Command instance.
        /// </summary>
        public ICommand PurchaseCommand => new Command(Purchase);

        public ICommand SubscribeCommand => new Command<string>(Subscribe);

        /// <summary>
        /// The two selection commands always set both flags, so exactly one plan stays selected.
        /// </summary>
        public ICommand YearlyCheckedCommand => new Command(()=> {
            YearlyChecked = true;
            MonthlyChecked = false;
        });

        public ICommand MonthlyCheckedCommand => new Command(() => {
            YearlyChecked = false;
            MonthlyChecked = true;
        });

        /// <summary>
        /// Opens whatever URL string the view passes as the command parameter.
        /// </summary>
        public ICommand LinkCommand => new Command<string>(async (url) => { await Launcher.OpenAsync(url); });

        /// <summary>
        /// Six cards with translated heading and caption text and a local image file name.
        /// </summary>
        private void LoadPurchaseItems()
        {
            PurchaseItems = new ObservableCollection<Walkthrough>(new Walkthrough[]
            {
                new Walkthrough() {
                    Heading = GetTranslation("PasswordHealthReportText"),
                    Caption = GetTranslation("PasswordHealthCaptionText"),
                    Image = "report.png"
                },
                new Walkthrough() {
                    Heading = GetTranslation("SyncAcrossDeviceText"),
                    Caption = GetTranslation("SyncAcrossDeviceCaptionText"),
                    Image = "sync.png"
                },
                new Walkthrough() {
                    Heading = GetTranslation("UnlimitedVaultText"),
                    Caption = GetTranslation("UnlimitedVaultCaptionText"),
                    Image = "vault.png"
                },
                new Walkthrough() {
                    Heading = GetTranslation("FingerprintAuthenticationText"),
                    Caption = GetTranslation("FingerprintAuthenticationCaptionText"),
                    Image = "authentication.png"
                },
                new Walkthrough() {
                    Heading = GetTranslation("OtherPremiumText"),
                    Caption = GetTranslation("OtherPremiumCaptionText"),
                    Image = "hidden.png"
                },
                new Walkthrough() {
                    Heading = GetTranslation("RemoveAdText"),
                    Caption = GetTranslation("RemoveAdCaptionText"),
                    Image = "ads.png"
                }
            });
        }

        /// <summary>
        /// Asks the store for both plan products and updates the price and savings texts. The
        /// store's list is treated as positional: the first product's ID decides whether it is the
        /// monthly or the yearly plan. Any exception, including the list holding fewer than two
        /// items, is sent to Crashes.TrackError, and the defaults remain.
        /// </summary>
        private async void LoadAllPrice()
        {
            // Product IDs differ per platform; on Android the shorter pair is queried.
            string[] ids = { "mpassonepro", "mpassfullpro" };
            if (Device.RuntimePlatform == "Android")
            {
                ids = new string[]{ "onepro", "fullpro" };
            }
            try
            {
                if(await CrossInAppBilling.Current.ConnectAsync())
                {
                    // iOS queries the products as subscriptions; every other platform queries them
                    // as in-app purchases.
                    ItemType itemType = ItemType.InAppPurchase;
                    if (Device.RuntimePlatform == "iOS")
                        itemType = ItemType.Subscription;

                    var productIds = await CrossInAppBilling.Current.GetProductInfoAsync(itemType, ids);
                    if(productIds != null)
                    {
                        var monthly = productIds.ElementAt(0);
                        var yearly = productIds.ElementAt(1);

                        // The first product's currency code is used for both plans and for the
                        // fallback strings.
                        string currencyCode = monthly.CurrencyCode;
                        // First product is the monthly plan: prices map directly.
                        if (monthly.ProductId == "mpassonepro" || monthly.ProductId == "onepro")
                        {
                            string localizedMonthlyPrice = monthly.LocalizedPrice.ToString();
                            string localizedYearlyPrice = yearly.LocalizedPrice.ToString();

                            // The store's localized string is preferred. Otherwise micros are
                            // converted, for example 2990000 micros becomes "USD 2.99" when the
                            // currency code is USD.
                            if(!string.IsNullOrWhiteSpace(localizedMonthlyPrice))
                                MonthlyPrice = localizedMonthlyPrice;
                            else
                                MonthlyPrice = currencyCode + " " + (monthly.MicrosPrice / 1000000d).ToString("N2");

                            if (!string.IsNullOrWhiteSpace(localizedYearlyPrice))
                                YearlyPrice = localizedYearlyPrice;
                            else
                                YearlyPrice = currencyCode + " " + (yearly.MicrosPrice / 1000000d).ToString("N2");

                            double monthlyMicroPrice = monthly.MicrosPrice / 1000000d;
                            double yearlyMicroPrice = yearly.MicrosPrice / 1000000d;

                            // Guards against dividing by zero below; the price labels are already
                            // updated, but SaveText keeps its default.
                            if (monthlyMicroPrice == 0 || yearlyMicroPrice == 0)
                                return;

                            // Savings equal the yearly price against twelve monthly payments. For
                            // example, 7.49 / (2.99 × 12) ≈ 0.2087, which becomes 20 after
                            // truncation, so save is 80. The per-month figure is 7.49 / 12, shown
                            // as 0.62, with the currency code joined directly before it.
                            int save = 100 - (int)((yearlyMicroPrice / (monthlyMicroPrice * 12)) * 100);
                            double monthlyPriceEqual = yearlyMicroPrice / 12; //compare for price of 12 months using yearly plan
                            SaveText = "(Saves " + save.ToString("0") + "%. 12 months at " + currencyCode + monthlyPriceEqual.ToString("N2") + "/mo)";
                        }
                        else
                        {
                            // First product is the yearly plan, so the variable names are reversed
                            // here: "monthly" holds the yearly product and its price goes to
                            // YearlyPrice.
                            string localizedMonthlyPrice = monthly.LocalizedPrice.ToString();
                            string localizedYearlyPrice = yearly.LocalizedPrice.ToString();

                            if (!string.IsNullOrWhiteSpace(localizedMonthlyPrice))
                                YearlyPrice = localizedMonthlyPrice;
                            else
                                YearlyPrice = currencyCode + " " + (monthly.MicrosPrice / 1000000d).ToString("N2");

                            if (!string.IsNullOrWhiteSpace(localizedYearlyPrice))
                                MonthlyPrice = localizedYearlyPrice;
                            else
                                MonthlyPrice = currencyCode + " " + (yearly.MicrosPrice / 1000000d).ToString("N2");

                            double monthlyMicroPrice = monthly.MicrosPrice / 1000000d;
                            double yearlyMicroPrice = yearly.MicrosPrice / 1000000d;

                            if (monthlyMicroPrice == 0 || yearlyMicroPrice == 0)
                                return;

                            // Same formula with the roles swapped: the first item's price (yearly)
                            // divided by twelve times the second's (monthly).
                            int save = 100 - (int)((monthlyMicroPrice / (yearlyMicroPrice * 12)) * 100);
                            double monthlyPriceEqual = monthlyMicroPrice / 12;
                            SaveText = "(Saves " + save.ToString("0") + "%. 12 months at " + currencyCode + monthlyPriceEqual.ToString("N2") + "/mo).";
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including when ConnectAsync returned false or threw.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// "Y" selects the yearly plan. Any other value, including null, selects monthly, and the
        /// purchase starts immediately.
        /// </summary>
        private void Subscribe(string option)
        {
            if(option == "Y")
            {
                YearlyChecked = true;
                MonthlyChecked = false;
            }
            else
            {
                YearlyChecked = false;
                MonthlyChecked = true;
            }

            Purchase();
        }

        /// <summary>
        /// Buys the selected plan. It connects to billing, picks the item type and payload per
        /// platform, and calls PurchaseAsync. It then records the result. A Purchased state grants
        /// premium with an expiry date; any other state only stores the purchase and tells the user
        /// it is being verified. Every failure ends in a generic error dialog, and the connection
        /// is closed in finally.
        /// </summary>
        private async void Purchase()
        {
            // Purchase always uses the longer product IDs, whichever platform is running.
            string subscriptionString = string.Empty;
            string appPayload = "apppayload";

            // Subscription on every platform except UWP, which switches to an in-app purchase
            // below.
            var type = ItemType.Subscription;

            // all details of a purchased item, containing it's product id, transaction id, purchase state
            InAppBillingPurchase purchase = null;

            #region "Initialize InAppBilling"
            try
            {
                if(MonthlyChecked)
                {
                    subscriptionString = "mpassonepro";
                }
                else
                {
                    subscriptionString = "mpassfullpro";
                }

                //connect
                var isConnected = await CrossInAppBilling.Current.ConnectAsync();

                // A failed connection shows an offline error and skips the purchase; finally still
                // disconnects.
                if (!isConnected)
                    MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("OfflineErrorText"), DialogType.Error, GetTranslation("OKText"));
                else
                {
                    if (Device.RuntimePlatform == "Android")
                        appPayload = "apppayloadandroid";
                    else if (Device.RuntimePlatform == "iOS")
                        appPayload = "apppayloadios";
                    else if (Device.RuntimePlatform == "UWP")
                    {
                        type = ItemType.InAppPurchase;
                        appPayload = "apppayloadwindows";
                    }

                    //purchase
                    purchase = await CrossInAppBilling.Current.PurchaseAsync(subscriptionString, type, appPayload);

                    // A null result is reported as an unknown error without storing anything.
                    if (purchase == null)
                        MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
                    else
                    {
                        var state = purchase.State;
                        var transactionDate = purchase.TransactionDateUtc;

                        //check purchase state
                        if (state == PurchaseState.Purchased)
                        {
                            // Expiry is counted from the store's transaction time. For example, a
                            // monthly purchase at 10 Mar 14:00 UTC expires 10 Apr, and a yearly
                            // one expires 10 Mar of the next year. MinValue remains only if the
                            // product ID matches neither pair.
                            DateTimeOffset expiryDate = DateTimeOffset.MinValue;
                            bool isPremium = true;

                            if (subscriptionString == "mpassonepro" || subscriptionString == "onepro")
                                expiryDate = transactionDate.AddMonths(1);
                            if(subscriptionString == "mpassfullpro" || subscriptionString == "fullpro")
                                expiryDate = transactionDate.AddMonths(12);

                            // Premium state is persisted locally and then pushed to the in-memory
                            // user and to UpdatePremium; only the date part of the expiry is
                            // stored.
                            Preferences.Set("IsPremium", isPremium);
                            Preferences.Set(subscriptionString, true);
                            Preferences.Set("ExpiryDate", expiryDate.Date);

                            AppInstance.Essentials.CurrentUser.IsPremium = isPremium;
                            await UpdatePremium(isPremium, expiryDate);

                            // The store's purchase record is kept with the payload that was sent,
                            // and the state is stored as its integer enum value.
                            SavePurchase(new UserPurchase
                            {
                                Id = purchase.Id,
                                ProductId = purchase.ProductId,
                                PurchaseToken = purchase.PurchaseToken,
                                Payload = appPayload,
                                State = (int)purchase.State,
                                TransactionDateUtc = purchase.TransactionDateUtc,
                                AutoRenewing = purchase.AutoRenewing
                            });

                            //popup detail
                            PopMasterDetails();
                            MessageDialog.Show(GetTranslation("PurchaseInformationText"), GetTranslation("SuccessfulPurchaseText"), DialogType.Success, GetTranslation("OKText"));
                        }
                        else
                        {
                            // Any non-purchased state (for example pending) is still saved and
                            // flagged under the product ID, but IsPremium and the expiry date are
                            // left untouched.
                            SavePurchase(new UserPurchase
                            {
                                Id = purchase.Id,
                                ProductId = purchase.ProductId,
                                PurchaseToken = purchase.PurchaseToken,
                                Payload = appPayload,
                                State = (int)purchase.State,
                                TransactionDateUtc = purchase.TransactionDateUtc,
                                AutoRenewing = purchase.AutoRenewing
                            });

                            Preferences.Set(subscriptionString, true);
                            PopMasterDetails();
                            MessageDialog.Show(GetTranslation("PurchaseInformationText"), GetTranslation("VeryfyingPurchaseText"), DialogType.Info, GetTranslation("OKText"));
                        }

                        purchase = null;
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // This message only goes to crash telemetry; the user always sees the generic
                // unknown-error dialog.
                string message = "Some other error occured";
                switch (purchaseEx.PurchaseError)
                {
                    // handle the error based on the type
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.ServiceUnavailable:
                        message = "Service currently unavailable.";
                        break;
                    case PurchaseError.UserCancelled:
                        message = "User cancelled the process.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    // These errors keep the default message.
                    case PurchaseError.DeveloperError:
                        break;
                    case PurchaseError.ItemUnavailable:
                        break;
                    case PurchaseError.GeneralError:
                        break;
                    default:
                        break;
                }

                // appPayload is still "apppayload" here if the exception happened before the
                // platform branch ran.
                Crashes.TrackError(purchaseEx, new Dictionary<string, string>
                {
                    { "Purchase Error", message },
                    { "Platform", appPayload }
                });

                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
            }
            catch (Exception ex)
            {
                //Something else has gone wrong, log it
                Crashes.TrackError(ex);
                MessageDialog.Show(GetTranslation("ErrorText"), GetTranslation("UnknownErrorText"), DialogType.Error, GetTranslation("OKText"));
            }
            finally
            {
                // Disconnects after every outcome, including a failed connect and a caught
                // exception.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            #endregion
        }
    }
}
