// Stands in for the remote services' database and mailbox: one in-memory store per process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using mPassCore.Models;

namespace VaultServer
{
    public class Member
    {
        public User User;
        public string Password, ConfirmCode;
        public bool Confirmed, AllowMultiple, DeviceChecked;
        public Dictionary<string, int> Codes = new Dictionary<string, int>();
        public List<Account> Accounts = new List<Account>();
        public List<Note> Notes = new List<Note>();
        public List<Category> Categories = new List<Category>();
        public List<UserPurchase> Purchases = new List<UserPurchase>();
    }

    public static class Store
    {
        // Members by e-mail (trimmed, lower case) and by every token they were given.
        public static readonly Dictionary<string, Member> Users = new Dictionary<string, Member>();
        public static readonly Dictionary<string, Member> Tokens = new Dictionary<string, Member>();
        public static readonly ConcurrentQueue<(string To, string Text)> Mails = new ConcurrentQueue<(string To, string Text)>();
        public static readonly string[] Breached = { "123456", "12345678", "password", "qwerty", "111111", "abc123", "letmein", "iloveyou" };

        public static void Mail(string to, string text)
        {
            Mails.Enqueue((to, text));
            Console.WriteLine($"mail to {to}: {text}");
        }
    }
}
