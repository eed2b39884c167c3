/*
 * Lists the saved accounts of one category, named by Heading, with search and reordering.
 * PopulateValues loads the locally stored accounts and keeps the category's list as both Accounts,
 * which is displayed, and BackupAccounts, the unfiltered source. SearchAccount and the ordering
 * popup each replace Accounts with a new collection and leave BackupAccounts untouched.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using mPass.Helpers;
using mPass.Views;
using mPass.Views.Popups;
using mPassCore.Helpers;
using mPassCore.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace mPass.ViewModels
{
    public class PasswordManagementViewModel : BaseViewModel
    {
        public string heading;

        public string SearchText { get; set; }
        public ObservableCollection<Account> SearchList { get; set; }
        public ObservableCollection<Account> BackupAccounts { get; set; }
        public Color CurrentColor
        {
            get
            { return _color; }
            set
            { SetProperty(ref _color, value); }
        }

        public string Heading
        {
            get { return heading; }
            set { SetProperty(ref heading, value); }
        }

        private ObservableCollection<Account> _accounts;

        public ObservableCollection<Account> Accounts
        {
            get { return _accounts; }
            set { SetProperty(ref _accounts, value); }
        }

        private bool _noAccounts;

        public bool NoAccounts
        {
            get { return _noAccounts; }
            set { SetProperty(ref _noAccounts, value); }
        }

        public ICommand CreateNewCommand => new Command(() =>
                                          LoadMasterDetails(new NewAccountPage(heading), false)
                                       );
        public ICommand OrderByCommand => new Command(() => { OrderBy(); });

        private async void OrderBy()
        {
           var page = new OrderingPopup();
            page.SelectionSucceeded += (s, arg)=>

            {
                // Starting from the current list leaves the order as it is for any option with no
                // case below.
                var sortedList = Accounts;

                switch (arg)
                {
                    case OrderingOption.AtoZ:
                        sortedList = Accounts.OrderBy(x => x.AccountName).ToObservableCollection();
                        break;
                    case OrderingOption.ZtoA:
                        sortedList = Accounts.OrderByDescending(x => x.AccountName).ToObservableCollection();
                        break;
                    case OrderingOption.Favorite:
                        // Sorting a bool in descending order puts favourites first;
                        // RecentlyModified puts the newest LastUpdated first.
                        sortedList = Accounts.OrderByDescending(x => x.IsFavorite).ToObservableCollection();
                        break;
                    case OrderingOption.RecentlyModified:
                        sortedList = Accounts.OrderByDescending(x => x.LastUpdated).ToObservableCollection();
                        break;

                }
                // The sort applies to whatever is shown, which may be a search result, and is lost
                // when clearing the search brings back BackupAccounts.
                Accounts = sortedList;
            };
            await Application.Current.MainPage.Navigation.PushPopupAsync(page);
        }


        /// <summary>
        /// Matches the search text, ignoring case, against account name or username; each search
        /// goes over the whole category.
        /// </summary>
        public void SearchAccount()

            {
            string lowerCaseString = SearchText.ToLowerInvariant();
            SearchList = new ObservableCollection<Account>();

            foreach (Account account in BackupAccounts)

            {
                // Both tests run, as | does not short-circuit. The search "mail" matches an
                // account named "Gmail" or a username "mailbox".
                if(account.AccountName.ToLowerInvariant().Contains(lowerCaseString) | (account.Username.ToLowerInvariant().Contains(lowerCaseString)))

                {
                    SearchList.Add(account);

                }
            }
            Accounts = SearchList;
            // An empty search would match every account anyway, but this restores the
            // BackupAccounts collection itself rather than the rebuilt list.
            if (string.IsNullOrEmpty(lowerCaseString))
            {
                Accounts = BackupAccounts;
            }
        }

        public async void PopulateValues()

        {

            // No heading (the dashboard's full list) shows every account.
            {
                AllAccounts = await this.LoadLocalAccounts();
                if (AllAccounts != null)
                {
                    // With Heading "Banking", only accounts whose Category is exactly "Banking"
                    // are kept.
                    this.Accounts = AllAccounts.Where(x => this.Heading == null || x.Category == this.Heading).ToObservableCollection();
                    // Both properties share one collection until a search or sort replaces
                    // Accounts.
                    this.BackupAccounts = this.Accounts;
                    // NoAccounts turns true when the filter leaves zero accounts and is left
                    // unchanged when nothing was loaded.
                    this.NoAccounts = Accounts.Count > 0 ? false : true;
                }
            }
        }

        public PasswordManagementViewModel()
        {
            _color = (Color)Application.Current.Resources["ThemeColor"];
            Heading = "Uncategorized";
        }
    }
}
