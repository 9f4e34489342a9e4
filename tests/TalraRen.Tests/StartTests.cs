/*
 * Checks the app at startup: the page layout and side menu for the saved station, choosing a
 * station or tapping a separator in the menu, opening a station's page, stopping playback on
 * close, and restoring the chosen station in a fresh device process.
 */
using System;
using System.Diagnostics;
using System.IO;
using AndroidHost;
using TalraRen.Helpers;
using TalraRen.Pages;
using Xamarin.Forms;
using Xunit;
using static TalraRen.Tests.AppFixture;

namespace TalraRen.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void Start_ShowsTheSideMenuAndTheMainPage_OfTheCurrentStation()
        {
            var phone = Launch("SLJEME");

            var root = Assert.IsType<RootPage>(Application.Current.MainPage);
            Assert.IsType<SidePage>(root.Master);
            // The detail is a navigation page whose current page is the station page.
            Assert.IsType<RadioStationPage>(((NavigationPage)root.Detail).CurrentPage);
            Assert.StartsWith("=== RADIO UŽIVO: Radio Sljeme ===", phone.Screen());
            phone.Run("menu");
            var screen = phone.Screen();
            Assert.Contains("IZBOR RADIO POSTAJE:", screen);
            Assert.Contains("* Radio Sljeme", screen);
            // Splitting on the separator gives one more part than there are separators, so this
            // asserts exactly two.
            Assert.Equal(2, screen.Split("----------").Length - 1);
        }

        [Fact]
        public void ANewLaunch_RestoresTheStationChosenBefore()
        {
            var phone = Launch();
            phone.Run("menu");
            Tap(phone, "Radio Zadar");
            // The first app is closed before a second device process starts, so the station has to
            // come from what was saved.
            Launcher.Close();

            var device = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // The input is closed at once so the process gets no commands. The output is read to
            // the end before WaitForExit so a full pipe cannot block the child.
            device.StandardInput.Close();
            var output = device.StandardOutput.ReadToEnd();
            device.WaitForExit();

            // The new process shows Zadar, so the choice lasted beyond the first app's process.
            Assert.Contains("=== RADIO UŽIVO: Radio Zadar ===", output);
        }

        [Fact]
        public void ChoosingAStation_SavesAndPlaysIt_AndClosesTheMenu_WhileASeparatorPutsTheSelectionBack()
        {
            var phone = Launch();
            var root = (RootPage)Application.Current.MainPage;
            phone.Run("menu");
            var mark = Mark;

            Tap(phone, "Radio Split");
            // Tapping a station saves its mount, starts its stream and closes the menu.
            Assert.Equal("SPLIT", Settings.CurrentRadioStationMount);
            Assert.Contains("MediaPlayer: playing http://playerservices.streamtheworld.com/api/livestream-redirect/SPLITAAC.m3u8", PrintedSince(mark));
            Assert.False(root.IsPresented);

            phone.Run("menu");
            mark = Mark;
            // Tapping a separator starts no playback, and the marker stays on Split.
            Tap(phone, "----------");
            Assert.Contains("* Radio Split", phone.Screen());
            Assert.DoesNotContain("MediaPlayer", PrintedSince(mark));
        }

        [Fact]
        public void TheLinkIcon_OpensTheStationsPage()
        {
            var phone = Launch();
            phone.Run("menu");
            var mark = Mark;

            // With last: true, the tap lands on the later match of "Radio Pula".
            Tap(phone, "Radio Pula", last: true);

            Assert.Contains("Browser: opened http://radio.example/radio-pula/", PrintedSince(mark));
            // The page opens in the browser, but the saved mount stays the default PROGRAM1.
            Assert.Equal("PROGRAM1", Settings.CurrentRadioStationMount);
        }

        [Fact]
        public void ClosingTheApp_StopsPlayback()
        {
            Launch();
            var mark = Mark;

            Launcher.Close();

            var closed = PrintedSince(mark);
            // Closing releases the default station's player and removes its notification.
            Assert.Contains("MediaPlayer: released http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM1AAC.m3u8", closed);
            Assert.Contains("Notification: removed \"Prvi program\"", closed);
        }
    }
}
