/*
 * Posts text to the Pastebin API as form data and can log in so that pastes belong to an account.
 * Login stores the returned user key in a static field, and every later Send includes it; an empty
 * key posts as a guest. Both calls treat a response containing "Bad API request" as failure. Send
 * returns the paste URL in logUrl on success and the response or exception message in error
 * otherwise. Exceptions are caught and logged, never thrown. The login and post addresses are
 * built from the settable ApiURL.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using LogFramework;

namespace Utilities.Web
{
    public static class Pastebin
    {
        /// <summary>
        /// The numeric values are sent as api_paste_private, so they must keep these numbers.
        /// </summary>
        public enum PasteVisibility : int
        {
            Public = 0,
            Unlisted = 1,
            Private = 2
        }
        /// <summary>
        /// Address of the service's API folder; login and post go to the scripts below it.
        /// </summary>
        public static string ApiURL { get; set; } = "https://pastebin.com/api/";
        /// <summary>
        /// Computed on each access, so a changed ApiURL takes effect on the next call.
        /// </summary>
        private static string LoginURL => ApiURL + "api_login.php";
        private static string PostURL => ApiURL + "api_post.php";
        /// <summary>
        /// Empty until a Login succeeds; each Login clears it first, so a failed login leaves later
        /// pastes as guest.
        /// </summary>
        private static string UserKey = "";
        /// <summary>
        /// Sent as api_dev_key with every request.
        /// </summary>
        private const string DevKey = "YOUR_PASTEBIN_DEV_KEY";

        public static bool Send(string body, string subject, PasteVisibility visibility, out string logUrl, out string error)
        {
            logUrl = "";
            error = "";
            try
            {
                // A null body or subject throws here; the catch turns that into false with the
                // exception message.
                body = body.Trim();
                subject = subject.Trim();
                if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(subject))
                {
                    error = "No subject or body!";
                    return false;
                }
                var data = new NameValueCollection
                {
                    {"api_dev_key", DevKey},
                    {"api_option", "paste"},
                    {"api_paste_code", body},
                    {"api_paste_private", ((int)visibility).ToString(CultureInfo.InvariantCulture)},
                    {"api_paste_name", subject},
                    {"api_paste_expire_date", "N"},
                    {"api_paste_format", "text"},
                    {"api_user_key", UserKey}
                };
                using (var wc = new WebClient())
                {
                    // UploadValues posts the collection URL-encoded and returns the raw response
                    // bytes, decoded here as UTF-8.
                    var result = Encoding.UTF8.GetString(wc.UploadValues(PostURL, data));
                    // An empty response also counts as failure, which leaves error empty.
                    if (!string.IsNullOrEmpty(result) && !result.Contains("Bad API request"))
                    {
                        logUrl = result;
                        return true;
                    }
                    error = result;
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while uploading text to pastebin.com! Exception: " + e.Message);
                error = e.Message;
                return false;
            }
        }

        public static void Login(string name, string pw)
        {
            try
            {
                UserKey = "";
                var data = new NameValueCollection
                {
                    {"api_dev_key", DevKey},
                    {"api_user_name", name },
                    {"api_user_password", pw}
                };
                using (var wc = new WebClient())
                {
                    var result = wc.UploadValues(LoginURL, data);
                    var keyText = Encoding.UTF8.GetString(result);
                    if (keyText.Contains("Bad API request"))
                    {
                        Logger.LogError("Pastebin login failed! Error: '" + keyText + "', uploading as guest.");
                    }
                    else
                    {
                        Logger.LogSuccess("Pastebin.com login successful!");
                        // The key is stored exactly as returned, untrimmed.
                        UserKey = keyText;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while logging in to pastebin.com! Exception: " + e.Message);
            }
        }
    }
}
