using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using AndroidHost;
using DeviceStandIn;
using TalraRen.Helpers;
using TalraRen.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalraRen.Tests
{
    /// <summary>
    /// The radio server stand-in on this machine, with a small schedule and 31 items of 2 seconds
    /// (every third of type 2); the app's settings in a file of the tests' own, pointing at it; and
    /// what the host prints.
    /// </summary>
    public class AppFixture : IDisposable
    {
        static readonly StringBuilder Printed = new StringBuilder();
        static readonly TextWriter Writer = TextWriter.Synchronized(new StringWriter(Printed));
        readonly RadioStandIn.RadioServer _server;

        public AppFixture()
        {
            var folder = Directory.CreateTempSubdirectory("talraren-tests").FullName;
            Environment.SetEnvironmentVariable("PLUGIN_SETTINGS_FILE", Path.Combine(folder, "settings.txt"));
            Console.SetOut(Writer);

            var shows = new[]
            {
                new { begin = "00:00", caption = "Noćni program", url = "http://radio.example/noc/", leading_image = "http://radio.example/noc.jpg" },
                new { begin = "12:00", caption = "Dnevni program", url = "http://radio.example/dan/", leading_image = "http://radio.example/dan.jpg" }
            };
            var tracks = Enumerable.Range(1, 31)
                .Select(i => new { artist = $"Artist {i}", title = $"Title {i}", type = i % 3 == 0 ? 2 : 1, length = 2 });
            var dataFile = Path.Combine(folder, "radio.json");
            File.WriteAllText(dataFile, JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["prvi-program"] = new { shows, tracks },
                ["drugi-program"] = new { shows, tracks }
            }));

            var port = FreePort();
            _server = new RadioStandIn.RadioServer(dataFile, port);
            _server.Start();
            Settings.RadioApiUrl = $"http://127.0.0.1:{port}/api/stream/";
            Settings.RadioWebSocketUrl = $"ws://127.0.0.1:{port}/ws/";
            // The platform as MainActivity starts it, for the rules' tests that make a DataService.
            MainThread.Invoke(() => Forms.Init(new TalraRen.Droid.MainActivity(), null));
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int Mark
        {
            get
            {
                lock (Writer)
                    return Printed.Length;
            }
        }

        public static string PrintedSince(int mark)
        {
            lock (Writer)
                return Printed.ToString(mark, Printed.Length - mark);
        }

        public static void Eventually(Func<bool> condition, double seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Launches the app as in a new process: its shared state is made anew first.
        /// </summary>
        public static Phone Launch(string stationMount = "PROGRAM1")
        {
            Settings.CurrentRadioStationMount = stationMount;
            MainThread.Invoke(() =>
            {
                App.DataService.StopWebStuff();
                App.DataService = new DataService();
            });
            var phone = new Phone();
            phone.Launch();
            return phone;
        }

        /// <summary>
        /// Taps the first (or last) numbered thing on the screen's line that holds the text.
        /// </summary>
        public static void Tap(Phone phone, string text, bool last = false)
        {
            var numbers = Regex.Matches(phone.Screen().Split('\n').First(line => line.Contains(text)), @"\[(\d+)\]");
            phone.Run((last ? numbers[^1] : numbers[0]).Groups[1].Value);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// A test that runs the app; the app is closed after it.
    /// </summary>
    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        public void Dispose()
        {
            Launcher.Close();
        }
    }
}
