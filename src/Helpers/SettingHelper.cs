/*
 * Persists user profiles and a device id as Xamarin.Auth accounts in a password-protected Android
 * account store. Each profile is one account, keyed by profile id under a shared service name. Its
 * name, credentials, service URL, notification flag and badge are kept as string properties. The
 * device id is the username of an account under a second service name. Reads go through ParseUser,
 * which also migrates older accounts that lack a profile name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Valrabex.Mobil.ViewModels;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Valrabex.Mobil.Helpers
{
    internal static class SettingHelper
    {
        public const string ProfileNameKey = "ProfileName";
        public const string UserNameKey = "UserName";
        public const string PasswordKey = "Password";
        public const string ServiceUrlKey = "ServiceUrl";
        public const string NotificationKey = "ReceiveNotification";
        public const string BadgeKey = "Badge";

        public static async Task<UserModel> GetUserSettings(string profileId)
        {
            // Accounts are matched by username, which holds the profile id. Returns null when no
            // account matches.
            var account = (await GetStore().FindAccountsForServiceAsync("Valrabex Mobil")).FirstOrDefault(a => a.Username == profileId);

            if (account == null)
            {
                return null;
            }

            return ParseUser(account);
        }

        public static UserModel[] GetUserProfiles()
        {
            // Synchronous read used by the notification code. Every account is parsed, so
            // old-format accounts are migrated during this call.
            return GetStore().FindAccountsForService("Valrabex Mobil").Select(a => ParseUser(a)).ToArray();
        }

        public static async Task SaveUserSettings(UserModel user)
        {
            var store = GetStore();
            var accounts = await store.FindAccountsForServiceAsync("Valrabex Mobil");
            var account = accounts.FirstOrDefault(a => a.Username == user.ProfileId);

            // Profile names must be unique, ignoring case, across other profiles. Saving "Work"
            // while another id holds "work" throws before anything is written. A profile may keep
            // its own name.
            if (accounts.Any(a => a.Username != user.ProfileId && a.Properties.ContainsKey(ProfileNameKey) && a.Properties[ProfileNameKey].ToLower() == user.ProfileName.ToLower()))
            {
                throw new Exception("Aynı ada sahip başka bir profil mevcut!");
            }

            if (account == null)
            {
                account = new Account(user.ProfileId);
            }

            account.Properties[ProfileNameKey] = user.ProfileName;
            // UserName and ServiceUrl are trimmed on save, so a null value in either throws here.
            account.Properties[UserNameKey] = user.UserName.Trim();
            account.Properties[PasswordKey] = user.Password;
            account.Properties[ServiceUrlKey] = user.ServiceUrl.Trim();
            account.Properties[NotificationKey] = user.ReceiveNotification.ToString();
            // The badge is stored as 0 whenever notifications are off, so a muted profile never
            // carries a count.
            account.Properties[BadgeKey] = user.ReceiveNotification ? user.Badge.ToString() : "0";

            // The save is started on a thread-pool thread and awaited until it completes.
            await Task.Run(() => store.SaveAsync(account, "Valrabex Mobil"));
        }

        public static async Task DeleteUserSettings(string profileId)
        {
            var store = GetStore();
            var account = store.FindAccountsForService("Valrabex Mobil").FirstOrDefault(a => a.Username == profileId);

            if (account != null)
            {
                await store.DeleteAsync(account, "Valrabex Mobil");
            }
        }

        public static void ClearUserSettings()
        {
            ClearSettings("Valrabex Mobil");
        }

        public static string GetDeviceId()
        {
            // Only the first account under the device service name is read. SaveDeviceId clears
            // the existing entries before saving a new one.
            var account = GetStore().FindAccountsForService("Valrabex Mobil_Device").FirstOrDefault();
            
            return account?.Username;
        }

        public static async void SaveDeviceId(string deviceId)
        {
            var account = new Account
            {
                Username = deviceId
            };

            ClearSettings("Valrabex Mobil_Device");

            await GetStore().SaveAsync(account, "Valrabex Mobil_Device");
        }

        private static UserModel ParseUser(Account account)
        {
            var user = new UserModel();

            if (account.Properties.ContainsKey(ProfileNameKey))
            {
                user.ProfileId = account.Username;
                user.ProfileName = account.Properties[ProfileNameKey];
                user.UserName = account.Properties[UserNameKey];
                user.Password = account.Properties[PasswordKey];
                user.ServiceUrl = account.Properties[ServiceUrlKey];
                // Accounts saved before these keys existed default to notifications on and a badge
                // of 0.
                user.ReceiveNotification = account.Properties.ContainsKey(NotificationKey) ? bool.Parse(account.Properties[NotificationKey]) : true;
                user.Badge = account.Properties.ContainsKey(BadgeKey) ? int.Parse(account.Properties[BadgeKey]) : 0;
            }
            else //for old versions... Update..
            {
                // An old-format account has no profile name. It gets a new random profile id and
                // the name "-", and its username becomes the login name. The old account is
                // deleted and rewritten in the new format.
                user.ProfileId = Guid.NewGuid().ToString();
                user.ProfileName = "-";
                user.UserName = account.Username;
                user.Password = account.Properties[PasswordKey];
                user.ServiceUrl = account.Properties[ServiceUrlKey];
                user.ReceiveNotification = true;

                GetStore().DeleteAsync(account, "Valrabex Mobil");
                SaveUserSettings(user);
            }

            return user;
        }

        private static AccountStore GetStore()
        {
            // Every call opens the store again with the same password. All reads and writes in
            // this class go through it.
            return AccountStore.Create(Android.App.Application.Context, "<ACCOUNT_STORE_PASSWORD>");
        }

        private async static void ClearSettings(string settingName)
        {
            var store = GetStore();
            // ToList takes a snapshot of the accounts before deleting, so the deletes do not
            // change the sequence being enumerated.
            var accounts = store.FindAccountsForService(settingName).ToList();

            foreach (var account in accounts)
            {
                await store.DeleteAsync(account, settingName);
            }
        }
    }
}
