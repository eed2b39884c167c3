/*
 * Bodies exchanged with the user endpoints. User is the signed-in user held in
 * Essentials.CurrentUser. UpdateProfileViewModel also sends a User carrying only the edited names
 * and country, and saves the full one to User.json.
 */
using System;

namespace mPassCore.Models
{
    public class User
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public bool IsPremium { get; set; }
        /// <summary>
        /// SettingsViewModel uses the date part of this as the fallback expiry when no expiry is
        /// stored in preferences.
        /// </summary>
        public DateTimeOffset ExpiryDate { get; set; }
        public string DeviceId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Country { get; set; }
    }

    public class UserInfo
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
    }

    public class UserOTP
    {
        public string Email { get; set; }
        public string Reason { get; set; }
        public int OTP { get; set; }
    }

    public class UserPassword
    {
        public string Email { get; set; }
        public string NewPassword { get; set; }
        public int OTP { get; set; }
    }

    public class UserPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public int State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool AutoRenewing { get; set; }
    }
}
