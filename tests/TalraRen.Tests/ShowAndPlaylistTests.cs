/*
 * Checks the show shown for the current hour, the played-tracks list filled first by a load and
 * then by socket updates, and how the app behaves when the server is unreachable or drops the
 * socket. Polling and the socket are also checked as the app goes to the background and comes back
 * from the notification. Tests that point the settings at a local port put them back in a finally
 * block, so later tests use the normal server again.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using TalraRen.Helpers;
using Xunit;
using static TalraRen.Tests.AppFixture;

namespace TalraRen.Tests
{
    public class ShowAndPlaylistTests : AppTest
    {
        [Fact]
        public void TheCurrentShow_IsShownOnTheMainPage_AndItsTapOpensTheShowsPage()
        {
            // The show depends on the hour. At 09:00 the test expects the night line and the "noc"
            // image, and at 15:00 it expects the day line and "dan".
            var (line, page) = DateTime.Now.Hour < 12
                ? ("00:00 - 12:00 Noćni program", "noc")
                : ("12:00 - 00:00 Dnevni program", "dan");
            var phone = Launch();

            Eventually(() => phone.Screen().Contains(line));
            Assert.Contains($"http://radio.example/{page}.jpg", phone.Screen());
            var mark = Mark;
            Tap(phone, line);
            Assert.Contains($"Browser: opened http://radio.example/{page}/", PrintedSince(mark));
        }

        [Fact]
        public void Playing_FillsThePlayedTracks_ThenPutsTypeOneUpdatesOnTop_AndLeavesOtherTypesOut()
        {
            var phone = Launch();
            var tracks = App.DataService.PlayedTracks;
            var changesOffTheMainThread = 0;
            // Counts collection changes raised while not on the main thread; the test requires
            // this to stay zero.
            tracks.CollectionChanged += (sender, e) => changesOffTheMainThread += MainThread.IsCurrent ? 0 : 1;

            // Waits for the first load to end with more than ten tracks before it records the top
            // title.
            Eventually(() => !App.DataService.IsLoadingPlayedTracks && tracks.Count > 10);
            Assert.DoesNotContain("(loading...)", phone.Screen());
            var loadedTop = tracks[0].Title;
            // The 6.5 s wait leaves time for socket updates to arrive above the loaded top track.
            Thread.Sleep(6500);

            // The new tracks are the ones above the title that was on top after loading.
            var added = tracks.TakeWhile(track => track.Title != loadedTop).ToList();
            Assert.InRange(added.Count, 2, 3);
            // The second word of each new title is read as a number and must not be a multiple of
            // 3. A title whose second word is 6 would fail this check.
            Assert.All(added, track => Assert.NotEqual(0, int.Parse(track.Title.Split(' ')[1]) % 3));
            // The newest update is first, so the start times go down the list.
            Assert.True(added[0].TimeStart > added[1].TimeStart);
            Assert.Equal(0, changesOffTheMainThread);
        }

        [Fact]
        public void AnUnreachableServer_IsReported_NeverThrown()
        {
            // The real URLs are saved here and put back in the finally block.
            var apiUrl = Settings.RadioApiUrl;
            var webSocketUrl = Settings.RadioWebSocketUrl;
            var port = FreePort();
            // Both the API and the socket point at a local port that nothing in this test listens
            // on.
            Settings.RadioApiUrl = $"http://127.0.0.1:{port}/api/stream/";
            Settings.RadioWebSocketUrl = $"ws://127.0.0.1:{port}/ws/";
            try
            {
                var mark = Mark;
                var phone = Launch();

                // The failed request shows up as a tracked error. The page still shows the default
                // station, and no fatal exception is printed.
                Eventually(() => PrintedSince(mark).Contains("AppCenter: error tracked: HttpRequestException"));
                Assert.StartsWith("=== RADIO UŽIVO: Prvi program ===", phone.Screen());
                Assert.DoesNotContain("FATAL EXCEPTION", PrintedSince(mark));
            }
            finally
            {
                Settings.RadioApiUrl = apiUrl;
                Settings.RadioWebSocketUrl = webSocketUrl;
            }
        }

        [Fact]
        public void ASocketDroppedByTheServer_IsReported()
        {
            // A socket server that drops each socket soon after it opens.
            var port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // The loop accepts a socket, waits 300 ms and then aborts the response. It repeats for
            // each new connection until the listener is closed.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await server.GetContextAsync();
                    await context.AcceptWebSocketAsync(null);
                    await Task.Delay(300);
                    context.Response.Abort();
                }
            });
            var webSocketUrl = Settings.RadioWebSocketUrl;
            Settings.RadioWebSocketUrl = $"ws://127.0.0.1:{port}/ws/";
            try
            {
                var mark = Mark;
                Launch();
                // The longer wait gives the app time to connect and see the drop.
                Eventually(() => PrintedSince(mark).Contains("AppCenter: error tracked: WebSocketException"), 5);
            }
            finally
            {
                Settings.RadioWebSocketUrl = webSocketUrl;
                server.Close();
            }
        }

        [Fact]
        public void TheBackground_StopsTheShowPolling_AndTheNotificationStartsItAgain()
        {
            // The server has no schedule for this channel, so every poll is reported.
            var phone = Launch("PROGRAM3");
            var mark = Mark;
            Eventually(() => PrintedSince(mark).Contains("error tracked"));

            phone.Run("home");
            // The 1.5 s pause lets any poll already under way finish. The mark is taken after it,
            // so the next 2.5 s must have no reports.
            Thread.Sleep(1500);
            mark = Mark;
            Thread.Sleep(2500);
            Assert.DoesNotContain("error tracked", PrintedSince(mark));

            phone.Run("notification");
            // Opening from the notification restarts polling, so the errors come back.
            Eventually(() => PrintedSince(mark).Contains("error tracked"), 5);
        }

        [Fact]
        public void TheBackground_ClosesTheSocket_AndTheNotificationOpensItAgain()
        {
            var phone = Launch();
            var tracks = App.DataService.PlayedTracks;
            Eventually(() => tracks.Count > 10);

            phone.Run("home");
            // The top title is read after the app is sent to the background, and it must not
            // change for the next 4.5 s while the socket is closed.
            Thread.Sleep(500);
            var top = tracks[0].Title;
            Thread.Sleep(4500);
            Assert.Equal(top, tracks[0].Title);

            phone.Run("notification");
            // After the notification the socket is open again, and a new track reaches the top.
            Eventually(() => tracks.Count > 10 && tracks[0].Title != top, 5);
        }
    }
}
