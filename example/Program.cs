// The phone's part and no more: the device's app folder, the launcher tapped, and the home button on Enter.
using System;
using System.IO;
using Android;

Environment.SetEnvironmentVariable("ANDROID_APP_DIR", Environment.GetEnvironmentVariable("ANDROID_APP_DIR") ?? Path.Combine(AppContext.BaseDirectory, "phone"));
Phone.Install(typeof(Valrabex.Mobil.App).Assembly);
Phone.Launch();
Console.ReadLine();
Phone.Home();
