// Stand-in for the paste web service: answers the login and post requests as Utilities.Web.Pastebin
// sends them, keeps the pastes and serves each one back as plain text at the address the post
// returned. It listens on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace PasteService
{
    public class Paste
    {
        public string User { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int Visibility { get; internal set; }
    }

    public class PasteServer : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> Accounts = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> UserKeys = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The kept pastes by their key, the last part of the address a post returns.
        /// </summary>
        public ConcurrentDictionary<string, Paste> Pastes { get; } = new ConcurrentDictionary<string, Paste>();

        /// <summary>
        /// For example http://127.0.0.1:41234/ ; the port is a free one.
        /// </summary>
        public string BaseURL { get; }

        /// <summary>
        /// Where the API scripts api_login.php and api_post.php are answered.
        /// </summary>
        public string ApiURL => BaseURL + "api/";

        public PasteServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseURL = "http://127.0.0.1:" + port + "/";
            Listener.Prefixes.Add(BaseURL);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void AddAccount(string name, string password)
        {
            Accounts[name] = password;
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = Listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string answer;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(string method, string path, NameValueCollection form)
        {
            // Any GET returns the paste's text as plain text at the very address the post
            // returned, whereas the real Pastebin serves an HTML page there and the raw text under
            // /raw/.
            if (method == "GET")
            {
                Paste paste;
                return Pastes.TryGetValue(path.Trim('/'), out paste) ? paste.Text : null;
            }
            // Any non-empty api_dev_key is accepted here, while the real service rejects a key it
            // did not issue.
            if (string.IsNullOrEmpty(form["api_dev_key"]))
            {
                return "Bad API request, invalid api_dev_key";
            }
            switch (path)
            {
                case "/api/api_login.php":
                    string password;
                    var name = form["api_user_name"] ?? "";
                    if (!Accounts.TryGetValue(name, out password) || password != form["api_user_password"])
                    {
                        return "Bad API request, invalid login";
                    }
                    var userKey = Guid.NewGuid().ToString("N");
                    UserKeys[userKey] = name;
                    return userKey;
                case "/api/api_post.php":
                    if (form["api_option"] != "paste")
                    {
                        return "Bad API request, invalid api_option";
                    }
                    if (string.IsNullOrEmpty(form["api_paste_code"]))
                    {
                        return "Bad API request, api_paste_code was empty";
                    }
                    string user = null;
                    var key = form["api_user_key"];
                    if (!string.IsNullOrEmpty(key) && !UserKeys.TryGetValue(key, out user))
                    {
                        return "Bad API request, invalid api_user_key";
                    }
                    int visibility;
                    if (!int.TryParse(form["api_paste_private"], out visibility) || visibility < 0 || visibility > 2)
                    {
                        return "Bad API request, invalid api_paste_private";
                    }
                    if (visibility == 2 && user == null)
                    {
                        return "Bad API request, private pastes need a logged in user";
                    }
                    var pasteKey = Guid.NewGuid().ToString("N").Substring(0, 8);
                    // Only the name, text and visibility are kept; other fields the real API
                    // accepts, such as api_paste_format and api_paste_expire_date, are ignored, so
                    // pastes never expire.
                    Pastes[pasteKey] = new Paste { User = user, Title = form["api_paste_name"], Text = form["api_paste_code"], Visibility = visibility };
                    return BaseURL + pasteKey;
                default:
                    return null;
            }
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
