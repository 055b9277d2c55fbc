// Stand-in for Xamarin.Auth's Account and AccountStore: the device's account store, kept in a file
// in the app's private folder. Its async calls finish their work before they return; a failure is in
// the task they return.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() { }

        public Account(string username) { Username = username; }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly object gate = new object();

        /// <summary>
        /// The password is ignored and accounts go to a plain JSON file, where Xamarin.Auth's
        /// Android store keeps them in a keystore protected by that password.
        /// </summary>
        public static AccountStore Create(Context context, string password) => new AccountStore();

        static string FilePath => Path.Combine(Phone.FilesDir, "accounts.json");

        static Dictionary<string, List<Account>> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(FilePath))
            : new Dictionary<string, List<Account>>();

        public List<Account> FindAccountsForService(string serviceId)
        {
            lock (gate) return Read().TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
        }

        public Task<List<Account>> FindAccountsForServiceAsync(string serviceId) => Task.FromResult(FindAccountsForService(serviceId));

        public Task SaveAsync(Account account, string serviceId) => Change(serviceId, accounts =>
        {
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
        });

        public Task DeleteAsync(Account account, string serviceId) => Change(serviceId, accounts => accounts.RemoveAll(a => a.Username == account.Username));

        static Task Change(string serviceId, Action<List<Account>> change)
        {
            try
            {
                lock (gate)
                {
                    var all = Read();
                    if (!all.TryGetValue(serviceId, out var accounts))
                        all[serviceId] = accounts = new List<Account>();
                    change(accounts);
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
                }
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
