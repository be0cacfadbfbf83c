/*
 * Posts text to a local PasteServer through Pastebin, with ApiURL pointed at it. A logged-in post
 * is fetched back by its URL and recorded under that user with unlisted visibility. A wrong login
 * is logged as an error, and later posts then go out as guest. An empty body is refused before any
 * request, and a refusal by the service comes back as an error string.
 */
using System.Linq;
using System.Net;
using LogFramework;
using PasteService;
using Utilities.Web;
using Xunit;

namespace Tests.Utilities
{
    public class PastebinTests
    {
        [Fact]
        public void ALoggedInPostComesBackWithTheSameTextAndAWrongLoginPostsAsGuest()
        {
            using (var server = new PasteServer())
            {
                server.AddAccount("alice", "secret");
                Pastebin.ApiURL = server.ApiURL;

                Pastebin.Login("alice", "secret");
                Assert.True(Pastebin.Send("E/Tag( 1): boom\r\n", "Logcat", Pastebin.PasteVisibility.Unlisted, out var url, out var error), error);
                using (var client = new WebClient())
                {
                    // The paste comes back without the trailing line break that was sent.
                    Assert.Equal("E/Tag( 1): boom", client.DownloadString(url));
                }
                var paste = server.Pastes.Values.Single();
                Assert.Equal("alice", paste.User);
                // Unlisted visibility arrives at the server as the number 1.
                Assert.Equal(1, paste.Visibility);

                Pastebin.Login("alice", "wrong");
                Assert.Contains(Logger.Entries, e => e.State == LogState.Error && e.Message.Contains("invalid login"));
                Assert.True(Pastebin.Send("second", "Logcat", Pastebin.PasteVisibility.Public, out url, out error), error);
                // The paste key is the URL minus the server's base URL, and a null User marks a
                // guest paste.
                Assert.Null(server.Pastes[url.Substring(server.BaseURL.Length)].User);
            }
        }

        [Fact]
        public void AnEmptyBodyIsRefusedWithoutARequestAndServiceErrorsAreReported()
        {
            using (var server = new PasteServer())
            {
                Pastebin.ApiURL = server.ApiURL;

                // Text of only spaces and a line break counts as empty: Send returns false and the
                // server stores nothing.
                Assert.False(Pastebin.Send("  \r\n", "Logcat", Pastebin.PasteVisibility.Public, out _, out var error));
                Assert.Equal("No subject or body!", error);
                Assert.Empty(server.Pastes);

                Pastebin.Login("nobody", "x");
                Assert.False(Pastebin.Send("text", "Logcat", Pastebin.PasteVisibility.Private, out _, out error));
                Assert.StartsWith("Bad API request", error);
            }
        }
    }
}
