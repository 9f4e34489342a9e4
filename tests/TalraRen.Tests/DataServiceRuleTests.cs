/*
 * Tests the rules DataService keeps, driving it directly rather than through the screen: how
 * played tracks are merged, when a station change is saved and announced, when the current show is
 * replaced, how the WebSocket watchdog reconnects, and when SetCurrentStation restarts playback.
 * AddPlayedTracks and the CurrentShowInfo setter are reached by reflection. Apart from the station
 * test, which sets the mount first, the tests rely on the fixture's settings and server. Tests
 * that need the whole app call Launch and read what the host prints, between a Mark and
 * PrintedSince.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using TalraRen.DTOs;
using TalraRen.Helpers;
using TalraRen.Models;
using TalraRen.Services;
using Xunit;
using static TalraRen.Tests.AppFixture;

namespace TalraRen.Tests
{
    public class DataServiceRuleTests : AppTest
    {
        /// <summary>
        /// Built through MainThread.Invoke and then stopped with StopWebStuff, so the test works on
        /// this instance alone rather than on the launched app's App.DataService.
        /// </summary>
        static DataService NewDataService()
        {
            var service = MainThread.Invoke(() => new DataService());
            service.StopWebStuff();
            return service;
        }

        [Fact]
        public void AddPlayedTracks_RebuildsForSeveralNewOrAnEmptyList_PutsOneNewOnTop_KeepsDuplicatesOnce()
        {
            var service = NewDataService();
            // Found by name with NonPublic | Instance; if the method is renamed or made static,
            // add is null and the first Invoke throws a NullReferenceException.
            var add = typeof(DataService).GetMethod("AddPlayedTracks", BindingFlags.NonPublic | BindingFlags.Instance);
            var start = new DateTime(2024, 3, 5, 14, 0, 0);
            PlayedTrack Track(string title, int minute) => new PlayedTrack { ArtistName = "Gibonni", Title = title, TimeStart = start.AddMinutes(minute) };
            string Titles() => string.Join(",", service.PlayedTracks.Select(track => track.Title));

            // One track on an empty list gives just that track, and loading is then reported as
            // finished.
            add.Invoke(service, new object[] { new List<PlayedTrack> { Track("Libar", 0) } });
            Assert.Equal("Libar", Titles());
            Assert.False(service.IsLoadingPlayedTracks);

            // Several tracks rebuild the list from the argument: the earlier Libar at minute 0 is
            // gone, and the two Libar entries at minute 1 count as one, giving "Libar,Cesarica".
            add.Invoke(service, new object[] { new List<PlayedTrack> { Track("Libar", 1), Track("Cesarica", 0), Track("Libar", 1) } });
            Assert.Equal("Libar,Cesarica", Titles());
            Assert.False(service.IsLoadingPlayedTracks);

            // A single new track goes on top; sending the same Jesen again adds nothing, so the
            // list is "Jesen,Libar,Cesarica".
            add.Invoke(service, new object[] { new List<PlayedTrack> { Track("Jesen", 2) } });
            add.Invoke(service, new object[] { new List<PlayedTrack> { Track("Jesen", 2) } });
            Assert.Equal("Jesen,Libar,Cesarica", Titles());
        }

        [Fact]
        public void CurrentRadioStation_IsSavedOnlyOnARealChange()
        {
            // Set before the service is built, so that service starts on PROGRAM1.
            Settings.CurrentRadioStationMount = "PROGRAM1";
            var service = NewDataService();
            var changed = new List<string>();
            service.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Another object with the same mount is not a change: no PropertyChanged is raised.
            service.CurrentRadioStation = new RadioStation { StationMount = "PROGRAM1", StationName = "Another" };
            // Writing KNIN here means the SPLIT check below can only pass if the next assignment
            // saves the mount itself.
            Settings.CurrentRadioStationMount = "KNIN";
            Assert.Empty(changed);

            service.CurrentRadioStation = service.RadioStations.First(station => station.StationMount == "SPLIT");
            Assert.Equal("SPLIT", Settings.CurrentRadioStationMount);
            // A real change raises exactly these two notifications, in this order.
            Assert.Equal(new[] { "CurrentRadioStation", "CurrentRadioStationPageTitle" }, changed);
            Assert.Equal("RADIO UŽIVO: Radio Split", service.CurrentRadioStationPageTitle);
        }

        [Fact]
        public void CurrentShowInfo_ChangesOnlyForAnotherBegin()
        {
            var service = NewDataService();
            var showInfo = typeof(DataService).GetProperty("CurrentShowInfo");
            ShowInfo Show(string begin, string caption) => new ShowInfo(new ShowInfoDto { begin = begin, end = "05.03.2024 15:00", caption = caption, leading_image = "http://radio.example/vijesti.jpg" });
            // Before any show is set, the image is "transparent.png".
            Assert.Equal("transparent.png", service.CurrentShowImageUrl);

            var first = Show("05.03.2024 14:00", "Vijesti");
            showInfo.SetValue(service, first);
            // Same begin, another caption: the value is ignored, so the first instance stays and
            // the schedule still reads Vijesti.
            showInfo.SetValue(service, Show("05.03.2024 14:00", "Sport"));
            Assert.Same(first, service.CurrentShowInfo);
            Assert.Equal("14:00 - 15:00 Vijesti\n", service.CurrentScheduleText.ToString());

            // A different begin replaces the show; the image is unchanged only because both shows
            // share the same leading_image.
            showInfo.SetValue(service, Show("05.03.2024 14:30", "Sport"));
            Assert.Equal("Sport", service.CurrentShowInfo.Title);
            Assert.Equal("http://radio.example/vijesti.jpg", service.CurrentShowImageUrl);
        }

        [Fact]
        public void TheSocketWatchdog_LeavesASocketConnecting_ReconnectsOnceASecondHoweverOftenPlayed_AndEndsInTheBackground()
        {
            // A socket server that answers nobody while it holds, then refuses everyone.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var held = new List<TcpClient>();
            var holding = true;
            void Refuse(TcpClient client)
            {
                // Reads the upgrade request before answering 404, so the WebSocket handshake fails
                // instead of hanging.
                client.GetStream().Read(new byte[4096]);
                client.GetStream().Write("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"u8);
                client.Close();
            }
            Task.Run(() =>
            {
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    lock (held)
                    {
                        held.Add(client);
                        if (!holding)
                            Task.Run(() => Refuse(client));
                    }
                }
            });
            int Connections()
            {
                lock (held)
                    return held.Count;
            }
            var webSocketUrl = Settings.RadioWebSocketUrl;
            Settings.RadioWebSocketUrl = $"ws://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/ws/";
            try
            {
                var phone = Launch();
                // Four plays 250 ms apart must not each start their own socket.
                for (var play = 0; play < 4; play++)
                {
                    MainThread.Invoke(() => App.DataService.PlayRadio());
                    Thread.Sleep(250);
                }
                // While the handshake hangs, no new connection is opened over 2.5 seconds: a
                // connecting socket is left alone.
                Eventually(() => Connections() > 0);
                Thread.Sleep(500);
                var connections = Connections();
                Thread.Sleep(2500);
                Assert.Equal(connections, Connections());

                lock (held)
                {
                    holding = false;
                    held.ForEach(client => Task.Run(() => Refuse(client)));
                }
                // Once every attempt is refused, 1 to 5 new connections in 3 seconds means about
                // one attempt a second.
                Thread.Sleep(500);
                connections = Connections();
                Thread.Sleep(3000);
                Assert.InRange(Connections() - connections, 1, 5);

                // Pressing home puts the app in the background; after 1.5 seconds to settle, no
                // further connections may appear.
                phone.Run("home");
                Thread.Sleep(1500);
                connections = Connections();
                Thread.Sleep(2000);
                Assert.Equal(connections, Connections());
            }
            finally
            {
                // Settings are shared by every test in the collection, so the fixture server's URL
                // is put back even when an assertion fails.
                Settings.RadioWebSocketUrl = webSocketUrl;
                server.Stop();
            }
        }

        [Fact]
        public void SetCurrentStation_DoesNothingForTheStationPlaying_AndRestartsItWhenPaused()
        {
            Launch();
            var service = App.DataService;
            var mark = Mark;

            // For the station already playing, false is returned and nothing reaches MediaPlayer;
            // WaitIdle lets queued main-thread work run before the output is checked.
            Assert.False(service.SetCurrentStation(service.CurrentRadioStation));
            MainThread.WaitIdle();
            Assert.DoesNotContain("MediaPlayer", PrintedSince(mark));

            service.PauseRadio();
            // After a pause, the same station returns true and starts its stream again.
            Assert.True(service.SetCurrentStation(service.CurrentRadioStation));
            MainThread.WaitIdle();
            Assert.Contains("MediaPlayer: playing http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM1AAC.m3u8", PrintedSince(mark));
        }
    }
}
