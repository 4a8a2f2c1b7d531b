// Part of the web API stand-in: the accounts, kept in memory, and the tokens given at sign-in.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace SolmeVelServer
{
    public class Account
    {
        public string Email { get; set; }
        public string Firstname { get; set; }
        public int Last4 { get; set; }
        public string Salt { get; set; }
        public string PasswordHash { get; set; }
        public DateTime CreationDate { get; set; }
        public string Gender { get; set; }
        public string EmailProvider { get; set; }
    }

    public class Accounts
    {
        readonly ConcurrentDictionary<string, Account> byEmail = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly ConcurrentDictionary<string, Account> byToken = new ConcurrentDictionary<string, Account>();

        static string Hash(string salt, string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));

        // Null when the email is taken.
        public Account Create(string email, string firstname, string password, int last4, string gender = null, string emailProvider = null)
        {
            var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var account = new Account { Email = email.Trim(), Firstname = firstname, Last4 = last4, Salt = salt, PasswordHash = Hash(salt, password), CreationDate = DateTime.UtcNow, Gender = gender, EmailProvider = emailProvider };
            return byEmail.TryAdd(account.Email, account) ? account : null;
        }

        public Account Find(string email) => email != null && byEmail.TryGetValue(email.Trim(), out var account) ? account : null;

        // A new token for the account, or null when the email and password don't match.
        public string SignIn(string email, string password)
        {
            var account = Find(email);
            if (account == null || password == null || Hash(account.Salt, password) != account.PasswordHash)
                return null;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            byToken[token] = account;
            return token;
        }

        public Account ByToken(string token) => token != null && byToken.TryGetValue(token, out var account) ? account : null;
    }
}
