/*
 * Holds the account list and heading that a dashboard details page binds to.
 */
using mPassCore.Models;
using System.Collections.Generic;

namespace mPass.ViewModels
{
    public class DashboardDetailsViewModel : BaseViewModel
    {
        public List<Account> SelectedAccounts { get; set; }

        public string Heading { get; set; }
    }
}
