/*
 * Holds one saved login profile with its credentials, server address, notification choice and
 * derived display text, plus a check that it is complete enough to use.
 */
using Xamarin.Forms;

namespace Valrabex.Mobil.ViewModels
{
    public class UserModel
    {
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public string ServiceUrl { get; set; }

        public bool ReceiveNotification { get; set; }

        public string StartId { get; set; }

        public string StartUrl { get; set; }

        public string AppUrl { get; set; }
        public int Badge { get; set; }
        public bool Mute { get => !this.ReceiveNotification; }
        public string Info { get => UserName + " - " + ServiceUrl; }

        /// <summary>
        /// Trims UserName and ServiceUrl in place as a side effect, then requires them, ProfileName
        /// and Password to be non-blank; ProfileId is not checked.
        /// </summary>
        public bool IsValid()
        {
            this.UserName = this.UserName?.Trim();
            this.ServiceUrl = this.ServiceUrl?.Trim();

            return !string.IsNullOrWhiteSpace(this.ServiceUrl) && !string.IsNullOrWhiteSpace(this.ProfileName) && !string.IsNullOrWhiteSpace(this.UserName) && !string.IsNullOrWhiteSpace(this.Password);
        }
    }
}
