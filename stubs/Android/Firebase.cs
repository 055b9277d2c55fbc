// Stand-in for Firebase Cloud Messaging on the device (Firebase.Iid and Firebase.Messaging):
// this install's token, kept in the app's files, and the services the device hands messages to.
using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Android.App;
using Android.Content;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // Made once for this install and kept in the app's files.
        public string Token
        {
            get
            {
                var path = Path.Combine(Phone.FilesDir, "firebase-token");
                lock (Instance)
                {
                    if (!File.Exists(path))
                        File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(path);
                }
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void HandleIntent(Intent intent) => OnMessageReceived(new RemoteMessage(intent.Extras));

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage
    {
        internal RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }
}
