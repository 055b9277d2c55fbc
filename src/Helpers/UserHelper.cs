/*
 * Talks to the profile's server through JSON POST requests for login, logoff and notification
 * counts. Each call builds a JsonObject and joins ServiceUrl with an Account/ path through
 * CombineUrl. It sends the request through CallJsonService, which returns the HTTP status and the
 * parsed body, or null. Login fills in the profile's start and app URLs from the reply or returns
 * an error message. UpdateUserBadge refreshes a profile's stored badge from the server count.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Valrabex.Mobil.ViewModels;
using Xamarin.Forms;

namespace Valrabex.Mobil.Helpers
{
    static class UserHelper
    {
        internal static async Task<(UserModel user, string error)> Login(UserModel user)
        {
            // Default message, used for an empty ServiceUrl, a transport failure or any status not
            // handled below. It is returned unless a later branch replaces it or the login
            // succeeds.
            var message = "Servis Adresi hatalı veya servise erişilemiyor!";

            if (!string.IsNullOrWhiteSpace(user.ServiceUrl))
            {
                var requestJson = new JsonObject
                {
                    ["userName"] = user.UserName,
                    ["password"] = user.Password,
                    ["profileId"] = user.ProfileId,
                    ["profileName"] = user.ProfileName
                };

                // Only profiles with notifications on send the Firebase token and the runtime
                // platform name.
                if (user.ReceiveNotification)
                {
                    requestJson.Add("deviceId", AppHelper.DeviceToken);
                    requestJson.Add("deviceOS", Device.RuntimePlatform);
                }
                requestJson.Add("appVersion", AppHelper.AppVersion);

                var (statusCode, json) = await CallJsonService(CombineUrl(user.ServiceUrl, "Account/Login"), requestJson);

                if (json != null)
                {
                    if (json["Success"].JsonType == JsonType.Boolean && (bool)json["Success"] == true)
                    {
                        // A reply without WebVersion counts as version 12, which is below
                        // MinWebVersion 15, so such servers get a separate error message instead
                        // of a login.
                        if ((json.ContainsKey("WebVersion") ? (int)json["WebVersion"] : 12) < AppHelper.MinWebVersion)
                        {
                            message = "Erişmeye çalıştığınız servis güncel değil! Lütfen sistem yönetisinden Valrabex uygulamalarını güncellemesini isteyiniz.";
                        }
                        else
                        {
                            if (json.ContainsKey("StartId"))
                            {
                                user.StartId = (string)json["StartId"];
                            }
                            // StartUrl and MainUrl are read without checks, so a reply missing
                            // either key throws out of Login.
                            user.StartUrl = (string)json["StartUrl"];
                            user.AppUrl = (string)json["MainUrl"];

                            if (json.ContainsKey("AppUrl"))
                            {
                                user.AppUrl = (string)json["AppUrl"];
                                user.StartUrl = CombineUrl(user.ServiceUrl, user.StartUrl.Substring(user.AppUrl.Length));
                                user.ServiceUrl = user.ServiceUrl.Trim('/');
                            }

                            return (user, null);
                        }
                    }
                    else
                    {
                        // A rejected login returns the server's Error text as the message.
                        message = (string)json["Error"];
                    }
                }
                else if (statusCode == HttpStatusCode.Unauthorized) //401
                {
                    // Reached only with a null body. 401 and 500 each get their own message, and
                    // other statuses keep the default.
                    message = "Kullanıcı Kodu veya Şifre hatalı!";
                }
                else if (statusCode == HttpStatusCode.InternalServerError) //500
                {
                    message = "Giriş işlemi esnasında hata oluştur! Daha sonra tekrar deneyiniz.";
                }
            }

            return (null, message);
        }

        internal static async Task<bool> Logoff(UserModel user)
        {
            var requestJson = new JsonObject
            {
                { "id", AppHelper.DeviceToken }
            };

            var (_, json) = await CallJsonService(CombineUrl(user.ServiceUrl, "Account/Logoff"), requestJson);

            // True only when the body parsed and its Success is the boolean true. Any failure
            // gives false. The device token is the only data sent.
            return json != null && json["Success"].JsonType == JsonType.Boolean && (bool)json["Success"] == true;
        }

        public static async Task<int?> GetNotificationCount(UserModel user)
        {
            // A missing URL, user name or password returns 0, which UpdateUserBadge then stores.
            // Null means the request itself failed.
            if (!string.IsNullOrWhiteSpace(user.ServiceUrl) && !string.IsNullOrWhiteSpace(user.UserName) && !string.IsNullOrWhiteSpace(user.Password))
            {
                var requestJson = new JsonObject
                {
                    ["userName"] = user.UserName,
                    ["password"] = user.Password,
                };

                var (_, json) = await CallJsonService(CombineUrl(user.ServiceUrl, "Account/GetNotificationCount"), requestJson);

                if (json != null)
                {
                    return (int)json["Count"];
                }

                return null;
            }

            return 0;
        }

        public static async Task UpdateUserBadge(UserModel user)
        {
            if (user.ReceiveNotification)
            {
                var count = await GetNotificationCount(user);

                // Only a successful count is saved, so a failed request leaves the stored badge
                // unchanged. SaveUserSettings can still throw on a duplicate profile name.
                if (count != null)
                {
                    user.Badge = (int)count;
                    await SettingHelper.SaveUserSettings(user);
                }
            }
        }

        private static async Task<(HttpStatusCode, JsonValue)> CallJsonService(string url, JsonObject dataJson)
        {
            // The blocking .Result calls run inside Task.Run, so the awaiting caller's thread is
            // not held.
            return await Task.Run(() =>
            {
                try
                {
                    // A new HttpClient is created for each call, with a 15-second timeout. A
                    // timeout surfaces as an exception and ends in the catch.
                    var httpClient = new HttpClient(new HttpClientHandler())
                    {
                        Timeout = TimeSpan.FromSeconds(15)
                    };

                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var content = new StringContent(dataJson.ToString(), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = httpClient.PostAsync(url, content).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = response.Content.ReadAsStringAsync().Result;
                        // Only success statuses are parsed. A body that is not valid JSON throws
                        // into the catch.
                        return (response.StatusCode, JsonObject.Parse(responseBody));
                    }
                    else
                        return (response.StatusCode, null);
                }
                catch (Exception)
                {
                }

                // Any exception, such as a network error, a timeout or bad JSON, is reported as
                // SeeOther with no body, which leaves Login on its default message.
                return (HttpStatusCode.SeeOther, null);
            });
        }

        private static string CombineUrl(params string[] url)
        {
            var up = new List<string>();

            foreach (var s in url)
            {
                up.Add(s.Trim('/'));
            }

            return string.Join("/", up);
        }
    }
}
