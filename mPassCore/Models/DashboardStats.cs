/*
 * Dashboard totals: counts of accounts and notes, lists of accounts grouped by safety, a
 * reused-password count and a fractional safety score.
 */
using System.Collections.Generic;

namespace mPassCore.Models
{
    public class DashboardStats
    {
        public int allAccounts { get; set; }
        public int allNotes { get; set; }
        public List<Account> safeAccounts { get; set; }
        public List<Account> weakAccounts { get; set; }
        public List<Account> compromisedAccounts { get; set; }
        public List<Account> vulnerableAccounts { get; set; }
        public int reusedPasswordCount { get; set; }
        public double safetyScore { get; set; }
    }
}
