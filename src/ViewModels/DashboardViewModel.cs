/*
 * Builds the password-health dashboard. The constructor starts an async load that calls LoadStats,
 * reads LoadLocalStats, and copies the counts, score, colour band, message and a random tip into
 * bindable properties. The four account lists are filled from the stats through
 * Helper.TransformAccount and later handed by reference to a details page. GoToDetailsCommand
 * sends a one-letter parameter to the passwords or notes page, or, for premium users, to a details
 * page for one health category; other users get the purchase page. The load is not awaited, so the
 * command can run before the counts and lists are filled.
 */
using mPass.Models;
using mPass.Views;
using mPassCore.Helpers;
using mPassCore.Implementations;
using mPassCore.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the counts. Each stays 0 until LoadDashboard sets it, and ShowDetails
        /// tests the category counts against 0.
        /// </summary>
        private int allAccountCount, allNoteCount, weakPasswords, safePasswords, vulnerablePasswords,
                        compromisedPasswords, reusedPasswords;
        /// <summary>
        /// Starting values shown until the load ends: the top green band, a 0% score, and an empty
        /// message and tip.
        /// </summary>
        private string safeColor = "#009129", safetyScore = "0%", safetyMessage = "", healthTips = "";
        /// <summary>
        /// Result of LoadLocalStats. If it is null, every displayed value keeps its starting value.
        /// </summary>
        private DashboardStats Stats { get; set; }
        /// <summary>
        /// Set to one of the four lists below once a category is chosen. It is null until then and
        /// is never copied, so the details page gets the same list object.
        /// </summary>
        public List<Account> SelectedAccounts { get; set; }
        public List<Account> WeakAccounts { get; set; }
        public List<Account> SafeAccounts { get; set; }
        public List<Account> CompromisedAccounts { get; set; }
        public List<Account> VulnerableAccounts { get; set; }

        public int AllAccountCount
        {
            get { return allAccountCount; }
            set { SetProperty(ref allAccountCount, value); }
        }

        public int AllNoteCount
        {
            get { return allNoteCount; }
            set { SetProperty(ref allNoteCount, value); }
        }

        public int WeakPasswords
        {
            get { return weakPasswords; }
            set { SetProperty(ref weakPasswords, value); }
        }

        public int SafePasswords
        {
            get { return safePasswords; }
            set { SetProperty(ref safePasswords, value); }
        }

        public int CompromisedPasswords
        {
            get { return compromisedPasswords; }
            set { SetProperty(ref compromisedPasswords, value); }
        }

        public int VulnerablePasswords
        {
            get { return vulnerablePasswords; }
            set { SetProperty(ref vulnerablePasswords, value); }
        }

        public int ReusedPasswords
        {
            get { return reusedPasswords; }
            set { SetProperty(ref reusedPasswords, value); }
        }

        public string SafeColor
        {
            get { return safeColor; }
            set { SetProperty(ref safeColor, value); }
        }

        public string SafetyScore
        {
            get { return safetyScore; }
            set { SetProperty(ref safetyScore, value); }
        }

        public string SafetyMessage
        {
            get { return safetyMessage; }
            set { SetProperty(ref safetyMessage, value); }
        }

        public string HealthTips
        {
            get { return healthTips; }
            set { SetProperty(ref healthTips, value); }
        }

        /// <summary>
        /// A new Command is built on every read of this property, and its parameter goes to
        /// ShowDetails.
        /// </summary>
        public ICommand GoToDetailsCommand => new Command(ShowDetails);

        private void ShowDetails(object obj)
        {
            // The parameter must be non-null. The handled values are A, N, S, W, C and V; any
            // other text goes through the premium branch and falls to the switch default.
            string type = obj.ToString();

            if (type == "A")
            {
                // The accounts and notes pages open for every user; only the health categories
                // below need premium.
                LoadMasterDetails(new MyPasswordPage());
            }
            else if (type == "N")
            {
                LoadMasterDetails(new SecureNotesPage());
            }
            else
            {
                if (AppInstance.Essentials.CurrentUser.IsPremium)
                {
                    string title = string.Empty;

                    switch (type)
                    {
                        case "S":
                            // The count is tested, not the list. Both come from the same stats
                            // list, so an empty category shows an info dialog and returns without
                            // navigating.
                            if (SafePasswords > 0)
                            {
                                title = GetTranslation("SafePasswordsText");
                                SelectedAccounts = SafeAccounts;
                            }
                            else
                            {
                                MessageDialog.Show(GetTranslation("DashboardText"), GetTranslation("NoSafeText"),
                                DialogType.Info, GetTranslation("OKText"),
                                null);
                                return;
                            }
                            break;
                        case "W":
                            if (WeakPasswords > 0)
                            {
                                title = GetTranslation("WeakPasswordsText");
                                SelectedAccounts = WeakAccounts;
                            }
                            else
                            {
                                MessageDialog.Show(GetTranslation("DashboardText"), GetTranslation("NoWeakText"),
                                DialogType.Info, GetTranslation("OKText"),
                                null);
                                return;
                            }
                            break;
                        case "C":
                            if (CompromisedPasswords > 0)
                            {
                                title = GetTranslation("CompromisedPasswordsText");
                                SelectedAccounts = CompromisedAccounts;
                            }
                            else
                            {
                                MessageDialog.Show(GetTranslation("DashboardText"), GetTranslation("NoCompromisedText"),
                                DialogType.Info, GetTranslation("OKText"),
                                null);
                                return;
                            }
                            break;
                        case "V":
                            if (VulnerablePasswords > 0)
                            {
                                title = GetTranslation("VulnerablePasswordsText");
                                SelectedAccounts = VulnerableAccounts;
                            }
                            else
                            {
                                MessageDialog.Show(GetTranslation("DashboardText"), GetTranslation("NoVulnerabilityText"),
                                DialogType.Info, GetTranslation("OKText"),
                                null);
                                return;
                            }
                            break;
                        // An unknown letter leaves the title empty and SelectedAccounts at
                        // whatever it held before, and the details page still opens.
                        default:
                            break;
                    }

                    // The new view model's list is the same object as this view model's chosen
                    // list, not a copy.
                    LoadMasterDetails(new DashboardDetailsPage
                    {
                        BindingContext = new DashboardDetailsViewModel
                        {
                            SelectedAccounts = SelectedAccounts,
                            Heading = title
                        }
                    });
                }
                else
                {
                    // Non-premium users get the purchase page pushed, and the returned task is not
                    // awaited.
                    PushPageAsync(new PurchasePage());
                }
            }
        }

        public DashboardViewModel()
        {
            // The lists must exist before LoadDashboard runs, since it only appends to them.
            WeakAccounts = new List<Account>();
            CompromisedAccounts = new List<Account>();
            VulnerableAccounts = new List<Account>();
            SafeAccounts = new List<Account>();

            // LoadDashboard is async void, so the constructor returns at its first await and the
            // properties fill in later through change notifications.
            LoadDashboard();
        }

        private async void LoadDashboard()
        {
            try
            {
                // Any failure here, including a null list inside Stats, is only reported to App
                // Center and leaves the dashboard partly filled.
                // The stats are fetched anew; without the server the stored file is shown.
                await LoadStats();
                Stats = await LoadLocalStats();

                if (Stats != null)
                {
                    AllAccountCount = Stats.allAccounts;
                    AllNoteCount = Stats.allNotes;
                    // Counts are set from the raw stats lists before the transformed lists are
                    // built, so the zero checks in ShowDetails follow the stats, not how many
                    // transforms succeeded.
                    SafePasswords = Stats.safeAccounts.Count;
                    WeakPasswords = Stats.weakAccounts.Count;
                    CompromisedPasswords = Stats.compromisedAccounts.Count;
                    VulnerablePasswords = Stats.vulnerableAccounts.Count;
                    ReusedPasswords = Stats.reusedPasswordCount;
                    // Formatted with no decimal places, with a percent sign appended.
                    SafetyScore = Stats.safetyScore.ToString("0") + "%";

                    // Each raw account goes through Helper.TransformAccount before it is added.
                    // LoadDashboard is called only from the constructor, so each list is filled
                    // once.
                    foreach (Account account in Stats.safeAccounts)
                    {
                        SafeAccounts.Add(Helper.TransformAccount(account));
                    }

                    foreach (Account account in Stats.weakAccounts)
                    {
                        WeakAccounts.Add(Helper.TransformAccount(account));
                    }

                    foreach (Account account in Stats.compromisedAccounts)
                    {
                        CompromisedAccounts.Add(Helper.TransformAccount(account));
                    }

                    foreach (Account account in Stats.vulnerableAccounts)
                    {
                        VulnerableAccounts.Add(Helper.TransformAccount(account));
                    }

                    // Bands are checked from the top with strict greater-than: 95 lands in the top
                    // band, exactly 90 in the second, exactly 70 in the third, and exactly 50 in
                    // red.
                    if (Stats.safetyScore > 90)
                    {
                        SafeColor = "#009129";
                        SafetyMessage = GetTranslation("SuperSafeText");
                    }
                    else if (Stats.safetyScore > 70)
                    {
                        SafeColor = "#00DC3E";
                        SafetyMessage = GetTranslation("SafeText");
                    }
                    else if (Stats.safetyScore > 50)
                    {
                        SafeColor = "#FFAA00";
                        SafetyMessage = GetTranslation("SomehowSafeText");
                    }
                    else if (Stats.safetyScore == 0 && AllAccountCount == 0)
                    {
                        SafeColor = "#00DC3E";
                        SafetyMessage = GetTranslation("NoAccInfoText");
                    }
                    else
                    {
                        SafeColor = "#FF0000";
                        SafetyMessage = GetTranslation("NotSafeText");
                    }

                    // Random.Next excludes its upper bound, so the key is one of TipsText1 to
                    // TipsText4.
                    HealthTips = GetTranslation($"TipsText{new Random().Next(1, 5)}");
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
